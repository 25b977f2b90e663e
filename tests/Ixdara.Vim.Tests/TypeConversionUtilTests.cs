/*
 * Checks that TypeConversionUtil turns the wire transport objects (the J alias) into the public
 * API types, and turns token requests back the other way. It covers error conditions, transaction
 * identifiers, card payment data, tokens and token responses. It also checks what comes back for
 * null, empty and unsupported input.
 */
using System;
using System.Collections.Generic;
using Ixdara.Vim.Api.Common;
using Ixdara.Vim.Api.Common.PaymentInstrumentData;
using Ixdara.Vim.Api.Common.Token;
using Ixdara.Vim.Internal.Util;
using Xunit;
using J = Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects;

namespace Ixdara.Vim.Tests
{
    public class TypeConversionUtilTests
    {
        [Fact]
        public void WireObjectsBecomeTheResultTypes()
        {
            var header = new J.MessageHeader { POIID = "T1", SaleID = "ECR1" };
            // Refusal and Aborted map to themselves, DeviceOut maps to TemporaryUnavailable, and a
            // null condition falls back to MessageFormat.
            Assert.Equal(FailureErrorType.Refusal, TypeConversionUtil.ToError(J.ErrorCondition.Refusal, header));
            Assert.Equal(FailureErrorType.TemporaryUnavailable, TypeConversionUtil.ToError(J.ErrorCondition.DeviceOut, header));
            Assert.Equal(FailureErrorType.Aborted, TypeConversionUtil.ToError(J.ErrorCondition.Aborted, header));
            Assert.Equal(FailureErrorType.MessageFormat, TypeConversionUtil.ToError(null, header));

            // A UTC timestamp, which must come back equal.
            var time = new DateTime(2026, 12, 13, 10, 0, 0, DateTimeKind.Utc);
            TransactionId id = TypeConversionUtil.ToTransactionIdType(new J.TransactionIdentificationType { TransactionID = "42", TimeStamp = time });
            Assert.Equal("42", id.Id);
            Assert.Equal(time, id.Timestamp);
            // A null identification converts to null, not to an empty TransactionId.
            Assert.Null(TypeConversionUtil.ToTransactionIdType(null));

            // A contactless card carrying a masked PAN plus sensitive PAN and track 2 data, to
            // check each field is copied across.
            PaymentInstrumentData card = TypeConversionUtil.ToPaymentInstrumentData(new J.PaymentInstrumentData
            {
                PaymentInstrumentType = J.PaymentInstrumentType.Card,
                CardData = new J.CardData
                {
                    PaymentBrand = "VISA", MaskedPAN = "4111********1111", EntryMode = J.EntryMode.Contactless,
                    SensitiveCardData = new J.SensitiveCardData { PAN = "4111111111111111", TrackData = new[] { new J.TrackData { TrackNumb = 2, TrackFormat = J.TrackFormat.ISO, TrackValue = ";4111=" } } }
                }
            });
            Assert.Equal(PaymentInstrumentType.Card, card.PaymentInstrumentType);
            Assert.Equal("VISA", card.CardData.PaymentBrand);
            Assert.Equal("4111********1111", card.CardData.MaskedPan);
            Assert.Equal(EntryModeType.Contactless, card.CardData.EntryMode);
            // The sensitive values stay readable through their properties.
            Assert.Equal("4111111111111111", card.CardData.SensitiveCardData.Pan);
            Assert.Equal(";4111=", card.CardData.SensitiveCardData.TrackData[0].TrackValue);
            // The converted object's ToString must not contain the full PAN or the track value.
            Assert.DoesNotContain("4111111111111111", card.ToString());
            Assert.DoesNotContain(";4111=", card.ToString());
            // A Check instrument converts to null.
            Assert.Null(TypeConversionUtil.ToPaymentInstrumentData(new J.PaymentInstrumentData { PaymentInstrumentType = J.PaymentInstrumentType.Check }));

            // Two tokens of different requested types; they are passed to ToTokenResponses below
            // so responses can be matched to them.
            List<Token> tokens = TypeConversionUtil.ToTokens(new[]
            {
                new J._vf_Token { TokenRequestedType = J.TokenRequestedType.Customer, TokenValue = "C-1", TokenSchemeID = "S" },
                new J._vf_Token { TokenRequestedType = J.TokenRequestedType.Transaction, TokenValue = "T-1", TokenSchemeID = "S" }
            });
            Assert.Equal(2, tokens.Count);
            // A null array gives an empty list, not null.
            Assert.Empty(TypeConversionUtil.ToTokens(null));
            // Each response is matched to a token by requested type: the successful Transaction
            // response gets "T-1", while the failed Customer response carries no token.
            List<TokenResponse> responses = TypeConversionUtil.ToTokenResponses(new[]
            {
                new J._vf_TokenResponse { _vf_TokenRequest = new J._vf_TokenRequest { TokenRequestedType = J.TokenRequestedType.Transaction }, TokenResult = J.TokenResult.Success },
                new J._vf_TokenResponse { _vf_TokenRequest = new J._vf_TokenRequest { TokenRequestedType = J.TokenRequestedType.Customer }, TokenResult = J.TokenResult.Failure, TokenErrorCondition = J.TokenErrorCondition.NotFound, TokenAdditionalResponse = "none" }
            }, tokens);
            Assert.Equal("T-1", responses[0].Token.Value);
            Assert.Equal(TokenResultType.Failure, responses[1].Result);
            Assert.Equal(TokenFailureErrorType.NotFound, responses[1].Error);
            Assert.Null(responses[1].Token);
            // An empty request list converts to null, unlike ToTokens(null), which gives an empty
            // list.
            Assert.Null(TypeConversionUtil.ToTokenRequests(new List<TokenRequest>()));
            Assert.Equal(J.TokenRequestedType.Customer,
                TypeConversionUtil.ToTokenRequests(new List<TokenRequest> { new TokenRequest.Builder().Type(TokenType.Customer).Build() })[0].TokenRequestedType);
        }
    }
}
