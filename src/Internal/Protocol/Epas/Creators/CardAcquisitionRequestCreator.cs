/*
 * Builds a SaleToPOIRequest holding a CardAcquisitionRequest from CardInfoParameters. Create makes
 * a header with a fresh service id and the CardAcquisition category, then a body of two parts.
 * Sale data carries the ECR transaction id and any token requests. The acquisition transaction
 * carries the loyalty handling. The mapping helpers differ in strictness on unknown enum values.
 * Unknown token types and retrieval types throw, while unknown enrolment and loyalty values are
 * logged and turned into null.
 */
using NLog;
using System;
using System.Collections.Generic;
using Ixdara.Vim.Api.Common;
using Ixdara.Vim.Api.Common.Loyalty;
using Ixdara.Vim.Api.Common.Token;
using Ixdara.Vim.Api.Parameters;
using Ixdara.Vim.Api.TerminalInformation;
using Ixdara.Vim.Internal.Id;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Common;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Common.Token;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Request;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Request.CardAcquisition;
using TokenRetrievalType = Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Common.Token.TokenRetrievalType;

namespace Ixdara.Vim.Internal.Protocol.Epas.Creators {
    internal class CardAcquisitionRequestCreator {
        private static readonly Logger logger = LogManager.GetLogger(typeof (CardAcquisitionRequestCreator).ToString());
        private readonly TerminalInformation terminalInformation;

        public CardAcquisitionRequestCreator(TerminalInformation terminalInformation) {
            this.terminalInformation = terminalInformation;
        }

        /// <summary>
        /// The header is built first, so a service id is used up even if a token mapping below
        /// throws.
        /// </summary>
        public SaleToPOIRequest Create(CardInfoParameters cardInfoParameters) {
            var request = new SaleToPOIRequest {
                MessageHeader = CreateMessageHeader(cardInfoParameters),
                CardAcquisitionRequest = CreateCardAcquisitionRequest(cardInfoParameters)
            };
            return request;
        }

        private CardAcquisitionRequest CreateCardAcquisitionRequest(CardInfoParameters cardInfoParameters)
        {
            var cardAcquisitionRequest = new CardAcquisitionRequest {
                SaleData = CreateSaleData(cardInfoParameters),
                CardAcquisitionTransaction = CreateCardAcquisitionTransaction(cardInfoParameters)
            };
            return cardAcquisitionRequest;
        }

        /// <summary>
        /// Without an ECR transaction id there is no SaleData at all. In that case the token
        /// requests are dropped too, since they only travel inside SaleData.
        /// </summary>
        private SaleData CreateSaleData(CardInfoParameters cardInfoParameters) {
            var transactionId = cardInfoParameters.EcrTransactionId;
            if (transactionId == null) {
                return null;
            }

            SaleData saleData = new SaleData();
            saleData.SaleTransactionID = new TransactionIdentificationType();
            saleData.SaleTransactionID.TransactionID = transactionId.Id;
            saleData.SaleTransactionID.TimeStamp = transactionId.Timestamp;
            saleData._vf_TokenRequest = CreateTokenRequests(cardInfoParameters.TokenRequests);
            return saleData;
        }

        /// <summary>
        /// The list must not be null and an empty list gives null. Otherwise the array is sized to
        /// the count and filled in order, so three requests land at indices 0, 1 and 2.
        /// </summary>
        private _vf_TokenRequest[] CreateTokenRequests(List<TokenRequest> paramTokenRequests) {
            if (paramTokenRequests.Count == 0) {
                return null;
            }
            
            _vf_TokenRequest[] tokenRequest = new _vf_TokenRequest[paramTokenRequests.Count];
            int i = 0;
            foreach (var item in paramTokenRequests) {
                tokenRequest[i++] = ToTokenRequest(item);
            }
            return tokenRequest;
        }

        /// <summary>
        /// The scheme id is copied as is. The brand priority list, like the token list, must not be
        /// null because its Count is read.
        /// </summary>
        private _vf_TokenRequest ToTokenRequest(TokenRequest paramTokenRequest) {
            return new _vf_TokenRequest {
                TokenRequestedType = ToTokenRequestedType(paramTokenRequest.Type),
                TokenRetrievalType = ToTokenRetrievalType(paramTokenRequest.RetrievalType),
                TokenSchemeID = paramTokenRequest.SchemeId,
                TokenBrandPriority = ToTokenBrandPriority(paramTokenRequest.TokenBrandPriority),
                Enrolment = ToEnrolment(paramTokenRequest.EnrolmentType)
            };
        }

        /// <summary>
        /// Only Transaction and Customer are accepted. Anything else is logged and stops the
        /// request with ArgumentException.
        /// </summary>
        private TokenRequestedType ToTokenRequestedType(TokenType tokenType) {
            switch (tokenType) {
                case TokenType.Transaction:
                    return TokenRequestedType.Transaction;
                case TokenType.Customer:
                    return TokenRequestedType.Customer;
                default:
                    var errorMessage = "Unhandled TokenType: " + tokenType.ToString();
                    logger.Error(errorMessage);
                    throw new ArgumentException(errorMessage);
            }
        }

        /// <summary>
        /// An empty list becomes null. Otherwise the strings are copied to an array, keeping their
        /// priority order.
        /// </summary>
        private String[] ToTokenBrandPriority(List<String> tokenBrandPriority) {
            if (tokenBrandPriority.Count == 0) {
                return null;
            }
            return tokenBrandPriority.ToArray();
        }

        /// <summary>
        /// An absent retrieval type stays null. A present value outside the two known cases falls
        /// through the switch and throws ArgumentException.
        /// </summary>
        private TokenRetrievalType? ToTokenRetrievalType(Api.Common.Token.TokenRetrievalType? tokenRetrievalType) {
            if (!tokenRetrievalType.HasValue) {
                return null;
            }

            switch (tokenRetrievalType) {
                case Api.Common.Token.TokenRetrievalType.CreateIfNotExisting:
                    return TokenRetrievalType.CreateIfNotExisting;
                case Api.Common.Token.TokenRetrievalType.RetrieveOnly:
                    return TokenRetrievalType.RetrieveOnly;
            }

            var errorMessage = "Unhandled TokenRetrievalType: " + tokenRetrievalType;
            logger.Error(errorMessage);
            throw new ArgumentException(errorMessage);
        }

        /// <summary>
        /// Unlike the retrieval type, an unknown enrolment value is only logged and then treated
        /// the same as one that was not given.
        /// </summary>
        private Enrolment? ToEnrolment(EnrolmentType? enrolment) {
            if (!enrolment.HasValue) {
                return null;
            }

            switch (enrolment) {
                case EnrolmentType.Allowed:
                    return Enrolment.Allowed;
                case EnrolmentType.Forbidden:
                    return Enrolment.Forbidden;
            }
            logger.Error("Unhandled Enrolment: {0}", enrolment);
            return null;
        }

        /// <summary>
        /// This part is always created, even when SaleData is null, so loyalty handling is sent
        /// with every card acquisition request.
        /// </summary>
        private CardAcquisitionTransaction CreateCardAcquisitionTransaction(CardInfoParameters cardInfoParameters) {
            CardAcquisitionTransaction cardAcquisitionTransaction = new CardAcquisitionTransaction();
            cardAcquisitionTransaction.LoyaltyHandling = ToLoyaltyHandling(cardInfoParameters.LoyaltyHandlingType);
            return cardAcquisitionTransaction;
        }

        /// <summary>
        /// The input is not nullable, but the result is. An undefined value is logged and sent as
        /// null rather than failing the request.
        /// </summary>
        private LoyaltyHandling? ToLoyaltyHandling(LoyaltyHandlingType loyaltyHandling) {
            switch (loyaltyHandling) {
                case LoyaltyHandlingType.Forbidden:
                    return LoyaltyHandling.Forbidden;
                case LoyaltyHandlingType.Allowed:
                    return LoyaltyHandling.Allowed;
                default:
                    logger.Error("Unknown LoyaltyHandling type: {0}", loyaltyHandling);
                    return null;
            }
        }

        private MessageHeader CreateMessageHeader(CardInfoParameters cardInfoParameters) {
            var serviceId = IdGenerator.NextId(IdType.Service);
            return MessageHeaderCreator.CreateServiceRequest(terminalInformation.SerialNumber, cardInfoParameters.EcrId, serviceId, MessageCategory.CardAcquisition);
        }
    }
}
