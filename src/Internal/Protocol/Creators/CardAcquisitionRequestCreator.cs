/*
 * Builds card-acquisition requests in the Epas, Nexo and Gpa envelopes from CardInfoParameters.
 * Every envelope gets a service-request header with a service id and the card-acquisition
 * category. The body has two parts: sale data identifying the ECR transaction and its token
 * requests, and transaction data carrying loyalty handling and the initial amount. Sale data is
 * optional and depends on the ECR transaction id being present, while the transaction part is
 * always created. Loyalty-handling values with no mapping are logged through the class's NLog
 * logger and left out rather than rejected.
 */
using NLog;

using Ixdara.Vim.Api.Common;
using Ixdara.Vim.Api.Common.Loyalty;
using Ixdara.Vim.Api.Parameters;
using Ixdara.Vim.Internal.Id;
using Ixdara.Vim.Api.TerminalInformation;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects;
using Ixdara.Vim.Internal.Protocol.Gpa.Json.TransportObjects;
using Ixdara.Vim.Internal.Protocol.Nexo.Json.TransportObjects;
using Ixdara.Vim.Internal.Util;

namespace Ixdara.Vim.Internal.Protocol.Creators
{
    internal static class CardAcquisitionRequestCreator
    {
        /// <summary>
        /// Used only to report loyalty-handling values that have no mapping.
        /// </summary>
        private static readonly Logger logger = LogManager.GetLogger(typeof(CardAcquisitionRequestCreator).ToString());

        public static EpasSaleToPOIRequest CreateEpas(TerminalInformation terminalInformation, CardInfoParameters cardInfoParameters)
        {
            EpasSaleToPOIRequest request = new EpasSaleToPOIRequest
            {
                MessageHeader = CreateMessageHeader(terminalInformation, cardInfoParameters),
                CardAcquisitionRequest = CreateCardAcquisitionRequest(cardInfoParameters)
            };
            return request;
        }

        public static NexoSaleToPOIRequest CreateNexo(TerminalInformation terminalInformation, CardInfoParameters cardInfoParameters)
        {
            var request = new NexoSaleToPOIRequest
            {
                MessageHeader = CreateMessageHeader(terminalInformation, cardInfoParameters),
                CardAcquisitionRequest = CreateCardAcquisitionRequest(cardInfoParameters)
            };
            return request;
        }

        public static GpaSaleToPOIRequest CreateGpa(TerminalInformation terminalInformation, CardInfoParameters cardInfoParameters)
        {
            var request = new GpaSaleToPOIRequest
            {
                MessageHeader = CreateMessageHeader(terminalInformation, cardInfoParameters),
                CardAcquisitionRequest = CreateCardAcquisitionRequest(cardInfoParameters)
            };
            return request;
        }

        private static MessageHeader CreateMessageHeader(TerminalInformation terminalInformation, CardInfoParameters cardInfoParameters)
        {
            string serviceId = IdGenerator.NextId(IdType.Service);
            return MessageHeaderCreator.CreateServiceRequest(terminalInformation.TerminalId, cardInfoParameters.EcrId, serviceId, MessageCategory.CardAcquisition);
        }

        private static CardAcquisitionRequest CreateCardAcquisitionRequest(CardInfoParameters cardInfoParameters)
        {
            CardAcquisitionRequest cardAcquisitionRequest = new CardAcquisitionRequest();
            cardAcquisitionRequest.SaleData = CreateSaleData(cardInfoParameters);
            cardAcquisitionRequest.CardAcquisitionTransaction = CreateCardAcquisitionTransaction(cardInfoParameters);
            return cardAcquisitionRequest;
        }

        /// <summary>
        /// A missing ECR transaction id drops the whole SaleData, token requests included. Token
        /// requests therefore only reach the terminal when an ECR transaction id is supplied.
        /// </summary>
        private static SaleData CreateSaleData(CardInfoParameters cardInfoParameters)
        {
            TransactionId ecrTransactionId = cardInfoParameters.EcrTransactionId;
            if (ecrTransactionId == null)
            {
                return null;
            }
            
            // Id and Timestamp are copied as they are. The token requests are converted through
            // TypeConversionUtil, which receives the list without a null check here.
            SaleData saleData = new SaleData
            {
                SaleTransactionID = new TransactionIdentificationType
                {
                    TransactionID = ecrTransactionId.Id,
                    TimeStamp = ecrTransactionId.Timestamp
                },
                _vf_TokenRequest = TypeConversionUtil.ToTokenRequests(cardInfoParameters.TokenRequests)
            };

            return saleData;
        }

        /// <summary>
        /// TotalAmount takes InitialAmount unchanged. LoyaltyHandling can end up null when the
        /// input value has no mapping.
        /// </summary>
        private static CardAcquisitionTransaction CreateCardAcquisitionTransaction(CardInfoParameters cardInfoParameters)
        {
            CardAcquisitionTransaction cardAcquisitionTransaction = new CardAcquisitionTransaction();
            cardAcquisitionTransaction.LoyaltyHandling = ToLoyaltyHandling(cardInfoParameters.LoyaltyHandlingType);
            cardAcquisitionTransaction.TotalAmount = cardInfoParameters.InitialAmount;
            return cardAcquisitionTransaction;
        }
        
        /// <summary>
        /// Maps the API enum onto the transport enum case by case. Only Forbidden and Allowed are
        /// mapped, so any other value, such as a cast integer outside those two, falls through. It
        /// is then logged as an error and becomes null, which leaves the field unset instead of
        /// throwing.
        /// </summary>
        private static LoyaltyHandling? ToLoyaltyHandling(LoyaltyHandlingType loyaltyHandling)
        {
            switch (loyaltyHandling)
            {
                case LoyaltyHandlingType.Forbidden:
                    return LoyaltyHandling.Forbidden;
                case LoyaltyHandlingType.Allowed:
                    return LoyaltyHandling.Allowed;
            }
    
            logger.Error("Unknown LoyaltyHandling type: {0}", loyaltyHandling);
            return null;
        }
    }
}
