/*
 * Builds a SaleToPOIRequest from API-level AccountOperationSelectionParameters by translating each
 * API object and enum into its JSON transport counterpart. Create builds the message header from
 * the terminal serial number and a newly requested service ID. It then walks down from the account
 * details and per-operation results into payment or reversal responses, sale and terminal
 * transaction IDs, payment instrument data, card data and track data. Missing optional parts
 * become null, and missing mandatory parts are logged and left null instead of failing. Unknown
 * enum values either throw ArgumentOutOfRangeException or are logged and mapped to null, depending
 * on the converter.
 */
using System;
using System.Collections.Generic;
using NLog;
using Ixdara.Vim.Api.Parameters;
using Ixdara.Vim.Api.Common.Account;
using Ixdara.Vim.Api.TerminalInformation;
using Ixdara.Vim.Api.Results;
using Ixdara.Vim.Api.Common.PaymentInstrumentData;
using Ixdara.Vim.Api.Common.SensitiveCardData;
using Ixdara.Vim.Internal.Id;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Common;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Common.Account;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Request;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Response;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Request.Account;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Request.Payment;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Response.Payment;
using EntryModeType = Ixdara.Vim.Api.Common.EntryModeType;
using TransactionType = Ixdara.Vim.Api.Common.TransactionType;
using FailureErrorType = Ixdara.Vim.Api.Common.FailureErrorType;
using AccountItem = Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Request.Account.AccountItem;
using AccountOperationResult = Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Request.Account.AccountOperationResult;
using CurrentAccountOperationResult = Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Request.Account.CurrentAccountOperationResult;
using CardData = Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Common.CardData;
using SensitiveCardData = Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Common.SensitiveCardData;
using TrackData = Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Common.TrackData;

namespace Ixdara.Vim.Internal.Protocol.Epas.Creators
{
    /// <summary>
    /// Holds no per-request state apart from the terminal information passed in, so one instance
    /// can build any number of requests, each as a separate object graph.
    /// </summary>
    internal class AccountOperationSelectionRequestCreator
    {
        /// <summary>
        /// Supplies the serial number placed in the message header; it is read only in
        /// CreateMessageHeader.
        /// </summary>
        private readonly TerminalInformation terminalInformation;

        /// <summary>
        /// The terminal information is stored as given and not checked here; it is first used when
        /// a header is built.
        /// </summary>
        public AccountOperationSelectionRequestCreator (TerminalInformation terminalInformation)
        {
            this.terminalInformation = terminalInformation;
        }
        
        /// <summary>
        /// The object initializer assigns MessageHeader first, so the service ID is requested
        /// before any body conversion runs, and it has already been drawn if a later converter
        /// throws.
        /// </summary>
        public SaleToPOIRequest Create(AccountOperationSelectionParameters accountOperationSelectionParameters)
        {
            return new SaleToPOIRequest
            {
                MessageHeader = CreateMessageHeader(accountOperationSelectionParameters),
                AccountOperationSelectionRequest = CreateAccountOperationSelectionRequest(accountOperationSelectionParameters)
            };
        }
        
        /// <summary>
        /// CurrentAccountOperationResult is optional and becomes null when absent, whereas
        /// AccountDetails is treated as mandatory by CreateAccountDetails.
        /// </summary>
        private AccountOperationSelectionRequest CreateAccountOperationSelectionRequest(AccountOperationSelectionParameters accountOperationSelectionParameters)
        {
            return new AccountOperationSelectionRequest
            {
                AccountDetails = CreateAccountDetails(accountOperationSelectionParameters),
                CurrentAccountOperationResult = ToCurrentAccountOperationResult(accountOperationSelectionParameters.CurrentAccountOperationResult)
            };
        }

        /// <summary>
        /// Combines the converted account item with the converted list of per-operation results
        /// into one AccountDetails object.
        /// </summary>
        private AccountDetails CreateAccountDetails(AccountOperationSelectionParameters accountOperationSelectionParameters)
        {
            // A null parameters object is logged as an error and gives a null AccountDetails
            // instead of an exception.
            if (accountOperationSelectionParameters == null)
            {
                logger.Error("Cannot create mandatory field AccountDetails. Parameters missing!");
                return null;
            }
            return new AccountDetails
            {
                AccountItem = ToAccountItem(accountOperationSelectionParameters.AccountItem),
                AccountOperationResult = CreateAccountOperationResults(accountOperationSelectionParameters.AccountOperationResult)
            };
        }

        /// <summary>
        /// Copies the account item field by field, and expects the item itself to be non-null. Only
        /// the status needs an enum mapping and the account ID needs wrapping, while the currency
        /// is sent as its string form.
        /// </summary>
        private AccountItem ToAccountItem(Api.Common.Account.AccountItem paramAccountItem)
        {
            return new AccountItem
            {
                AccountStatus = ToAccountStatus(paramAccountItem.Status),
                AccountLockedBy = paramAccountItem.AccountLockedBy,
                Currency = paramAccountItem.Currency.ToString(),
                OperatorID = paramAccountItem.OperatorId,
                RemainingAmount = paramAccountItem.RemainingAmount,
                SaleAccountID = CreateSaleAccountID(paramAccountItem.AccountId),
                TotalAmount = paramAccountItem.TotalAmount
            };
        }

        /// <summary>
        /// A missing account ID is logged as an error and yields a null SaleAccountID, while the
        /// rest of the item is still filled.
        /// </summary>
        private SaleAccountID CreateSaleAccountID(AccountId accountId)
        {
            if (accountId == null)
            {
                logger.Error("Cannot create mandatory field SaleAccountID");
                return null;
            }
            return new SaleAccountID
            {
                AccountID = accountId.Id,
                TimeStamp = accountId.Timestamp
            };
        }
    
        /// <summary>
        /// Maps the three known statuses one to one. Any other value, such as an integer cast to
        /// the enum, is logged and rejected with ArgumentOutOfRangeException, which aborts building
        /// the whole request.
        /// </summary>
        private AccountStatus ToAccountStatus(AccountStatusType accountStatusType)
        {
            switch (accountStatusType)
            {
                case AccountStatusType.Open:
                    return AccountStatus.Open;
                case AccountStatusType.Locked:
                    return AccountStatus.Locked;
                case AccountStatusType.Closed:
                    return AccountStatus.Closed;
                default:
                    string format = string.Format("Discarding unknown AccountStatusType: {0}", accountStatusType);
                    logger.Error(format);
                    throw new ArgumentOutOfRangeException(format);
            }
        }

        /// <summary>
        /// Keeps input order and count: each API result yields exactly one transport entry, so a
        /// null element becomes a null entry in the array rather than being dropped. An empty list
        /// gives an empty array, not null.
        /// </summary>
        private AccountOperationResult[] CreateAccountOperationResults(List<Api.Common.Account.AccountOperationResult> paramAccountOperationResults)
        {
            List<AccountOperationResult> transportObjectsList = new List<AccountOperationResult>();
            foreach (Api.Common.Account.AccountOperationResult paramAccountOperationResult in paramAccountOperationResults)
            {
                transportObjectsList.Add(ToAccountOperationResult(paramAccountOperationResult));
            }
            return transportObjectsList.ToArray();
        }

        /// <summary>
        /// Translates one operation result, then attaches a payment or reversal response chosen by
        /// the mapped operation kind. Other kinds, such as PrintAccount and PrintReceipt, carry
        /// neither response.
        /// </summary>
        private AccountOperationResult ToAccountOperationResult(Api.Common.Account.AccountOperationResult paramAccountOperationResult)
        {
            if (paramAccountOperationResult == null)
            {
                logger.Error("AccountOperationResult is null");
                return null;
            }
            AccountOperationResult accountOperationResult = new AccountOperationResult
            {
                AccountOperation = ToAccountOperation(paramAccountOperationResult.AccountOperation),
            };
            // CompletePayment, PartialPayment and Refund share the payment response path. When
            // both TransactionResult and TransactionFailureResult are set, the success result wins
            // because it is checked first.
            if (accountOperationResult.AccountOperation == AccountOperation.CompletePayment
                || accountOperationResult.AccountOperation == AccountOperation.PartialPayment
                || accountOperationResult.AccountOperation == AccountOperation.Refund)
            {
                // Creating an empty PaymentResponse up front means that when neither result is
                // supplied, the error is logged but the operation result still carries an empty
                // response object rather than null.
                accountOperationResult.PaymentResponse = new PaymentResponse();                
                if (paramAccountOperationResult.TransactionResult != null)
                    accountOperationResult.PaymentResponse = CreatePaymentResponse(paramAccountOperationResult.TransactionResult);
                else if (paramAccountOperationResult.TransactionFailureResult != null)
                    accountOperationResult.PaymentResponse = CreatePaymentFailureResponse(paramAccountOperationResult.TransactionFailureResult);
                else
                    logger.Error("Cannot create mandatory field PaymentResponse");
            }
            else if (accountOperationResult.AccountOperation == AccountOperation.Reversal)
            {
                // Follows the same pattern as the payment branch: an empty ReversalResponse
                // remains when neither result is present, and a success result takes precedence
                // over a failure result.
                accountOperationResult.ReversalResponse = new ReversalResponse();
                if (paramAccountOperationResult.TransactionResult != null)
                    accountOperationResult.ReversalResponse = CreateReversalResponse(paramAccountOperationResult.TransactionResult);
                else if (paramAccountOperationResult.TransactionFailureResult != null)
                    accountOperationResult.ReversalResponse = CreateReversalFailureResponse(paramAccountOperationResult.TransactionFailureResult);
                else
                    logger.Error("Cannot create mandatory field ReversalResponse");                                       
            }
            return accountOperationResult;
        }

        /// <summary>
        /// A successful reversal reports the transaction's authorized amount as ReversedAmount,
        /// together with a success Response and both the sale and terminal transaction IDs.
        /// </summary>
        private ReversalResponse CreateReversalResponse(TransactionResult transactionResult)
        {
            return new ReversalResponse
            {
                Response = CreateSuccessResponse(),
                SaleData = CreateSaleData(transactionResult.EcrTransactionId),
                POIData = CreatePOIData(transactionResult.TerminalTransactionId),
                ReversedAmount = transactionResult.AuthorizedAmount,
            };
        }

        /// <summary>
        /// A failed reversal carries the error condition and reason from CreateFailureResponse, but
        /// ReversedAmount is not set.
        /// </summary>
        private ReversalResponse CreateReversalFailureResponse(TransactionFailureResult transactionFailureResult)
        {
            return new ReversalResponse
            {
                Response = CreateFailureResponse(transactionFailureResult),
                SaleData = CreateSaleData(transactionFailureResult.EcrTransactionId),
                POIData = CreatePOIData(transactionFailureResult.TerminalTransactionId)
            };
        }

        /// <summary>
        /// A successful payment response combines a success Response, the sale-side ID from
        /// EcrTransactionId, the terminal-side ID from TerminalTransactionId, and a PaymentResult
        /// that includes the amounts.
        /// </summary>
        private PaymentResponse CreatePaymentResponse(TransactionResult transactionResult)
        {
            return new PaymentResponse
            {
                Response = CreateSuccessResponse(),
                SaleData = CreateSaleData(transactionResult.EcrTransactionId),
                POIData = CreatePOIData(transactionResult.TerminalTransactionId),
                PaymentResult = CreatePaymentResult(transactionResult)
            };
        }

        /// <summary>
        /// PaymentType comes from the transaction type and is null for types other than Purchase
        /// and Refund. Instrument data is also null when none is supplied.
        /// </summary>
        private PaymentResult CreatePaymentResult(TransactionResult transactionResult)
        {
            return new PaymentResult
            {
                PaymentType = ToPaymentType(transactionResult.TransactionType),
                PaymentInstrumentData = CreatePaymentInstrumentData(transactionResult.PaymentInstrumentData),
                AmountsResp = CreateAmountResp(transactionResult)
            };
        }

        /// <summary>
        /// Amounts are copied unchanged and nothing is summed. For example, an authorized amount of
        /// 20 with a tip of 2 is sent as 20 and 2, not 22.
        /// </summary>
        private AmountsResp CreateAmountResp(TransactionResult transactionResult)
        {
            return new AmountsResp
            {
                AuthorizedAmount = transactionResult.AuthorizedAmount,
                CashBackAmount = transactionResult.CashbackAmount,
                TipAmount = transactionResult.TipAmount
            };
        }

        /// <summary>
        /// Null input returns null without logging, because instrument data is optional. Each known
        /// type goes to its own builder, while an unknown type is logged and yields null here
        /// rather than throwing.
        /// </summary>
        private Json.TransportObjects.Common.PaymentInstrumentData CreatePaymentInstrumentData(Api.Common.PaymentInstrumentData.PaymentInstrumentData paymentInstrumentData)
        {
            if (paymentInstrumentData == null)
                return null;

            switch (paymentInstrumentData.PaymentInstrumentType)
            {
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
        /// Cash carries only its instrument type; no card or alternative-payment data is attached.
        /// </summary>
        private Json.TransportObjects.Common.PaymentInstrumentData CreateCashPaymentInstrumentData(Api.Common.PaymentInstrumentData.PaymentInstrumentData paramPaymentInstrumentData)
        {
            return new Json.TransportObjects.Common.PaymentInstrumentData
            {
                PaymentInstrumentType = ToPaymentInstrumentType(paramPaymentInstrumentData.PaymentInstrumentType)
            };
        }

        /// <summary>
        /// An alternative payment adds the brand, entry mode and provider transaction ID alongside
        /// the type, and expects AlternativePaymentData to be present.
        /// </summary>
        private Json.TransportObjects.Common.PaymentInstrumentData CreateAlternativePaymentPaymentInstrumentData(Api.Common.PaymentInstrumentData.PaymentInstrumentData paramPaymentInstrumentData)
        {
            return new Json.TransportObjects.Common.PaymentInstrumentData
            {
                PaymentInstrumentType = ToPaymentInstrumentType(paramPaymentInstrumentData.PaymentInstrumentType),
                _vf_AlternativePaymentData = ToAlternativePaymentData(paramPaymentInstrumentData.AlternativePaymentData)
            };
        }

        /// <summary>
        /// ToEntryMode throws on an unknown mode, so an unrecognised alternative-payment entry mode
        /// aborts the whole request instead of dropping the field.
        /// </summary>
        private _vf_AlternativePaymentData ToAlternativePaymentData(AlternativePaymentData paramAlternativePaymentData)
        {
            return new _vf_AlternativePaymentData
            {
                AlternativePaymentBrand = paramAlternativePaymentData.AlternativePaymentBrand,
                EntryMode = ToEntryMode(paramAlternativePaymentData.EntryMode),
                ProviderTransactionID = ToTransactionIdentificationType(paramAlternativePaymentData.ProviderTransactionId)
            };
        }

        /// <summary>
        /// A card payment adds CardData built from the API card data. That card data is expected to
        /// be non-null here, unlike its SensitiveCardData, which is optional.
        /// </summary>
        private Json.TransportObjects.Common.PaymentInstrumentData CreateCardPaymentInstrumentData(Api.Common.PaymentInstrumentData.PaymentInstrumentData paramPaymentInstrumentData)
        {
            return new Json.TransportObjects.Common.PaymentInstrumentData
            {
                PaymentInstrumentType = ToPaymentInstrumentType(paramPaymentInstrumentData.PaymentInstrumentType),
                CardData = ToCardData(paramPaymentInstrumentData.CardData)
            };
        }

        /// <summary>
        /// Brand, masked PAN and country code are passed through unchanged. Only EntryMode is
        /// mapped, and SensitiveCardData is converted separately and becomes null when absent.
        /// </summary>
        private CardData ToCardData(Api.Common.PaymentInstrumentData.CardData paramCardData)
        {
            return new CardData
            {
                PaymentBrand = paramCardData.PaymentBrand,
                MaskedPAN = paramCardData.MaskedPan,
                EntryMode = ToEntryMode(paramCardData.EntryMode),
                CardCountryCode = paramCardData.CardCountryCode,
                SensitiveCardData = ToSensitiveCardData(paramCardData.SensitiveCardData)
            };
        }

        /// <summary>
        /// A null input yields null, leaving the transport field null. PAN, card sequence number
        /// and expiry date are copied as they are.
        /// </summary>
        private SensitiveCardData ToSensitiveCardData(Api.Common.SensitiveCardData.SensitiveCardData paramSensitiveCardData)
        {
            if (paramSensitiveCardData == null)
                return null;

            return new SensitiveCardData
            {
                PAN = paramSensitiveCardData.Pan,
                CardSeqNumb = paramSensitiveCardData.CardSequenceNumber,
                ExpiryDate = paramSensitiveCardData.ExpiryDate,
                TrackData = ToTrackDataList(paramSensitiveCardData.TrackData)
            };
        }

        /// <summary>
        /// An empty track list becomes null instead of an empty array, so the field is left unset.
        /// A non-empty list keeps its order with one entry per track; for example, two tracks give
        /// a two-element array.
        /// </summary>
        private TrackData[] ToTrackDataList(List<Api.Common.SensitiveCardData.TrackData> paramTrackData)
        {
            if (paramTrackData.Count == 0)
                return null;
            
            List<TrackData> transportObjectsList = new List<TrackData>();
            foreach (var paramOneTrackData in paramTrackData)
            {
                transportObjectsList.Add(ToTrackData(paramOneTrackData));
            }
            return transportObjectsList.ToArray();
        }

        /// <summary>
        /// Track number and value are copied directly; only the format goes through a mapping that
        /// tolerates null.
        /// </summary>
        private TrackData ToTrackData(Api.Common.SensitiveCardData.TrackData paramTrackData)
        {
            return new TrackData
            {
                TrackNumb = paramTrackData.TrackNumb,
                TrackFormat = ToTrackFormat(paramTrackData.TrackFormat),
                TrackValue = paramTrackData.TrackValue
            };
        }

        /// <summary>
        /// Nullable in and out: a null format stays null, the six listed formats map by name, and
        /// anything else is logged and becomes null rather than throwing.
        /// </summary>
        private TrackFormat? ToTrackFormat(TrackFormatType? trackFormat)
        {
            if (trackFormat == null)
                return null;

            switch (trackFormat)
            {
                case TrackFormatType.ISO:
                    return TrackFormat.ISO;
                case TrackFormatType.JIS_I:
                    return TrackFormat.JIS_I;
                case TrackFormatType.JIS_II:
                    return TrackFormat.JIS_II;
                case TrackFormatType.AAMVA:
                    return TrackFormat.AAMVA;
                case TrackFormatType.CMC_7:
                    return TrackFormat.CMC_7;
                case TrackFormatType.E_13B:
                    return TrackFormat.E_13B;
                default:
                    logger.Error("Unknown track format type: {0}", trackFormat);
                    return null;
            }
        }

        /// <summary>
        /// Public and static, so it works without an instance. It maps the eleven listed entry
        /// modes by name, and logs and throws ArgumentOutOfRangeException for any other value.
        /// </summary>
        public static EntryMode ToEntryMode(EntryModeType entryMode)
        {
            switch (entryMode)
            {
                case EntryModeType.RFID: return EntryMode.RFID;
                case EntryModeType.Keyed: return EntryMode.Keyed;
                case EntryModeType.Manual: return EntryMode.Manual;
                case EntryModeType.File: return EntryMode.File;
                case EntryModeType.Scanned: return EntryMode.Scanned;
                case EntryModeType.MagStripe: return EntryMode.MagStripe;
                case EntryModeType.ICC: return EntryMode.ICC;
                case EntryModeType.SynchronousICC: return EntryMode.SynchronousICC;
                case EntryModeType.Tapped: return EntryMode.Tapped;
                case EntryModeType.Contactless: return EntryMode.Contactless;
                case EntryModeType.Mobile: return EntryMode.Mobile;
                default:
                    string format = string.Format("Unknown entry mode: {0}", entryMode);
                    logger.Error(format);
                    throw new ArgumentOutOfRangeException(format);
            }
        }

        /// <summary>
        /// Maps the three instrument types by name; any other value is logged and rejected with
        /// ArgumentOutOfRangeException.
        /// </summary>
        private static Json.TransportObjects.Common.PaymentInstrumentType ToPaymentInstrumentType(Api.Common.PaymentInstrumentData.PaymentInstrumentType paymentInstrumentType)
        {
            switch (paymentInstrumentType)
            {
                case Api.Common.PaymentInstrumentData.PaymentInstrumentType.AlternativePayment:
                    return Json.TransportObjects.Common.PaymentInstrumentType.AlternativePayment;
                case Api.Common.PaymentInstrumentData.PaymentInstrumentType.Card:
                    return Json.TransportObjects.Common.PaymentInstrumentType.Card;
                case Api.Common.PaymentInstrumentData.PaymentInstrumentType.Cash:
                    return Json.TransportObjects.Common.PaymentInstrumentType.Cash;
                default:
                    string format = string.Format("Unknown payment instrument type: {0}", paymentInstrumentType);
                    logger.Error(format);
                    throw new ArgumentOutOfRangeException(format);
            }
        }

        /// <summary>
        /// A failed payment response reuses the same sale and terminal ID builders as the success
        /// path, with a Response built by CreateFailureResponse.
        /// </summary>
        private PaymentResponse CreatePaymentFailureResponse(TransactionFailureResult transactionFailureResult)
        {
            return new PaymentResponse
            {
                Response = CreateFailureResponse(transactionFailureResult),
                SaleData = CreateSaleData(transactionFailureResult.EcrTransactionId),
                POIData = CreatePOIData(transactionFailureResult.TerminalTransactionId),
                PaymentResult = CreatePaymentFailureResult(transactionFailureResult)
            };
        }

        /// <summary>
        /// Only the payment type and instrument data are filled for a failure; AmountsResp is not
        /// set, so no authorized, cashback or tip amounts are sent.
        /// </summary>
        private PaymentResult CreatePaymentFailureResult(TransactionFailureResult transactionFailureResult)
        {
            return new PaymentResult
            {
                PaymentType = ToPaymentType(transactionFailureResult.TransactionType),
                PaymentInstrumentData = CreatePaymentInstrumentData(transactionFailureResult.PaymentInstrumentData)
            };
        }

        /// <summary>
        /// Purchase maps to Normal and Refund to Refund. Any other transaction type is logged and
        /// gives null, leaving PaymentType unset without aborting the request.
        /// </summary>
        private PaymentType? ToPaymentType(TransactionType transactionType)
        {
            switch (transactionType)
            {
                case TransactionType.Purchase:
                    return PaymentType.Normal;
                case TransactionType.Refund:
                    return PaymentType.Refund;
                default:
                    logger.Error("Unhandled transaction type: {0}", transactionType);
                    return null;
            }
        }

        /// <summary>
        /// A missing terminal transaction ID is logged and leaves POIData null. Otherwise the ID
        /// and its timestamp are wrapped as POITransactionID.
        /// </summary>
        private POIData CreatePOIData(Api.Common.TransactionId transactionId)
        {
            if (transactionId == null)
            {
                logger.Error("Cannot create mandatory field POIData. TransactionId missing!");
                return null;
            }
            return new POIData
            {
                POITransactionID = ToTransactionIdentificationType(transactionId)
            };
        }

        /// <summary>
        /// Mirrors CreatePOIData for the sale side: the ECR transaction ID becomes
        /// SaleTransactionID, and a null ID is logged and yields a null SaleData.
        /// </summary>
        private SaleData CreateSaleData(Api.Common.TransactionId transactionId)
        {
            if (transactionId == null)
            {
                logger.Error("Cannot create mandatory field SaleData. TransactionId missing!");
                return null;
            }
            return new SaleData
            {
                SaleTransactionID = ToTransactionIdentificationType(transactionId)
            };
        }

        /// <summary>
        /// A success response sets only Result; no error condition or additional text is attached.
        /// </summary>
        private Json.TransportObjects.Response.Response CreateSuccessResponse()
        {
            return new Json.TransportObjects.Response.Response
            {
                Result = Result.Success
            };
        }

        /// <summary>
        /// The failure reason text goes into AdditionalResponse unchanged, and the error type is
        /// mapped to an ErrorCondition, which throws for unhandled values.
        /// </summary>
        private Json.TransportObjects.Response.Response CreateFailureResponse(TransactionFailureResult failureResult)
        {
            return new Json.TransportObjects.Response.Response
            {
                Result = Result.Failure,
                AdditionalResponse = failureResult.AdditionalReason,
                ErrorCondition = ToErrorCondition(failureResult.Error)
            };
        }

        /// <summary>
        /// Most values map to the condition of the same name, except TemporaryUnavailable, which
        /// maps to DeviceOut. Any value not listed is logged and rejected with
        /// ArgumentOutOfRangeException.
        /// </summary>
        private ErrorCondition ToErrorCondition(FailureErrorType error)
        {
            switch (error)
            {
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
                    string format = string.Format("Unhandled error :{0}", error);
                    logger.Error(format);
                    throw new ArgumentOutOfRangeException(format);
            }
        }

        /// <summary>
        /// A null current result yields null. Otherwise its operation is mapped and its terminal
        /// transaction ID becomes POITransactionID.
        /// </summary>
        private CurrentAccountOperationResult ToCurrentAccountOperationResult(Api.Common.Account.CurrentAccountOperationResult paramCurrentAccountOperationResult)
        {
            if (paramCurrentAccountOperationResult == null)
            {
                return null;
            }
            return new CurrentAccountOperationResult
            {
                AccountOperation = ToAccountOperation(paramCurrentAccountOperationResult.AccountOperation),
                POITransactionID = ToTransactionIdentificationType(paramCurrentAccountOperationResult.TerminalTransactionId)
            };
        }

        /// <summary>
        /// Shared by the sale, terminal, provider and current-operation IDs. It copies the ID and
        /// timestamp and expects a non-null argument; CreatePOIData and CreateSaleData check for
        /// null before calling it.
        /// </summary>
        private Json.TransportObjects.Common.TransactionIdentificationType ToTransactionIdentificationType(Api.Common.TransactionId transactionID)
        {
            return new Json.TransportObjects.Common.TransactionIdentificationType
            {
                TransactionID = transactionID.Id,
                TimeStamp = transactionID.Timestamp
            };
        }

        /// <summary>
        /// Maps CompletePayment, PartialPayment, PrintAccount and PrintReceipt by name. Any other
        /// AccountOperationType is logged and rejected with ArgumentOutOfRangeException, which
        /// aborts building the request.
        /// </summary>
        private Json.TransportObjects.Common.Account.AccountOperation ToAccountOperation(AccountOperationType accountOperationType)
        {
            switch (accountOperationType)
            {
                case AccountOperationType.CompletePayment:
                    return Json.TransportObjects.Common.Account.AccountOperation.CompletePayment;
                case AccountOperationType.PartialPayment:
                    return Json.TransportObjects.Common.Account.AccountOperation.PartialPayment;
                case AccountOperationType.PrintAccount:
                    return Json.TransportObjects.Common.Account.AccountOperation.PrintAccount;
                case AccountOperationType.PrintReceipt:
                    return Json.TransportObjects.Common.Account.AccountOperation.PrintReceipt;
                default:
                    string format = string.Format("Discarding unknown AccountOperationType: {0}", accountOperationType);
                    logger.Error(format);
                    throw new ArgumentOutOfRangeException(format);
            }
        }
    
        /// <summary>
        /// A new service ID is requested from IdGenerator on every call. The header names the
        /// terminal by serial number and the ECR by EcrId, under the AccountOperationSelection
        /// category.
        /// </summary>
        private MessageHeader CreateMessageHeader(AccountOperationSelectionParameters accountOperationSelectionParameters)
        {
            string id = IdGenerator.NextId (IdType.Service);
            return MessageHeaderCreator.CreateServiceRequest (terminalInformation.SerialNumber, accountOperationSelectionParameters.EcrId, id,
                    MessageCategory.AccountOperationSelection);
        }
        /// <summary>
        /// Static, so the static converters ToEntryMode and ToPaymentInstrumentType can log as
        /// well; it is named after the full type name.
        /// </summary>
        private static readonly Logger logger = LogManager.GetLogger (typeof(AccountOperationSelectionRequestCreator).ToString ());
    }
}
