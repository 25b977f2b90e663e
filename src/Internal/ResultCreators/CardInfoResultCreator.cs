/*
 * Turns a card acquisition exchange into API card info results. The success path copies the
 * response header's identifiers and converts the optional sale and POI transaction IDs, payment
 * instrument data, loyalty accounts and tokens through builders. Loyalty data goes through a chain
 * of converters: each account becomes an account ID, which in turn needs identification type and
 * support mappings. The failure paths build a failure result either from the terminal's error
 * response or from an error raised locally before any response exists. The only shared state is
 * the static logger.
 */
using System;
using System.Collections.Generic;
using Ixdara.Vim.Api.Common;
using Ixdara.Vim.Api.Common.Loyalty;
using Ixdara.Vim.Api.Common.Token;
using Ixdara.Vim.Api.Parameters;
using Ixdara.Vim.Api.Results;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects;
using Ixdara.Vim.Internal.Util;
using LoyaltyAccount = Ixdara.Vim.Api.Common.Loyalty.LoyaltyAccount;

namespace Ixdara.Vim.Internal.ResultCreators
{
    /// <summary>
    /// A creator for the card info result.
    /// </summary>
    internal static class CardInfoResultCreator
    {
        /// <summary>
        /// One logger, named after the class's full type name, is shared by every conversion method
        /// for error reporting.
        /// </summary>
        private static readonly NLog.Logger logger = NLog.LogManager.GetLogger(typeof(CardInfoResultCreator).ToString());

        /// <summary>
        /// The tokens are converted once and then used twice: they are stored on the result and
        /// passed to the token response conversion alongside the raw responses. A missing SaleData
        /// or POIData yields a null transaction ID rather than an exception. An unsupported
        /// identification type in any loyalty account throws an ArgumentException out of this
        /// method, so no result is built.
        /// </summary>
        internal static CardInfoResult Create(MessageHeader requestHeader, CardAcquisitionRequest cardAcquisitionRequest,
            MessageHeader responseHeader, CardAcquisitionResponse cardAcquisitionResponse)
        {
            // Get card tokens
            var tokens = TypeConversionUtil.ToTokens(cardAcquisitionResponse._vf_Token);

            // Build the card info result.
            var cardInfoResult = new CardInfoResult.Builder()
                .EcrId(responseHeader.SaleID) // mandatory
                .TerminalId(responseHeader.POIID) // mandatory
                .ServiceId(responseHeader.ServiceID) // mandatory
                .EcrTransactionId(cardAcquisitionResponse.SaleData == null ? null : TypeConversionUtil.ToTransactionIdType(cardAcquisitionResponse.SaleData.SaleTransactionID)) // optional
                .TerminalTransactionId(cardAcquisitionResponse.POIData == null ? null : TypeConversionUtil.ToTransactionIdType(cardAcquisitionResponse.POIData.POITransactionID)) // optional
                .PaymentInstrumentData(TypeConversionUtil.ToPaymentInstrumentData(cardAcquisitionResponse.PaymentInstrumentData)) // optional
                .LoyaltyAccounts(ToLoyaltyAccounts(cardAcquisitionResponse.LoyaltyAccount)) // optional
                .Tokens(tokens)
                .TokenResponses(TypeConversionUtil.ToTokenResponses(cardAcquisitionResponse._vf_TokenResponse, tokens))
                .Build();

            return cardInfoResult;
        }

        /// <summary>
        /// Always returns a list and never null; a null or empty array gives an empty list. Null
        /// entries are dropped, so an input of [a, null, b] yields two accounts.
        /// </summary>
        private static List<LoyaltyAccount> ToLoyaltyAccounts(Internal.Protocol.Epas.Json.TransportObjects.LoyaltyAccount[] loyaltyAccounts)
        {
            if (loyaltyAccounts == null || loyaltyAccounts.Length == 0)
            {
                return new List<LoyaltyAccount>(0);
            }

            var loyaltyAccounts_ = new List<LoyaltyAccount>();
            foreach (var loyaltyAccount in loyaltyAccounts)
            {
                LoyaltyAccount loyaltyAccount_ = ToLoyaltyAccount(loyaltyAccount);
                // ToLoyaltyAccount returns null only for a null array element, and those are
                // filtered out here.
                if (loyaltyAccount_ != null)
                {
                    loyaltyAccounts_.Add(loyaltyAccount_);
                }
            }
            return loyaltyAccounts_;
        }

        private static LoyaltyAccount ToLoyaltyAccount(Internal.Protocol.Epas.Json.TransportObjects.LoyaltyAccount loyaltyAccount)
        {
            if (loyaltyAccount == null)
            {
                return null;
            }

            // The brand is copied as is, while the ID goes through ToLoyaltyAccountId, which may
            // throw for an unsupported identification type.
            return new LoyaltyAccount.Builder()
                .LoyaltyAccountId(ToLoyaltyAccountId(loyaltyAccount.LoyaltyAccountID))
                .LoyaltyBrand(loyaltyAccount.LoyaltyBrand)
                .Build();
        }

        /// <summary>
        /// A missing ID is logged as an error and then returned as null rather than thrown. As a
        /// result, the account builder still receives the brand along with a null ID.
        /// </summary>
        private static LoyaltyAccountId ToLoyaltyAccountId(LoyaltyAccountID loyaltyAccountID)
        {
            // Check if LoyaltyAccountId exists
            if (loyaltyAccountID == null)
            {
                logger.Error("Mandatory field LoyaltyAccountId is null");
                return null;
            }

            // EntryMode goes through the shared utility, but both identification fields use the
            // local mappers below. Of these, only the type mapper can throw.
            return new LoyaltyAccountId.Builder()
                .EntryMode(TypeConversionUtil.ToEntryModeType(loyaltyAccountID.EntryMode))
                .IdentificationType(ToIdentificationType(loyaltyAccountID.IdentificationType))
                .IdentificationSupport(ToIdentificationSupport(loyaltyAccountID.IdentificationSupport))
                .LoyaltyId(loyaltyAccountID.LoyaltyID)
                .Build();
        }

        /// <summary>
        /// This mapping is strict: BarCode and any value not listed throw ArgumentException after
        /// logging. The exception propagates through ToLoyaltyAccountId and ToLoyaltyAccount up to
        /// Create. Adding a transport enum value therefore needs a case here, or card info results
        /// containing it will fail.
        /// </summary>
        private static Ixdara.Vim.Api.Common.Loyalty.IdentificationType ToIdentificationType(Internal.Protocol.Epas.Json.TransportObjects.IdentificationType identificationType)
        {
            switch (identificationType)
            {
                case Internal.Protocol.Epas.Json.TransportObjects.IdentificationType.PAN:
                    {
                        return Ixdara.Vim.Api.Common.Loyalty.IdentificationType.PAN;
                    }
                case Internal.Protocol.Epas.Json.TransportObjects.IdentificationType.ISOTrack2:
                    {
                        return Api.Common.Loyalty.IdentificationType.ISOTrack2;
                    }
                case Internal.Protocol.Epas.Json.TransportObjects.IdentificationType.AccountNumber:
                    {
                        return Ixdara.Vim.Api.Common.Loyalty.IdentificationType.AccountNumber;
                    }
                case Internal.Protocol.Epas.Json.TransportObjects.IdentificationType.PhoneNumber:
                    {
                        return Ixdara.Vim.Api.Common.Loyalty.IdentificationType.PhoneNumber;
                    }
                // BarCode exists in the transport enum but has no API counterpart, so it gets its
                // own message, distinct from the default case.
                case Internal.Protocol.Epas.Json.TransportObjects.IdentificationType.BarCode:
                    { // Barcode is not supported by the API
                        String errorMsg = "Unhandled IdentificationType received: " + identificationType.ToString();
                        logger.Error(errorMsg);
                        throw new ArgumentException(errorMsg);
                    }
                default:
                    {
                        String errorMsg = "Unknown IdentificationType received: " + identificationType.ToString();
                        logger.Error(errorMsg);
                        throw new ArgumentException(errorMsg);
                    }
            }
        }

        /// <summary>
        /// Unlike ToIdentificationType, this mapper never throws. An absent value returns null
        /// silently, and an unrecognized value is logged and also returns null.
        /// </summary>
        private static Ixdara.Vim.Api.Common.Loyalty.IdentificationSupportType? ToIdentificationSupport(Internal.Protocol.Epas.Json.TransportObjects.IdentificationSupport? identificationSupport)
        {
            // The IdentificationSupport is not mandatory -> Return null if it doesn't exist
            if (!identificationSupport.HasValue)
            {
                return null;
            }

            // Check that input value exists
            if (identificationSupport.HasValue)
            {
                switch (identificationSupport)
                {
                    case Internal.Protocol.Epas.Json.TransportObjects.IdentificationSupport.NoCard:
                        {
                            return Ixdara.Vim.Api.Common.Loyalty.IdentificationSupportType.NoCard;
                        }
                    case Internal.Protocol.Epas.Json.TransportObjects.IdentificationSupport.LoyaltyCard:
                        {
                            return Ixdara.Vim.Api.Common.Loyalty.IdentificationSupportType.LoyaltyCard;
                        }
                    case Internal.Protocol.Epas.Json.TransportObjects.IdentificationSupport.HybridCard:
                        {
                            return Ixdara.Vim.Api.Common.Loyalty.IdentificationSupportType.HybridCard;
                        }
                    case Internal.Protocol.Epas.Json.TransportObjects.IdentificationSupport.LinkedCard:
                        {
                            return Ixdara.Vim.Api.Common.Loyalty.IdentificationSupportType.LinkedCard;
                        }
                }
            }

            // Reached only when a value is present but matches none of the four cases.
            logger.Error("Unknown IdentificationSupport received: {0}", identificationSupport);
            return null;
        }


        /// <summary>
        /// Reads cardAcquisitionResponse.Response without a null check, so the caller must pass a
        /// response that carries a Response block. The terminal's error condition is converted
        /// together with the header, and the identifiers are taken from the response header, as on
        /// the success path.
        /// </summary>
        internal static CardInfoFailureResult CreateFailure(MessageHeader requestHeader, CardAcquisitionRequest cardAcquisitionRequest,
            MessageHeader responseHeader, CardAcquisitionResponse cardAcquisitionResponse)
        {
            var result = new CardInfoFailureResult.Builder()
                .Error(TypeConversionUtil.ToError(cardAcquisitionResponse.Response.ErrorCondition, responseHeader)) // mandatory
                .AdditionalReason(cardAcquisitionResponse.Response.AdditionalResponse) // optional
                .EcrTransactionId(cardAcquisitionResponse.SaleData == null ? null : TypeConversionUtil.ToTransactionIdType(cardAcquisitionResponse.SaleData.SaleTransactionID)) // optional
                .TerminalTransactionId(cardAcquisitionResponse.POIData == null ? null : TypeConversionUtil.ToTransactionIdType(cardAcquisitionResponse.POIData.POITransactionID)) // optional
                .ServiceId(responseHeader.ServiceID) // mandatory
                .TerminalId(responseHeader.POIID) // mandatory
                .EcrId(responseHeader.SaleID) // mandatory
                .Build();

            return result;
        }


        /// <summary>
        /// Create a card info failure response message.
        /// </summary>
        /// <param name="errorType">Error type.</param>
        /// <param name="parameters">Parameters.</param>
        /// <param name="terminalId">Terminal id.</param>
        /// <param name="additionalReason">Additional reason (text to be displayed).</param>
        /// <returns>A card info failure response message.</returns>
        internal static CardInfoFailureResult CreateFailure(FailureErrorType errorType, CardInfoParameters parameters, String terminalId, String additionalReason)
        {
            // Used when no terminal response is available. The EcrId therefore comes from the
            // caller's parameters and the terminal ID is passed in. No service ID or transaction
            // IDs are set.
            return new CardInfoFailureResult.Builder()
                .EcrId(parameters.EcrId) // mandatory
                .TerminalId(terminalId) // mandatory
                .Error(errorType)
                .AdditionalReason(additionalReason) // optional
                .Build();
        }
    }
}
