/*
 * Builds a SaleToPOIRequest holding a BalanceInquiryRequest. Only the ECR id from the parameters
 * is used, and it goes into a header with a fresh service id and the BalanceInquiry category. The
 * body is fixed: one payment account request with the default account type.
 */
using NLog;
using Ixdara.Vim.Api.Parameters;
using Ixdara.Vim.Api.TerminalInformation;
using Ixdara.Vim.Internal.Id;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Common;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Request;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Request.BalanceInquiry;

namespace Ixdara.Vim.Internal.Protocol.Epas.Creators {
    internal class BalanceInquiryRequestCreator {
        private static readonly Logger logger = LogManager.GetLogger(typeof (BalanceInquiryRequestCreator).ToString());
        private readonly TerminalInformation terminalInformation;

        public BalanceInquiryRequestCreator(TerminalInformation terminalInformation) {
            this.terminalInformation = terminalInformation;
        }

        public SaleToPOIRequest Create(BalanceInquiryParameters balanceInquiryParameters) {
            var request = new SaleToPOIRequest
            {
                MessageHeader = CreateMessageHeader(balanceInquiryParameters),
                BalanceInquiryRequest = CreateBalanceInquiryRequest()
            };
            return request;
        }

        /// <summary>
        /// The body takes no input, so every balance inquiry asks for the same account type
        /// regardless of the parameters.
        /// </summary>
        private BalanceInquiryRequest CreateBalanceInquiryRequest() {
            var balanceInquiryRequest = new BalanceInquiryRequest {
                PaymentAccountReq = CreatePaymentAccountRequest()
            };

            return balanceInquiryRequest;
        }

        private PaymentAccountReq CreatePaymentAccountRequest()
        {
            var paymentAccountRequest = new PaymentAccountReq
            {
                AccountType = AccountType.Default
            };

            return paymentAccountRequest;
        }

        /// <summary>
        /// The service id is drawn on each call, before the body is built, so each Create call gets
        /// its own header.
        /// </summary>
        private MessageHeader CreateMessageHeader(BalanceInquiryParameters balanceInquiryParameters)
        {
            var serviceId = IdGenerator.NextId(IdType.Service);
            return MessageHeaderCreator.CreateServiceRequest(terminalInformation.SerialNumber, balanceInquiryParameters.EcrId, serviceId, MessageCategory.BalanceInquiry);
        }
    }
}
