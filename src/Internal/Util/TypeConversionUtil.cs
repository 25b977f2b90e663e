/*
 * Translates between the protocol's wire objects (the J types) and the public API types in both
 * directions. Enums whose members share names go through SameName, which throws
 * ArgumentOutOfRangeException when the target lacks the member. The display and input mappings
 * throw on devices, formats or commands the API has no type for, so an unsupported value fails the
 * whole conversion instead of being dropped. An unknown payment instrument or currency, by
 * contrast, is logged and gives null. Nested objects are built bottom-up through the API builders,
 * and absent wire arrays are treated as empty. Each throw here is logged first.
 */
using System;
using System.Collections.Generic;
using NLog;
using Ixdara.Vim.Api.Common;
using Ixdara.Vim.Api.Common.Account;
using Ixdara.Vim.Api.Common.Content;
using Ixdara.Vim.Api.Common.Token;
using Ixdara.Vim.Api.DeviceRequests.Display;
using Ixdara.Vim.Api.DeviceRequests.Input;
using Ixdara.Vim.Internal.ResultCreators;
using J = Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects;
using ApiCommon = Ixdara.Vim.Api.Common;

namespace Ixdara.Vim.Internal.Util
{
    /// <summary>
    /// Converts between the wire objects of the protocol and the public API types. Each To*
    /// method from the wire gives null for a null input unless it says otherwise.
    /// </summary>
    internal static class TypeConversionUtil
    {
        private static readonly Logger logger = LogManager.GetLogger(typeof(TypeConversionUtil).ToString());

        /// <summary>
        /// The inverse of the request creators' error mapping: DeviceOut and UnavailableDevice give
        /// TemporaryUnavailable, InsertedCard gives NotAllowed. A failure without an error
        /// condition is a malformed message and gives MessageFormat.
        /// </summary>
        public static FailureErrorType ToError(J.ErrorCondition? errorCondition, J.MessageHeader header)
        {
            switch (errorCondition)
            {
                case J.ErrorCondition.Aborted: return FailureErrorType.Aborted;
                case J.ErrorCondition.Busy: return FailureErrorType.Busy;
                case J.ErrorCondition.Cancel: return FailureErrorType.Cancel;
                case J.ErrorCondition.DeviceOut:
                case J.ErrorCondition.UnavailableDevice: return FailureErrorType.TemporaryUnavailable;
                case J.ErrorCondition.InsertedCard:
                case J.ErrorCondition.NotAllowed: return FailureErrorType.NotAllowed;
                case J.ErrorCondition.InProgress: return FailureErrorType.InProgress;
                case J.ErrorCondition.LoggedOut: return FailureErrorType.LoggedOut;
                case J.ErrorCondition.MessageFormat: return FailureErrorType.MessageFormat;
                case J.ErrorCondition.NotFound: return FailureErrorType.NotFound;
                case J.ErrorCondition.PaymentRestriction: return FailureErrorType.PaymentRestriction;
                case J.ErrorCondition.Refusal: return FailureErrorType.Refusal;
                case J.ErrorCondition.UnavailableService: return FailureErrorType.UnavailableService;
                case J.ErrorCondition.InvalidCard: return FailureErrorType.InvalidCard;
                case J.ErrorCondition.UnreachableHost: return FailureErrorType.UnreachableHost;
                case J.ErrorCondition.WrongPIN: return FailureErrorType.WrongPIN;
                default:
                    // The header may be null, so both ids are read with the null-conditional
                    // operator and log as empty rather than throwing.
                    logger.Error("TerminalId: {0}, EcrId: {1}, failure without a known error condition: '{2}'",
                        header?.POIID, header?.SaleID, errorCondition);
                    return FailureErrorType.MessageFormat;
            }
        }

        public static TransactionId ToTransactionIdType(J.TransactionIdentificationType transactionId)
        {
            return transactionId == null ? null : new TransactionId(transactionId.TransactionID, transactionId.TimeStamp);
        }

        public static AccountId ToAccountId(J.SaleAccountID saleAccountId)
        {
            return saleAccountId == null ? null : new AccountId(saleAccountId.AccountID, saleAccountId.TimeStamp);
        }

        /// <summary>
        /// Card, cash and alternative payment are mapped; any other instrument is logged and gives
        /// null, as the API has no type for it.
        /// </summary>
        public static ApiCommon.PaymentInstrumentData.PaymentInstrumentData ToPaymentInstrumentData(J.PaymentInstrumentData data)
        {
            if (data == null) return null;

            // The builder is created before the type is known. Each branch sets the type and only
            // the data that type carries, so a cash instrument has neither card nor
            // alternative-payment data.
            var builder = new ApiCommon.PaymentInstrumentData.PaymentInstrumentData.Builder();
            switch (data.PaymentInstrumentType)
            {
                case J.PaymentInstrumentType.Card:
                    // A card instrument without CardData still builds, with null card data,
                    // because ToCardData passes null through.
                    return builder.PaymentInstrumentType(ApiCommon.PaymentInstrumentData.PaymentInstrumentType.Card)
                        .CardData(ToCardData(data.CardData))
                        .Build();
                case J.PaymentInstrumentType.Cash:
                    return builder.PaymentInstrumentType(ApiCommon.PaymentInstrumentData.PaymentInstrumentType.Cash).Build();
                case J.PaymentInstrumentType.AlternativePayment:
                    return builder.PaymentInstrumentType(ApiCommon.PaymentInstrumentData.PaymentInstrumentType.AlternativePayment)
                        .AlternativePaymentData(ToAlternativePaymentData(data._vf_AlternativePaymentData))
                        .Build();
                default:
                    logger.Error("Unsupported payment instrument type: {0}", data.PaymentInstrumentType);
                    // Unlike the SameName mappings this does not throw, so the caller receives
                    // null for the whole instrument.
                    return null;
            }
        }

        private static ApiCommon.PaymentInstrumentData.CardData ToCardData(J.CardData cardData)
        {
            if (cardData == null) return null;

            var builder = new ApiCommon.PaymentInstrumentData.CardData.Builder()
                .PaymentBrand(cardData.PaymentBrand)
                .MaskedPan(cardData.MaskedPAN)
                .CardCountryCode(cardData.CardCountryCode)
                .SensitiveCardData(ToSensitiveCardData(cardData.SensitiveCardData));
            // EntryMode is optional on the wire. When present it is mapped by name, so a wire
            // entry mode the API lacks throws and fails the whole card conversion.
            if (cardData.EntryMode.HasValue)
            {
                builder.EntryMode(SameName<EntryModeType>(cardData.EntryMode.Value));
            }
            return builder.Build();
        }

        private static ApiCommon.SensitiveCardData.SensitiveCardData ToSensitiveCardData(J.SensitiveCardData data)
        {
            if (data == null) return null;

            var trackData = new List<ApiCommon.SensitiveCardData.TrackData>();
            // A missing TrackData array gives an empty list rather than null, so the API object
            // always carries a list.
            foreach (var track in data.TrackData ?? new J.TrackData[0])
            {
                // A missing track format stays null; a present one is mapped by name and throws if
                // the API lacks it.
                trackData.Add(new ApiCommon.SensitiveCardData.TrackData.Builder()
                    .TrackNumb(track.TrackNumb)
                    .TrackFormat(track.TrackFormat.HasValue ? SameName<ApiCommon.SensitiveCardData.TrackFormatType>(track.TrackFormat.Value) : (ApiCommon.SensitiveCardData.TrackFormatType?)null)
                    .TrackValue(track.TrackValue)
                    .Build());
            }
            return new ApiCommon.SensitiveCardData.SensitiveCardData.Builder()
                .Pan(data.PAN)
                .CardSequenceNumber(data.CardSeqNumb)
                .ExpiryDate(data.ExpiryDate)
                .TrackData(trackData)
                .Build();
        }

        private static ApiCommon.PaymentInstrumentData.AlternativePaymentData ToAlternativePaymentData(J._vf_AlternativePaymentData data)
        {
            if (data == null) return null;

            // Here EntryMode is mapped directly, with no HasValue check as in ToCardData, so a
            // wire value the API lacks throws.
            return new ApiCommon.PaymentInstrumentData.AlternativePaymentData.Builder()
                .AlternativePaymentBrand(data.AlternativePaymentBrand)
                .EntryMode(SameName<EntryModeType>(data.EntryMode))
                .ProviderTransactionId(ToTransactionIdType(data.ProviderTransactionID))
                .Build();
        }

        /// <summary>
        /// No tokens give an empty list.
        /// </summary>
        public static List<Token> ToTokens(J._vf_Token[] tokens)
        {
            var list = new List<Token>();
            foreach (var token in tokens ?? new J._vf_Token[0])
            {
                // Each token's requested type is mapped by name. One type the API lacks throws and
                // fails the whole list, not just that token.
                list.Add(ToToken(token));
            }
            return list;
        }

        private static Token ToToken(J._vf_Token token)
        {
            // The token's type comes from TokenRequestedType, the same kind of field a request
            // carries, and FindToken later matches on it.
            return new Token.Builder()
                .Type(SameName<TokenType>(token.TokenRequestedType))
                .Value(token.TokenValue)
                .Expiry(token.ExpiryDateTime)
                .SchemeId(token.TokenSchemeID)
                .EnrolmentStatus(token.EnrolmentStatus.HasValue ? SameName<EnrolmentStatusType>(token.EnrolmentStatus.Value) : (EnrolmentStatusType?)null)
                .Build();
        }

        /// <summary>
        /// Each response gets the token of the response's requested type and scheme from tokens;
        /// no responses give an empty list.
        /// </summary>
        public static List<TokenResponse> ToTokenResponses(J._vf_TokenResponse[] tokenResponses, List<Token> tokens)
        {
            var list = new List<TokenResponse>();
            foreach (var response in tokenResponses ?? new J._vf_TokenResponse[0])
            {
                // The request may be absent. The response is still listed, but with no request and
                // therefore no token.
                var request = ToTokenRequest(response._vf_TokenRequest);
                // A token is attached only when the result is Success and a request is present. A
                // failed response carries the mapped error and the additional reason instead.
                list.Add(new TokenResponse.Builder()
                    .TokenRequest(request)
                    .TokenResult(SameName<TokenResultType>(response.TokenResult))
                    .Token(request == null || response.TokenResult != J.TokenResult.Success ? null : FindToken(tokens, request))
                    .TokenError(response.TokenErrorCondition.HasValue ? SameName<TokenFailureErrorType>(response.TokenErrorCondition.Value) : (TokenFailureErrorType?)null)
                    .TokenAdditionalReason(response.TokenAdditionalResponse)
                    .Build());
            }
            return list;
        }

        private static Token FindToken(List<Token> tokens, TokenRequest request)
        {
            if (tokens == null) return null;
            // Tokens match by type, and by scheme only when the request names one. Example: a
            // request of type A with no scheme takes the first type-A token, whatever its scheme.
            // With scheme S it takes the first type-A token whose scheme is S, or null if none.
            // Two responses asking for the same type and scheme get the same token.
            return tokens.Find(t => t.Type == request.Type && (request.SchemeId == null || request.SchemeId == t.SchemeId));
        }

        private static TokenRequest ToTokenRequest(J._vf_TokenRequest request)
        {
            if (request == null) return null;

            var builder = new TokenRequest.Builder()
                .Type(SameName<TokenType>(request.TokenRequestedType))
                .RetrievalType(request.TokenRetrievalType.HasValue ? SameName<ApiCommon.Token.TokenRetrievalType>(request.TokenRetrievalType.Value) : (ApiCommon.Token.TokenRetrievalType?)null)
                .SchemeId(request.TokenSchemeID);
            // A missing brand-priority array adds no brands; the array's order becomes the order
            // of the AddTokenBrandPriority calls.
            foreach (var brand in request.TokenBrandPriority ?? new string[0])
            {
                builder.AddTokenBrandPriority(brand);
            }
            if (request.Enrolment.HasValue)
            {
                builder.EnrolmentType(SameName<EnrolmentType>(request.Enrolment.Value));
            }
            return builder.Build();
        }

        /// <summary>
        /// A null or empty list gives null, so the field is left out of the request.
        /// </summary>
        public static J._vf_TokenRequest[] ToTokenRequests(List<TokenRequest> tokenRequests)
        {
            if (tokenRequests == null || tokenRequests.Count == 0) return null;

            var list = new List<J._vf_TokenRequest>();
            foreach (var request in tokenRequests)
            {
                // An empty brand-priority list also becomes null, the same rule the method applies
                // to the whole list.
                list.Add(new J._vf_TokenRequest
                {
                    TokenRequestedType = SameName<J.TokenRequestedType>(request.Type),
                    TokenRetrievalType = request.RetrievalType.HasValue ? SameName<J.TokenRetrievalType>(request.RetrievalType.Value) : (J.TokenRetrievalType?)null,
                    TokenSchemeID = request.SchemeId,
                    TokenBrandPriority = request.TokenBrandPriority.Count == 0 ? null : request.TokenBrandPriority.ToArray(),
                    Enrolment = request.EnrolmentType.HasValue ? SameName<J.Enrolment>(request.EnrolmentType.Value) : (J.Enrolment?)null
                });
            }
            return list.ToArray();
        }

        public static ContentText ToContentText(J.OutputText[] outputText)
        {
            return ContentTextCreator.Create(outputText);
        }

        public static ContentPredefined ToContentPredefined(J.PredefinedContent predefinedContent)
        {
            return ContentPredefinedCreator.Create(predefinedContent);
        }

        /// <summary>
        /// Only the cashier and customer displays and the text, predefined and signature formats
        /// are accepted; anything else throws, so the whole display output is rejected.
        /// </summary>
        public static DisplayOutput ToDisplayOutput(J.DisplayOutput displayOutput)
        {
            if (displayOutput == null) return null;

            DeviceType deviceType;
            // The device is checked before the content, so output for any other device throws even
            // when its content would convert.
            switch (displayOutput.Device)
            {
                case J.Device.CashierDisplay: deviceType = DeviceType.CashierDisplay; break;
                case J.Device.CustomerDisplay: deviceType = DeviceType.CustomerDisplay; break;
                default:
                    string error = "Illegal device for DisplayOutput content: " + displayOutput.Device;
                    logger.Error(error);
                    throw new ArgumentException(error);
            }

            var content = displayOutput.OutputContent;
            DisplayContent displayContent = null;
            // Output without content is still accepted and gives a DisplayOutput whose content is
            // null.
            if (content != null)
            {
                // All four parts are filled from the wire whatever the format says. The format
                // mapping throws for anything but Text, MessageRef or Signature, and MessageRef
                // becomes Predefined.
                displayContent = new DisplayContent.Builder()
                    .Format(ToFormat(content.OutputFormat))
                    .Predefined(ToContentPredefined(content.PredefinedContent))
                    .Text(ToContentText(content.OutputText))
                    .Signature(SignatureUtil.ToSignature(content._vf_OutputSignature))
                    .Build();
            }
            return new DisplayOutput.Builder().DeviceType(deviceType).Content(displayContent).Build();
        }

        private static DisplayFormatType ToFormat(J.OutputFormat outputFormat)
        {
            switch (outputFormat)
            {
                case J.OutputFormat.Text: return DisplayFormatType.Text;
                case J.OutputFormat.MessageRef: return DisplayFormatType.Predefined;
                case J.OutputFormat.Signature: return DisplayFormatType.Signature;
                default:
                    string error = "Unsupported OutputFormat for DisplayOutput content: " + outputFormat;
                    logger.Error(error);
                    throw new ArgumentException(error);
            }
        }

        /// <summary>
        /// The five commands that the input request handler forwards to the listener; any other
        /// command throws.
        /// </summary>
        public static InputRequestType ToInputType(J.InputCommand inputCommand)
        {
            switch (inputCommand)
            {
                case J.InputCommand.GetConfirmation: return InputRequestType.Confirmation;
                case J.InputCommand.TextString: return InputRequestType.Text;
                case J.InputCommand.Password: return InputRequestType.Password;
                case J.InputCommand.Email: return InputRequestType.Email;
                case J.InputCommand.SignatureCapture: return InputRequestType.SignatureCapture;
                default:
                    string error = "Unsupported input command: " + inputCommand;
                    logger.Error(error);
                    // ArgumentOutOfRangeException derives from ArgumentException, so a handler for
                    // ArgumentException catches this too.
                    throw new ArgumentOutOfRangeException(error);
            }
        }

        /// <summary>
        /// A missing or unknown currency code gives null.
        /// </summary>
        public static CurrencyType? ToCurrency(string currency)
        {
            CurrencyType type;
            // Trimming and ignoring case let " eur " parse as EUR. IsDefined is needed because
            // TryParse also accepts numeric strings: "5" parses to the value 5 even when
            // CurrencyType has no such member, and only this check turns it into null.
            if (currency != null && Enum.TryParse(currency.Trim(), true, out type) && Enum.IsDefined(typeof(CurrencyType), type))
            {
                return type;
            }
            // Only a code that is present but unknown is logged; a missing one gives null
            // silently.
            if (currency != null)
            {
                logger.Error("Unknown currency: '{0}'", currency);
            }
            return null;
        }

        /// <summary>
        /// The API knows card, cash and alternative payment; any other instrument throws.
        /// </summary>
        public static ApiCommon.PaymentInstrumentData.PaymentInstrumentType ToPaymentInstrumentType(J.PaymentInstrumentType type)
        {
            return SameName<ApiCommon.PaymentInstrumentData.PaymentInstrumentType>(type);
        }

        public static EntryModeType? ToEntryModeType(J.EntryMode entryMode)
        {
            // SameName either returns a member or throws, so this gives a value or an
            // ArgumentOutOfRangeException.
            return SameName<EntryModeType>(entryMode);
        }

        /// <summary>
        /// An extension method, so callers write entryMode.ToEntryMode(). An API entry mode with no
        /// wire member of the same name throws.
        /// </summary>
        public static J.EntryMode ToEntryMode(this EntryModeType entryMode)
        {
            return SameName<J.EntryMode>(entryMode);
        }

        /// <summary>
        /// Only Open, Locked and Closed are mapped; a null account id is logged and leaves
        /// SaleAccountID out.
        /// </summary>
        public static J.AccountItem ToAccountItem(this AccountItem accountItem)
        {
            J.SaleAccountID saleAccountId = null;
            // Without an id the item is still built with SaleAccountID null; only the log records
            // the gap.
            if (accountItem.AccountId == null)
            {
                logger.Error("Cannot create mandatory field SaleAccountID. AccountId missing!");
            }
            else
            {
                saleAccountId = new J.SaleAccountID { AccountID = accountItem.AccountId.Id, TimeStamp = accountItem.AccountId.Timestamp };
            }
            // Status is mapped by name, so a status other than Open, Locked or Closed throws.
            // Currency is written as its ToString text.
            return new J.AccountItem
            {
                AccountStatus = SameName<J.AccountStatus>(accountItem.Status),
                AccountLockedBy = accountItem.AccountLockedBy,
                Currency = accountItem.Currency.ToString(),
                OperatorID = accountItem.OperatorId,
                RemainingAmount = accountItem.RemainingAmount,
                SaleAccountID = saleAccountId,
                TotalAmount = accountItem.TotalAmount
            };
        }

        /// <summary>
        /// Maps an enum value to the member of the same name in TOut; a value TOut lacks throws.
        /// </summary>
        private static TOut SameName<TOut>(Enum value) where TOut : struct
        {
            TOut result;
            // The mapping goes through the member's name: value.ToString() gives it, and TryParse
            // looks it up in TOut case-sensitively. A value outside its own enum prints as digits
            // such as "12". TryParse reads those as a number, and IsDefined rejects it unless TOut
            // defines 12, so this check is what makes unmatched values throw.
            if (Enum.TryParse(value.ToString(), out result) && Enum.IsDefined(typeof(TOut), result))
            {
                return result;
            }
            // The message names the target type, the source type and the value, for example "No
            // EntryModeType for EntryMode.X".
            string error = string.Format("No {0} for {1}.{2}", typeof(TOut).Name, value.GetType().Name, value);
            logger.Error(error);
            throw new ArgumentOutOfRangeException(error);
        }
    }
}
