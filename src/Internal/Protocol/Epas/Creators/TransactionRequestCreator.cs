/*
 * Turns TransactionParameters into an outgoing SaleToPOIRequest for purchases, refunds, one-time
 * reservations, reservation completions and reversals. Create first fills the message header,
 * whose category follows the transaction type. It then fills the body: a PaymentRequest for the
 * four payment types, or a ReversalRequest for reversals. Shared helpers build the sale data,
 * amounts, original-transaction reference and token requests from the same parameters, mapping API
 * enums onto transport enums. An unmapped token type, retrieval type or payment type is logged and
 * raises an exception, while an unmapped enrolment is logged and dropped.
 */
using System;
using System.Collections.Generic;
using NLog;
using Ixdara.Vim.Api.Common;
using Ixdara.Vim.Api.Parameters;
using Ixdara.Vim.Api.TerminalInformation;
using Ixdara.Vim.Internal.Id;
using Ixdara.Vim.Internal.Protocol.Epas.Json;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Common;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Common.Token;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Request;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Request.Payment;

namespace Ixdara.Vim.Internal.Protocol.Epas.Creators
{
    internal class TransactionRequestCreator
    {
        /// <summary>
        /// Shared NLog logger named after the class; it records each unmapped enum value before the
        /// mapper throws or drops it.
        /// </summary>
        private static readonly NLog.Logger logger = LogManager.GetLogger(typeof(TransactionRequestCreator).ToString());

        /// <summary>
        /// Only its serial number is read, and only for the message header.
        /// </summary>
        private readonly TerminalInformation terminalInformation;

        public TransactionRequestCreator(TerminalInformation terminalInformation)
        {
            this.terminalInformation = terminalInformation;
        }

        /// <summary>
        /// Builds a new request on each call. Header and body are both driven by the same
        /// TransactionType, so the header's category and the body that gets filled always agree.
        /// </summary>
        public SaleToPOIRequest Create(TransactionParameters transactionParameters)
        {
            var saleToPOIRequest = new SaleToPOIRequest();

            CreateMessageHeader(saleToPOIRequest, transactionParameters);

            CreatePaymentOrReversalRequest(saleToPOIRequest, transactionParameters);

            return saleToPOIRequest;
        }

        /// <summary>
        /// Purchase, Refund, OneTimeReservation and ReservationCompletion all share the Payment
        /// category. Any other type gets MessageCategory.UnKnown rather than an error. The
        /// ServiceId is taken from the parameters as given and is not generated here.
        /// </summary>
        private void CreateMessageHeader(SaleToPOIRequest request, TransactionParameters transactionParameters)
        {
            MessageCategory messageCategory;
            switch (transactionParameters.TransactionType)
            {
                case TransactionType.Purchase:
                case TransactionType.Refund:
                case TransactionType.OneTimeReservation:
                case TransactionType.ReservationCompletion:
                    messageCategory = MessageCategory.Payment;
                    break;
                case TransactionType.Reversal:
                    messageCategory = MessageCategory.Reversal;
                    break;
                default:
                    messageCategory = MessageCategory.UnKnown;
                    break;
            }

            request.MessageHeader =
                MessageHeaderCreator.CreateServiceRequest(terminalInformation.SerialNumber, transactionParameters.EcrId, transactionParameters.ServiceId, messageCategory);
        }

        /// <summary>
        /// A transaction type outside the five handled cases sets neither body, so the request
        /// carries only its header, with category UnKnown.
        /// </summary>
        private void CreatePaymentOrReversalRequest(SaleToPOIRequest request, TransactionParameters transactionParameters)
        {
            switch (transactionParameters.TransactionType)
            { 
                case TransactionType.Purchase:
                case TransactionType.Refund:
                case TransactionType.OneTimeReservation:
                case TransactionType.ReservationCompletion:
                    request.PaymentRequest = CreatePaymentRequest(transactionParameters);
                    break;

                case TransactionType.Reversal:
                  
                    request.ReversalRequest = CreateReversalRequest(transactionParameters);
                    break;
            }
        }

        /// <summary>
        /// SaleData is null when the parameters carry no EcrTransactionId. SetPaymentType, reached
        /// through CreatePaymentData, throws for other types, but it is only called from the four
        /// payment cases.
        /// </summary>
        private PaymentRequest CreatePaymentRequest(TransactionParameters transactionParameters)
        {
            return new PaymentRequest()
            {
                SaleData = CreateSaleData(transactionParameters),
                PaymentTransaction = CreatePaymentTransaction(transactionParameters),
                PaymentData = CreatePaymentData(transactionParameters),
            };
        }

        /// <summary>
        /// Always gives MerchantCancel as the reason and reverses the full Amount from the
        /// parameters. Its sale data leaves out token requests and EcrToGatewayData, because
        /// CreateSaleData checks for Reversal.
        /// </summary>
        private ReversalRequest CreateReversalRequest(TransactionParameters transactionParameters)
        {
            return new ReversalRequest()
            {
                SaleData = CreateSaleData(transactionParameters),
                OriginalPOITransaction = CreateOriginalPOITransaction(transactionParameters),
                ReversedAmount = transactionParameters.Amount,
                ReversalReason = ReversalReason.MerchantCancel
            };
        }

        private PaymentTransaction CreatePaymentTransaction(TransactionParameters transactionParameters)
        {
            var request = new PaymentTransaction()
            {
                AmountsReq = CreateAmountsReq(transactionParameters),
                TransactionConditions = CreateTransactionConditions(transactionParameters)
            };

            // A refund references the original transaction only when a terminal transaction ID is
            // given, so an unlinked refund sends no reference. A completion always sends one; with
            // no terminal transaction ID, that reference has POITransactionID null and only POIID
            // filled.
            if ((transactionParameters.TransactionType == TransactionType.Refund &&
                 transactionParameters.TerminalTransactionId != null) || 
                transactionParameters.TransactionType == TransactionType.ReservationCompletion)
            {
                request.OriginalPOITransaction = CreateOriginalPOITransaction(transactionParameters);
            }

            return request;
        }

        private AmountsReq CreateAmountsReq(TransactionParameters transactionParameters)
        {
            // Currency is sent as the string form of the Currency value.
            return new AmountsReq()
            {
                Currency = transactionParameters.Currency.ToString(),
                RequestedAmount = transactionParameters.Amount,
                CashBackAmount = ToCashbackAmount(transactionParameters.CashbackAmount)
            };
        }

        /// <summary>
        /// Only a positive cashback is sent. For example, 5.00 stays 5.00, while null, 0 and -1 all
        /// become null, so no cashback is requested.
        /// </summary>
        private decimal? ToCashbackAmount(decimal? paramAmount)
        {
            if (paramAmount.HasValue && paramAmount.Value > 0)
                return paramAmount;

            return null;
        }

        private TransactionConditions CreateTransactionConditions(TransactionParameters transactionParameters)
        {
            // Stays null unless ForceOffline is set, so an ordinary transaction sends no
            // transaction conditions.
            TransactionConditions transactionConditions = null;

            if (transactionParameters.ForceOffline)
            {
                transactionConditions = new TransactionConditions()
                {
                    _vf_ForceOfflineFlag = true
                };
            }

            return transactionConditions;
        }

        /// <summary>
        /// The type name is fully qualified to pick the OriginalPOITransaction from the
        /// Request.Payment namespace. Refunds, completions and reversals all use this method, with
        /// POIID taken from TerminalId.
        /// </summary>
        private Json.TransportObjects.Request.Payment.OriginalPOITransaction CreateOriginalPOITransaction(TransactionParameters transactionParameters)
        {
            var request = new Json.TransportObjects.Request.Payment.OriginalPOITransaction()
            {
                POITransactionID = CreatePOITransactionID(transactionParameters),
                POIID = transactionParameters.TerminalId
            };

            // Only refunds state that card data must not be reused; completions and reversals
            // leave the flag unset.
            if (transactionParameters.TransactionType == TransactionType.Refund)
            {
                request.ReuseCardDataFlag = false;
            }

            return request;
        }

        /// <summary>
        /// Returns null when there is no TerminalTransactionId; otherwise its Id and Timestamp are
        /// copied as they stand.
        /// </summary>
        private TransactionIdentificationType CreatePOITransactionID(TransactionParameters transactionParameters)
        {
            if (transactionParameters.TerminalTransactionId == null)
                return null;

            return new TransactionIdentificationType()
            {
                TransactionID = transactionParameters.TerminalTransactionId.Id,
                TimeStamp = transactionParameters.TerminalTransactionId.Timestamp
            };
        }

        private SaleData CreateSaleData(TransactionParameters transactionParameters)
        {
            var transactionId = transactionParameters.EcrTransactionId;

            // Without an EcrTransactionId no SaleData is sent at all, which also drops any token
            // requests and EcrToGatewayData.
            if (transactionId == null)
                return null;

            SaleData saleData = new SaleData()
                {
                    SaleTransactionID = new TransactionIdentificationType()
                    {
                        TransactionID = transactionId.Id,
                        TimeStamp = transactionId.Timestamp
                    }
                };

            // Reversals carry only the sale transaction ID; token requests and sale-to-POI data
            // travel only with payment requests.
            if (transactionParameters.TransactionType != TransactionType.Reversal)
            {
                saleData._vf_TokenRequest = CreateTokenRequests(transactionParameters.TokenRequests);
                saleData.SaleToPOIData = transactionParameters.EcrToGatewayData;
            }

            return saleData;
        }

        /// <summary>
        /// Expects a non-null list, and an empty list yields null so no token request is sent. Two
        /// requests give an array of two in list order, each mapped by ToTokenRequest, which throws
        /// on an unmapped token or retrieval type.
        /// </summary>
        private _vf_TokenRequest[] CreateTokenRequests(List<Api.Common.Token.TokenRequest> paramTokenRequests)
        {
            if (paramTokenRequests.Count == 0)
                return null;

            _vf_TokenRequest[] tokenRequestsCreated = new _vf_TokenRequest[paramTokenRequests.Count];

            int i = 0;
            foreach (var paramTokenRequest in paramTokenRequests)
            {
                tokenRequestsCreated[i++] = ToTokenRequest(paramTokenRequest);
            }

            return tokenRequestsCreated;
        }

        /// <summary>
        /// Type is required and must map. RetrievalType and EnrolmentType are optional and pass
        /// null through, and SchemeId is copied unchanged.
        /// </summary>
        private _vf_TokenRequest ToTokenRequest(Api.Common.Token.TokenRequest paramTokenRequest)
        {
            return new _vf_TokenRequest()
            { 
                TokenRequestedType = ToTokenRequestedType(paramTokenRequest.Type),
                TokenRetrievalType = ToTokenRetrievalType(paramTokenRequest.RetrievalType),
                TokenSchemeID = paramTokenRequest.SchemeId,
                TokenBrandPriority = ToTokenBrandPriority(paramTokenRequest.TokenBrandPriority),
                Enrolment = ToEnrolment(paramTokenRequest.EnrolmentType),
            };
        }

        /// <summary>
        /// Any TokenType other than Transaction or Customer is logged and rejected with
        /// ArgumentException, which ends creation of the whole request.
        /// </summary>
        private TokenRequestedType ToTokenRequestedType(Api.Common.Token.TokenType tokenType)
        {
            switch (tokenType)
            {
                case Api.Common.Token.TokenType.Transaction:
                    return TokenRequestedType.Transaction;
                case Api.Common.Token.TokenType.Customer:
                    return TokenRequestedType.Customer;
                default:
                    string errorMessage = "Unhandled TokenType: " + tokenType;
                    logger.Error(errorMessage);
                    throw new ArgumentException(errorMessage);
            }
        }

        /// <summary>
        /// Null means no retrieval type is sent. A value outside the two known members is logged
        /// and raises ArgumentException.
        /// </summary>
        private TokenRetrievalType? ToTokenRetrievalType(Api.Common.Token.TokenRetrievalType? tokenRetrievalType)
        {
            if (!tokenRetrievalType.HasValue)
                return null;

            switch (tokenRetrievalType)
            {
                case Api.Common.Token.TokenRetrievalType.CreateIfNotExisting:
                    return TokenRetrievalType.CreateIfNotExisting;
                case Api.Common.Token.TokenRetrievalType.RetrieveOnly:
                    return TokenRetrievalType.RetrieveOnly;
                default:
                    string errorMessage = "Unhandled TokenRetrievalType: " + tokenRetrievalType;
                    logger.Error(errorMessage);
                    throw new ArgumentException(errorMessage);
            }
        }

        /// <summary>
        /// Expects a non-null list. An empty list gives null; otherwise the result is an array in
        /// the same priority order.
        /// </summary>
        private String[] ToTokenBrandPriority(List<string> tokenBrandPriority)
        {
            if (tokenBrandPriority.Count == 0)
                return null;
            return tokenBrandPriority.ToArray();
        }
        
        /// <summary>
        /// Unlike the other token mappers, this one never throws: null stays null, and an unknown
        /// value is logged and sent as no enrolment.
        /// </summary>
        private Enrolment? ToEnrolment(Api.Common.Token.EnrolmentType? enrolment)
        {
            if (!enrolment.HasValue)
                return null;

            switch (enrolment)
            {
                case Api.Common.Token.EnrolmentType.Allowed:
                    return Enrolment.Allowed;
                case Api.Common.Token.EnrolmentType.Forbidden:
                    return Enrolment.Forbidden;
            }
            logger.Error("Unhandled Enrolment: {0}", enrolment);
            return null;
        }

        private PaymentData CreatePaymentData(TransactionParameters transactionParameters)
        {
            var paymentData = new PaymentData()
            {
                PaymentType = SetPaymentType(transactionParameters)
            };
            return paymentData;
        }

        /// <summary>
        /// Purchase maps to Normal, Refund to Refund, OneTimeReservation to OneTimeReservation, and
        /// ReservationCompletion to Completion. A Reversal or any other type reaching here is
        /// logged and throws ArgumentOutOfRangeException.
        /// </summary>
        private PaymentType? SetPaymentType(TransactionParameters transactionParameters)
        { 
            switch (transactionParameters.TransactionType)
            {
                case TransactionType.Purchase:
                    return PaymentType.Normal;
                case TransactionType.Refund:
                    return PaymentType.Refund;
                case TransactionType.OneTimeReservation:
                    return PaymentType.OneTimeReservation;
                case TransactionType.ReservationCompletion:
                    return PaymentType.Completion;
                default:
                    string errorMessage = string.Format("Unhandled transaction type:{0}", transactionParameters.TransactionType);
                    logger.Error(errorMessage);
                    throw new ArgumentOutOfRangeException(errorMessage);
            }
        }
    }
}
