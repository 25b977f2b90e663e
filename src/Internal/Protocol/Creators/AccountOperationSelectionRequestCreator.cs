/*
 * Builds an account-operation-selection request for a payment terminal in one of two wire formats,
 * Epas or Nexo, from the API-level AccountOperationSelectionParameters and the
 * TerminalInformation. CreateEpas and CreateNexo are the entry points. Each pairs a shared message
 * header with a body built by a format-specific chain: account details, then one result per
 * account operation, then a payment or reversal response built from either a TransactionResult or
 * a TransactionFailureResult. Both chains share the mappers for amounts, payment instruments, card
 * and track data, transaction ids, error conditions and enums. Many missing mandatory parts are
 * logged and left null, while unknown values in several enum mappers throw
 * ArgumentOutOfRangeException.
 */
using Ixdara.Vim.Api.Common;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects;
using Ixdara.Vim.Internal.Protocol.Nexo.Json.TransportObjects;
using TransactionType = Ixdara.Vim.Api.Common.TransactionType;

namespace Ixdara.Vim.Internal.Protocol.Creators {
    using System;
    using System.Collections.Generic;
    using Api.Parameters;
    using Api.Results;
    using Api.TerminalInformation;
    using Id;
    using NLog;
    using Util;
    /// <summary>
    /// Holds no state besides the static logger, so the two entry points can be called in any order
    /// and any number of times.
    /// </summary>
    internal static class AccountOperationSelectionRequestCreator {
        /// <summary>
        /// The initializer runs in written order, so the header, and with it a new service id, is
        /// made before the body. If body building throws, that id has already been requested.
        /// </summary>
        public static EpasSaleToPOIRequest CreateEpas( TerminalInformation terminalInformation,
            AccountOperationSelectionParameters accountOperationSelectionParameters) {
            EpasSaleToPOIRequest epasSaleToPOIRequest = new EpasSaleToPOIRequest {
                MessageHeader = CreateMessageHeader(terminalInformation, accountOperationSelectionParameters),
                AccountOperationSelectionRequest = CreateAccountOperationSelectionRequestEpas(accountOperationSelectionParameters)
            };
            return epasSaleToPOIRequest;
        }

        /// <summary>
        /// Same shape as CreateEpas, but the body comes from the Nexo chain, whose reversal
        /// responses carry no SaleData.
        /// </summary>
        public static NexoSaleToPOIRequest CreateNexo( TerminalInformation terminalInformation,
            AccountOperationSelectionParameters accountOperationSelectionParameters) {
            NexoSaleToPOIRequest nexoSaleToPOIRequest = new NexoSaleToPOIRequest {
                MessageHeader = CreateMessageHeader(terminalInformation, accountOperationSelectionParameters),
                AccountOperationSelectionRequest = CreateAccountOperationSelectionRequestNexo(accountOperationSelectionParameters)
            };
            return nexoSaleToPOIRequest;
        }

        /// <summary>
        /// Each call requests its own Service id from IdGenerator, so building both an Epas and a
        /// Nexo request for the same parameters requests two ids. The terminal id comes from
        /// TerminalInformation, the ECR id from the parameters, and the category is always
        /// AccountOperationSelection.
        /// </summary>
        private static MessageHeader CreateMessageHeader( TerminalInformation terminalInformation,
            AccountOperationSelectionParameters accountOperationSelectionParameters) {
            string serviceId = IdGenerator.NextId(IdType.Service);
            MessageHeader messageHeader = MessageHeaderCreator.CreateServiceRequest(terminalInformation.TerminalId,
                accountOperationSelectionParameters.EcrId, serviceId,
                MessageCategory.AccountOperationSelection);
            return messageHeader;
        }
        
        /// <summary>
        /// AccountDetails is built from the whole parameter object. CurrentAccountOperationResult
        /// is mapped separately and stays null when the parameters carry none.
        /// </summary>
        private static EpasAccountOperationSelectionRequest CreateAccountOperationSelectionRequestEpas(
            AccountOperationSelectionParameters accountOperationSelectionParameters) {
            EpasAccountOperationSelectionRequest request = new EpasAccountOperationSelectionRequest {
                AccountDetails = CreateAccountDetailsEpas(accountOperationSelectionParameters),
                CurrentAccountOperationResult = ToCurrentAccountOperationResult(accountOperationSelectionParameters.CurrentAccountOperationResult)
            };

            return request;
        }

        private static EpasAccountDetails CreateAccountDetailsEpas(AccountOperationSelectionParameters accountOperationSelectionParameters) {
            // A null parameter object is logged, and the mandatory AccountDetails is left null
            // instead of an exception being raised.
            if (accountOperationSelectionParameters == null) {
                logger.Error("Cannot create mandatory field AccountDetails. Parameters missing!");
                return null;
            }

            // AccountItem goes through the ToAccountItem extension. AccountOperationResult becomes
            // null, not an empty array, when the parameter list is empty.
            EpasAccountDetails accountDetails = new EpasAccountDetails {
                AccountItem = accountOperationSelectionParameters.AccountItem.ToAccountItem(),
                AccountOperationResult = CreateAccountOperationResultsEpas(accountOperationSelectionParameters.AccountOperationResult)
            };
            return accountDetails;
        }
        
        /// <summary>
        /// Nexo counterpart of CreateAccountOperationSelectionRequestEpas. It uses the same
        /// current-result mapping, so both formats encode that part identically.
        /// </summary>
        private static NexoAccountOperationSelectionRequest CreateAccountOperationSelectionRequestNexo(
            AccountOperationSelectionParameters accountOperationSelectionParameters) {
            NexoAccountOperationSelectionRequest request = new NexoAccountOperationSelectionRequest {
                AccountDetails = CreateAccountDetailsNexo(accountOperationSelectionParameters),
                CurrentAccountOperationResult = ToCurrentAccountOperationResult(accountOperationSelectionParameters.CurrentAccountOperationResult)
            };

            return request;
        }

        /// <summary>
        /// Mirrors CreateAccountDetailsEpas, including the logged null when the parameters are
        /// missing.
        /// </summary>
        private static NexoAccountDetails CreateAccountDetailsNexo(AccountOperationSelectionParameters accountOperationSelectionParameters) {
            if (accountOperationSelectionParameters == null) {
                logger.Error("Cannot create mandatory field AccountDetails. Parameters missing!");
                return null;
            }

            NexoAccountDetails accountDetails = new NexoAccountDetails {
                AccountItem = accountOperationSelectionParameters.AccountItem.ToAccountItem(),
                AccountOperationResult = CreateAccountOperationResultsNexo(accountOperationSelectionParameters.AccountOperationResult)
            };
            return accountDetails;
        }
        
        /// <summary>
        /// An empty list yields null, so the field is left out rather than sent as an empty array.
        /// Otherwise order is kept and each element is mapped one to one. For example, three
        /// results become an array of three, and a null element becomes a null entry.
        /// </summary>
        private static EpasAccountOperationResult[] CreateAccountOperationResultsEpas(List<Api.Common.Account.AccountOperationResult> paramAccountOperationResults) {
            if (paramAccountOperationResults.Count == 0) return null;

            List<EpasAccountOperationResult> list = new List<EpasAccountOperationResult>();
            foreach (var accountOperationResult in paramAccountOperationResults)
                list.Add(ToAccountOperationResultEpas(accountOperationResult));
            return list.ToArray();
        }

        /// <summary>
        /// Converts one API result into its Epas form. The mapped operation decides whether a
        /// payment response, a reversal response or neither is attached.
        /// </summary>
        private static EpasAccountOperationResult ToAccountOperationResultEpas(Api.Common.Account.AccountOperationResult paramAccountOperationResult) {
            // A null element is logged and yields a null array entry. It does not abort the rest
            // of the list.
            if (paramAccountOperationResult == null) {
                logger.Error("AccountOperationResult is null");
                return null;
            }
            // The operation is mapped first because the branches below test the mapped value.
            // ToAccountOperation throws for anything outside its four cases, and that exception
            // ends the whole request build.
            EpasAccountOperationResult result = new EpasAccountOperationResult {
                AccountOperation = ToAccountOperation(paramAccountOperationResult.AccountOperation)
            };

            // Payment-like operations get a PaymentResponse. A TransactionResult takes precedence
            // over a TransactionFailureResult when both are set. When neither is set, the empty
            // response from the next line stays in place and an error is logged.
            if (result.AccountOperation == AccountOperation.CompletePayment 
                || result.AccountOperation == AccountOperation.PartialPayment 
                || result.AccountOperation == AccountOperation.Refund) {
                // Pre-assigned so the mandatory field exists, if empty, even when neither result
                // source is present.
                result.PaymentResponse = new EpasPaymentResponse();
                if (paramAccountOperationResult.TransactionResult != null) {
                    result.PaymentResponse = CreatePaymentResponseEpas(paramAccountOperationResult.TransactionResult);
                } else if (paramAccountOperationResult.TransactionFailureResult != null) {
                    result.PaymentResponse = CreatePaymentFailureResponseEpas(paramAccountOperationResult.TransactionFailureResult);
                } else {
                    logger.Error("Cannot create mandatory field PaymentResponse");
                }
            } else if (result.AccountOperation == AccountOperation.Reversal) {
                result.ReversalResponse = new EpasReversalResponse();
                if (paramAccountOperationResult.TransactionResult != null) {
                    result.ReversalResponse = CreateReversalResponseEpas(paramAccountOperationResult.TransactionResult);
                } else if (paramAccountOperationResult.TransactionFailureResult != null) {
                    result.ReversalResponse = CreateReversalFailureResponseEpas(paramAccountOperationResult.TransactionFailureResult);
                } else {
                    logger.Error("Cannot create mandatory field ReversalResponse");
                }
            }
            return result;
        }

        /// <summary>
        /// The reversed amount is the transaction's AuthorizedAmount. Sale and POI data come from
        /// the ECR and terminal transaction ids, and each is logged and left null if its id is
        /// missing.
        /// </summary>
        private static EpasReversalResponse CreateReversalResponseEpas(TransactionResult transactionResult) {
            EpasReversalResponse response = new EpasReversalResponse
            {
                Response = CreateSuccessResponse(),
                SaleData = CreateSaleData(transactionResult.EcrTransactionId),
                POIData = CreatePOIData(transactionResult.TerminalTransactionId),
                ReversedAmount = transactionResult.AuthorizedAmount
            };
            return response;
        }

        /// <summary>
        /// A failure reversal carries the failure response and both id blocks, but no
        /// ReversedAmount.
        /// </summary>
        private static EpasReversalResponse CreateReversalFailureResponseEpas(TransactionFailureResult transactionFailureResult) {
            EpasReversalResponse response = new EpasReversalResponse
            {
                Response = CreateFailureResponse(transactionFailureResult),
                SaleData = CreateSaleData(transactionFailureResult.EcrTransactionId),
                POIData = CreatePOIData(transactionFailureResult.TerminalTransactionId),
            };
            return response;
        }

        /// <summary>
        /// A successful payment adds a PaymentResult, with type, instrument and amounts, to the
        /// Response, SaleData and POIData blocks.
        /// </summary>
        private static EpasPaymentResponse CreatePaymentResponseEpas(TransactionResult transactionResult) {
            EpasPaymentResponse response = new EpasPaymentResponse
            {
                Response = CreateSuccessResponse(),
                SaleData = CreateSaleData(transactionResult.EcrTransactionId),
                POIData = CreatePOIData(transactionResult.TerminalTransactionId),
                PaymentResult = CreatePaymentResultEpas(transactionResult)
            };
            return response;
        }

        /// <summary>
        /// PaymentType is null for transaction types other than Purchase and Refund.
        /// PaymentInstrumentData is null when the transaction has none or its type is not
        /// recognised.
        /// </summary>
        private static EpasPaymentResult CreatePaymentResultEpas(TransactionResult transactionResult) {
            EpasPaymentResult result = new EpasPaymentResult
            {
                PaymentType = ToPaymentType(transactionResult.TransactionType),
                PaymentInstrumentData = CreatePaymentInstrumentData(transactionResult.PaymentInstrumentData),
                AmountsResp = CreateAmountResp(transactionResult)
            };

            return result;
        }

        /// <summary>
        /// Failure counterpart of CreatePaymentResponseEpas. Its PaymentResult is built without
        /// amounts.
        /// </summary>
        private static EpasPaymentResponse CreatePaymentFailureResponseEpas(TransactionFailureResult transactionFailureResult) {
            EpasPaymentResponse response = new EpasPaymentResponse
            {
                Response = CreateFailureResponse(transactionFailureResult),
                SaleData = CreateSaleData(transactionFailureResult.EcrTransactionId),
                POIData = CreatePOIData(transactionFailureResult.TerminalTransactionId),
                PaymentResult = CreatePaymentFailureResultEpas(transactionFailureResult)
            };
            return response;
        }

        /// <summary>
        /// Only type and instrument are filled. AmountsResp stays unset because a failure result
        /// carries no amounts here.
        /// </summary>
        private static EpasPaymentResult CreatePaymentFailureResultEpas(TransactionFailureResult transactionFailureResult) {
            EpasPaymentResult result = new EpasPaymentResult
            {
                PaymentType = ToPaymentType(transactionFailureResult.TransactionType),
                PaymentInstrumentData = CreatePaymentInstrumentData(transactionFailureResult.PaymentInstrumentData)
            };

            return result;
        }

        
        /// <summary>
        /// Same rules as the Epas list: empty yields null, order is kept, and a null element yields
        /// a null entry.
        /// </summary>
        private static NexoAccountOperationResult[] CreateAccountOperationResultsNexo(List<Api.Common.Account.AccountOperationResult> paramAccountOperationResults) {
            if (paramAccountOperationResults.Count == 0) return null;

            List<NexoAccountOperationResult> list = new List<NexoAccountOperationResult>();
            foreach (var accountOperationResult in paramAccountOperationResults)
                list.Add(ToAccountOperationResultNexo(accountOperationResult));
            return list.ToArray();
        }

        /// <summary>
        /// Same branching and precedence as ToAccountOperationResultEpas, producing Nexo types.
        /// </summary>
        private static NexoAccountOperationResult ToAccountOperationResultNexo(Api.Common.Account.AccountOperationResult paramAccountOperationResult) {
            if (paramAccountOperationResult == null) {
                logger.Error("AccountOperationResult is null");
                return null;
            }
            NexoAccountOperationResult nexoAccountOperationResult = new NexoAccountOperationResult {
                AccountOperation = ToAccountOperation(paramAccountOperationResult.AccountOperation)
            };

            if (nexoAccountOperationResult.AccountOperation == AccountOperation.CompletePayment 
                || nexoAccountOperationResult.AccountOperation == AccountOperation.PartialPayment 
                || nexoAccountOperationResult.AccountOperation == AccountOperation.Refund) {
                // Pre-assigned so the mandatory PaymentResponse exists, if empty, when neither
                // result source is set.
                nexoAccountOperationResult.PaymentResponse = new NexoPaymentResponse();
                if (paramAccountOperationResult.TransactionResult != null) {
                    nexoAccountOperationResult.PaymentResponse = CreatePaymentResponseNexo(paramAccountOperationResult.TransactionResult);
                } else if (paramAccountOperationResult.TransactionFailureResult != null) {
                    nexoAccountOperationResult.PaymentResponse = CreatePaymentFailureResponseNexo(paramAccountOperationResult.TransactionFailureResult);
                } else {
                    logger.Error("Cannot create mandatory field PaymentResponse");
                }
            } else if (nexoAccountOperationResult.AccountOperation == AccountOperation.Reversal) {
                // Empty placeholder for the reversal case, replaced below when a success or
                // failure result is available.
                nexoAccountOperationResult.ReversalResponse = new NexoReversalResponse();
                if (paramAccountOperationResult.TransactionResult != null) {
                    nexoAccountOperationResult.ReversalResponse = CreateReversalResponseNexo(paramAccountOperationResult.TransactionResult);
                } else if (paramAccountOperationResult.TransactionFailureResult != null) {
                    nexoAccountOperationResult.ReversalResponse = CreateReversalFailureResponseNexo(paramAccountOperationResult.TransactionFailureResult);
                } else {
                    logger.Error("Cannot create mandatory field ReversalResponse");
                }
            }
            return nexoAccountOperationResult;
        }

        /// <summary>
        /// The Nexo reversal carries no SaleData, unlike its Epas counterpart. The reversed amount
        /// again comes from AuthorizedAmount.
        /// </summary>
        private static NexoReversalResponse CreateReversalResponseNexo(TransactionResult transactionResult) {
            NexoReversalResponse response = new NexoReversalResponse
            {
                Response = CreateSuccessResponse(),
                POIData = CreatePOIData(transactionResult.TerminalTransactionId),
                ReversedAmount = transactionResult.AuthorizedAmount
            };
            return response;
        }

        /// <summary>
        /// Only the failure Response and POIData are set. There is no SaleData and no amount.
        /// </summary>
        private static NexoReversalResponse CreateReversalFailureResponseNexo(TransactionFailureResult transactionFailureResult) {
            NexoReversalResponse response = new NexoReversalResponse
            {
                Response = CreateFailureResponse(transactionFailureResult),
                POIData = CreatePOIData(transactionFailureResult.TerminalTransactionId),
            };
            return response;
        }

        /// <summary>
        /// Same fields as the Epas success payment response, built from the shared helpers.
        /// </summary>
        private static NexoPaymentResponse CreatePaymentResponseNexo(TransactionResult transactionResult) {
            NexoPaymentResponse response = new NexoPaymentResponse
            {
                Response = CreateSuccessResponse(),
                SaleData = CreateSaleData(transactionResult.EcrTransactionId),
                POIData = CreatePOIData(transactionResult.TerminalTransactionId),
                PaymentResult = CreatePaymentResultNexo(transactionResult)
            };
            return response;
        }

        /// <summary>
        /// Same mapping as CreatePaymentResultEpas, producing a Nexo result.
        /// </summary>
        private static NexoPaymentResult CreatePaymentResultNexo(TransactionResult transactionResult) {
            NexoPaymentResult result = new NexoPaymentResult
            {
                PaymentType = ToPaymentType(transactionResult.TransactionType),
                PaymentInstrumentData = CreatePaymentInstrumentData(transactionResult.PaymentInstrumentData),
                AmountsResp = CreateAmountResp(transactionResult)
            };

            return result;
        }

        /// <summary>
        /// Failure payment response for Nexo. Unlike the Nexo reversal, it keeps SaleData.
        /// </summary>
        private static NexoPaymentResponse CreatePaymentFailureResponseNexo(TransactionFailureResult transactionFailureResult) {
            NexoPaymentResponse response = new NexoPaymentResponse
            {
                Response = CreateFailureResponse(transactionFailureResult),
                SaleData = CreateSaleData(transactionFailureResult.EcrTransactionId),
                POIData = CreatePOIData(transactionFailureResult.TerminalTransactionId),
                PaymentResult = CreatePaymentFailureResultNexo(transactionFailureResult)
            };
            return response;
        }

        /// <summary>
        /// No AmountsResp is set, as in the Epas failure result.
        /// </summary>
        private static NexoPaymentResult CreatePaymentFailureResultNexo(TransactionFailureResult transactionFailureResult) {
            NexoPaymentResult result = new NexoPaymentResult
            {
                PaymentType = ToPaymentType(transactionFailureResult.TransactionType),
                PaymentInstrumentData = CreatePaymentInstrumentData(transactionFailureResult.PaymentInstrumentData)
            };

            return result;
        }

        /// <summary>
        /// The three amounts are copied unchanged, with no totals or checks. The API's
        /// CashbackAmount lands in CashBackAmount.
        /// </summary>
        private static AmountsResp CreateAmountResp( TransactionResult transactionResult) {
            AmountsResp amountsResp = new AmountsResp {
                    AuthorizedAmount = transactionResult.AuthorizedAmount,
                    CashBackAmount = transactionResult.CashbackAmount,
                    TipAmount = transactionResult.TipAmount,
            };
            return amountsResp;
        }
        
        /// <summary>
        /// Dispatches on the instrument type. A null instrument yields null, and an unlisted type
        /// is logged and yields null. Since this switch handles exactly the three types that
        /// ToPaymentInstrumentType knows, the builders below never reach its throwing default.
        /// </summary>
        private static PaymentInstrumentData CreatePaymentInstrumentData(
            Api.Common.PaymentInstrumentData.PaymentInstrumentData paymentInstrumentData) {
            if (paymentInstrumentData == null) return null;

            switch (paymentInstrumentData.PaymentInstrumentType) {
                case Api.Common.PaymentInstrumentData.PaymentInstrumentType.AlternativePayment:
                    return CreateAlternativePaymentPaymentInstrumentData(paymentInstrumentData);
                case Api.Common.PaymentInstrumentData.PaymentInstrumentType.Card:
                    return CreateCardPaymentInstrumentData(paymentInstrumentData);
                case Api.Common.PaymentInstrumentData.PaymentInstrumentType.Cash:
                    return CreateCashPaymentInstrumentData(paymentInstrumentData);
                default:
                    logger.Error("Unknown payment instrument type: {0}", paymentInstrumentData.PaymentInstrumentType);
                    return null;
            }
        }

        /// <summary>
        /// Cash carries nothing but its type.
        /// </summary>
        private static PaymentInstrumentData CreateCashPaymentInstrumentData(
            Api.Common.PaymentInstrumentData.PaymentInstrumentData paramPaymentInstrumentData) {
            return new PaymentInstrumentData {
                PaymentInstrumentType = ToPaymentInstrumentType(
                    paramPaymentInstrumentData.PaymentInstrumentType)
            };
        }
        
        /// <summary>
        /// Alternative payments add a _vf_AlternativePaymentData block. Its source,
        /// AlternativePaymentData, is read without a null check, so it must be set for this type.
        /// </summary>
        private static PaymentInstrumentData CreateAlternativePaymentPaymentInstrumentData(
            Api.Common.PaymentInstrumentData.PaymentInstrumentData paramPaymentInstrumentData) {
            return new PaymentInstrumentData {
                PaymentInstrumentType = ToPaymentInstrumentType(
                    paramPaymentInstrumentData.PaymentInstrumentType),
                _vf_AlternativePaymentData = ToAlternativePaymentData(
                    paramPaymentInstrumentData.AlternativePaymentData)
            };
        }

        /// <summary>
        /// The brand is copied and the entry mode goes through the ToEntryMode extension.
        /// ProviderTransactionId is passed to ToTransactionIdentificationType, which dereferences
        /// it, so it must be non-null.
        /// </summary>
        private static _vf_AlternativePaymentData ToAlternativePaymentData(Api.Common.PaymentInstrumentData.AlternativePaymentData paramAlternativePaymentData) {
            return new _vf_AlternativePaymentData {
                AlternativePaymentBrand = paramAlternativePaymentData.AlternativePaymentBrand,
                EntryMode = paramAlternativePaymentData.EntryMode.ToEntryMode(),
                ProviderTransactionID = ToTransactionIdentificationType(paramAlternativePaymentData.ProviderTransactionId)
            };
        }

        /// <summary>
        /// Card instruments add CardData. Its source CardData is read without a null check.
        /// </summary>
        private static PaymentInstrumentData CreateCardPaymentInstrumentData(
            Api.Common.PaymentInstrumentData.PaymentInstrumentData paramPaymentInstrumentData) {
            return new PaymentInstrumentData {
                PaymentInstrumentType = ToPaymentInstrumentType(
                    paramPaymentInstrumentData.PaymentInstrumentType),
                CardData = ToCardData(paramPaymentInstrumentData.CardData)
            };
        }

        /// <summary>
        /// Brand, masked PAN and country code are copied as they are. Sensitive data is optional
        /// and becomes null when absent.
        /// </summary>
        private static CardData ToCardData(Api.Common.PaymentInstrumentData.CardData paramCardData) {
            CardData data = new CardData {
                PaymentBrand = paramCardData.PaymentBrand,
                MaskedPAN = paramCardData.MaskedPan,
                EntryMode = paramCardData.EntryMode.ToEntryMode(),
                CardCountryCode = paramCardData.CardCountryCode,
                SensitiveCardData = ToSensitiveCardData(paramCardData.SensitiveCardData)
            };
            return data;
        }
        
        /// <summary>
        /// Absent sensitive card data yields null rather than an empty block.
        /// </summary>
        private static SensitiveCardData ToSensitiveCardData(Api.Common.SensitiveCardData.SensitiveCardData paramSensitiveCardData) {
            if (paramSensitiveCardData == null) return null;

            return new SensitiveCardData {
                PAN = paramSensitiveCardData.Pan,
                CardSeqNumb = paramSensitiveCardData.CardSequenceNumber,
                ExpiryDate = paramSensitiveCardData.ExpiryDate,
                TrackData = ToTrackDataList(paramSensitiveCardData.TrackData)
            };
        }

        /// <summary>
        /// An empty track list yields null. Otherwise each track is mapped in order.
        /// </summary>
        private static TrackData[] ToTrackDataList(List<Api.Common.SensitiveCardData.TrackData> paramTrackData) {
            if (paramTrackData.Count == 0) return null;

            List<TrackData> list = new List<TrackData>();
            foreach (var trackData in paramTrackData) list.Add(ToTrackData(trackData));
            return list.ToArray();
        }

        /// <summary>
        /// Track number and value are copied. Only the format is translated.
        /// </summary>
        private static TrackData ToTrackData(Api.Common.SensitiveCardData.TrackData paramTrackData) {
            return new TrackData {
                TrackNumb = paramTrackData.TrackNumb,
                TrackFormat = ToTrackFormat(paramTrackData.TrackFormat),
                TrackValue = paramTrackData.TrackValue
            };
        }

        /// <summary>
        /// A null format stays null. The six known formats map name for name, and any other value
        /// is logged and dropped to null, which affects only that field and not the whole track.
        /// </summary>
        private static TrackFormat? ToTrackFormat(Api.Common.SensitiveCardData.TrackFormatType? trackFormat) {
            if (trackFormat == null) return null;

            switch (trackFormat) {
                case Api.Common.SensitiveCardData.TrackFormatType.ISO: return TrackFormat.ISO;
                case Api.Common.SensitiveCardData.TrackFormatType.JIS_I: return TrackFormat.JIS_I;
                case Api.Common.SensitiveCardData.TrackFormatType.JIS_II: return TrackFormat.JIS_II;
                case Api.Common.SensitiveCardData.TrackFormatType.AAMVA: return TrackFormat.AAMVA;
                case Api.Common.SensitiveCardData.TrackFormatType.CMC_7: return TrackFormat.CMC_7;
                case Api.Common.SensitiveCardData.TrackFormatType.E_13B: return TrackFormat.E_13B;
                default:
                    logger.Error("Unknown track format type: {0}", trackFormat);
                    return null;
            }
        }

        /// <summary>
        /// Unlike CreatePaymentInstrumentData, an unknown value here throws
        /// ArgumentOutOfRangeException instead of returning null.
        /// </summary>
        private static PaymentInstrumentType ToPaymentInstrumentType(
            Api.Common.PaymentInstrumentData.PaymentInstrumentType paymentInstrumentType) {
            switch (paymentInstrumentType) {
                case Api.Common.PaymentInstrumentData.PaymentInstrumentType.AlternativePayment:
                    return PaymentInstrumentType.AlternativePayment;
                case Api.Common.PaymentInstrumentData.PaymentInstrumentType.Card:
                    return PaymentInstrumentType.Card;
                case Api.Common.PaymentInstrumentData.PaymentInstrumentType.Cash:
                    return PaymentInstrumentType.Cash;
                default:
                    string errorMessage = $"Unknown payment instrument type: {paymentInstrumentType}";
                    logger.Error(errorMessage);
                    throw new ArgumentOutOfRangeException(errorMessage);
            }
        }

        /// <summary>
        /// Purchase maps to Normal and Refund maps to Refund. Any other transaction type is logged
        /// and the optional PaymentType is left null.
        /// </summary>
        private static PaymentType? ToPaymentType(TransactionType transactionType) {
            switch (transactionType) {
                case TransactionType.Purchase: return PaymentType.Normal;
                case TransactionType.Refund: return PaymentType.Refund;
                default:
                    logger.Error("Unhandled transaction type: {0}", transactionType);
                    return null;
            }
        }

        /// <summary>
        /// A missing terminal transaction id is logged, and POIData becomes null so the id mapper
        /// is never handed null.
        /// </summary>
        private static POIData CreatePOIData(TransactionId transactionId) {
            if (transactionId == null) {
                logger.Error("Cannot create mandatory field POIData. TransactionId missing!");
                return null;
            }

            POIData poiData = new POIData {
                POITransactionID = ToTransactionIdentificationType(transactionId)
            };
            return poiData;
        }

        /// <summary>
        /// Same guard as CreatePOIData, for the ECR side's transaction id.
        /// </summary>
        private static SaleData CreateSaleData(TransactionId transactionId) {
            if (transactionId == null) {
                logger.Error("Cannot create mandatory field SaleData. TransactionId missing!");
                return null;
            }

            SaleData saleData = new SaleData {
                SaleTransactionID = ToTransactionIdentificationType(transactionId)
            };
            return saleData;
        }

        /// <summary>
        /// A success response carries only Result. AdditionalResponse and ErrorCondition stay
        /// unset.
        /// </summary>
        private static Response CreateSuccessResponse() {
            Response response = new Response {
                Result = Result.Success
            };
            return response;
        }

        /// <summary>
        /// AdditionalReason is copied into AdditionalResponse. The error goes through
        /// ToErrorCondition, which throws on an unmapped value, so a bad error type aborts the
        /// whole request build.
        /// </summary>
        private static Response CreateFailureResponse(TransactionFailureResult failureResult) {
            Response response = new Response {
                Result = Result.Failure,
                AdditionalResponse = failureResult.AdditionalReason,
                ErrorCondition = ToErrorCondition(failureResult.Error)
            };
            return response;
        }

        /// <summary>
        /// Mostly name-for-name. The exception is TemporaryUnavailable, which becomes DeviceOut.
        /// For example, a failure with FailureErrorType.TemporaryUnavailable is sent as
        /// ErrorCondition.DeviceOut. Unlisted values throw.
        /// </summary>
        private static ErrorCondition ToErrorCondition(FailureErrorType error) {
            switch (error) {
                case FailureErrorType.Aborted:
                    return ErrorCondition.Aborted;
                case FailureErrorType.Busy:
                    return ErrorCondition.Busy;
                case FailureErrorType.Cancel:
                    return ErrorCondition.Cancel;
                case FailureErrorType.TemporaryUnavailable:
                    return ErrorCondition.DeviceOut;
                case FailureErrorType.InProgress:
                    return ErrorCondition.InProgress;
                case FailureErrorType.LoggedOut:
                    return ErrorCondition.LoggedOut;
                case FailureErrorType.MessageFormat:
                    return ErrorCondition.MessageFormat;
                case FailureErrorType.NotAllowed:
                    return ErrorCondition.NotAllowed;
                case FailureErrorType.NotFound:
                    return ErrorCondition.NotFound;
                case FailureErrorType.PaymentRestriction:
                    return ErrorCondition.PaymentRestriction;
                case FailureErrorType.Refusal:
                    return ErrorCondition.Refusal;
                case FailureErrorType.UnavailableService:
                    return ErrorCondition.UnavailableService;
                case FailureErrorType.InvalidCard:
                    return ErrorCondition.InvalidCard;
                case FailureErrorType.UnreachableHost:
                    return ErrorCondition.UnreachableHost;
                case FailureErrorType.WrongPIN:
                    return ErrorCondition.WrongPIN;
                default:
                    string errorMessage = $"Unhandled error: '{error}'";
                    logger.Error(errorMessage);
                    throw new ArgumentOutOfRangeException(errorMessage);
            }
        }

        /// <summary>
        /// A null input yields null. Otherwise the operation is mapped through ToAccountOperation,
        /// which can throw, and the terminal transaction id must be non-null because it is
        /// dereferenced.
        /// </summary>
        private static CurrentAccountOperationResult ToCurrentAccountOperationResult(Api.Common.Account.CurrentAccountOperationResult paramCurrentAccountOperationResult) {
            if (paramCurrentAccountOperationResult == null) return null;

            return new CurrentAccountOperationResult {
                AccountOperation = ToAccountOperation(paramCurrentAccountOperationResult.AccountOperation),
                POITransactionID = ToTransactionIdentificationType(paramCurrentAccountOperationResult.TerminalTransactionId)
            };
        }

        /// <summary>
        /// Copies Id and Timestamp as they are. The id is dereferenced without a check;
        /// CreatePOIData and CreateSaleData guard against null first.
        /// </summary>
        private static TransactionIdentificationType ToTransactionIdentificationType(TransactionId transactionID) {
            TransactionIdentificationType type = new TransactionIdentificationType {
                TransactionID = transactionID.Id,
                TimeStamp = transactionID.Timestamp
            };
            return type;
        }

        /// <summary>
        /// Four API values are mapped. Any other value is logged and raises
        /// ArgumentOutOfRangeException, which propagates out of CreateEpas or CreateNexo.
        /// </summary>
        private static AccountOperation ToAccountOperation( Api.Common.Account.AccountOperationType accountOperationType) {
            switch (accountOperationType) {
                case Api.Common.Account.AccountOperationType.CompletePayment:
                    return AccountOperation.CompletePayment;
                case Api.Common.Account.AccountOperationType.PartialPayment:
                    return AccountOperation.PartialPayment;
                case Api.Common.Account.AccountOperationType.PrintAccount: 
                    return AccountOperation.PrintAccount;
                case Api.Common.Account.AccountOperationType.PrintReceipt:
                    return AccountOperation.PrintReceipt;
                default:
                    string errorMessage = $"Discarding unknown AccountOperationType: {accountOperationType}";
                    logger.Error(errorMessage);
                    throw new ArgumentOutOfRangeException(errorMessage);
            }
        }
        
        /// <summary>
        /// Shared by every method. It is named after the type's full name, so log output can be
        /// filtered to this creator.
        /// </summary>
        private static readonly Logger logger = LogManager.GetLogger( typeof( AccountOperationSelectionRequestCreator).ToString());
    }
}
