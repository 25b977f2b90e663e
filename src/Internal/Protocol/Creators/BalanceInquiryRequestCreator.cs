/*
 * Produces balance-inquiry requests in the Epas, Nexo and Gpa envelopes. From
 * BalanceInquiryParameters only the EcrId is read, for the header. The body has the same fixed
 * shape on every call: a BalanceInquiryRequest whose payment-account request asks for the default
 * account type. Header creation takes a service id from IdGenerator and tags the message with the
 * balance-inquiry category.
 */
using Ixdara.Vim.Api.Parameters;
using Ixdara.Vim.Internal.Id;
using Ixdara.Vim.Api.TerminalInformation;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects;

using Ixdara.Vim.Internal.Protocol.Nexo.Json.TransportObjects;
using Ixdara.Vim.Internal.Protocol.Gpa.Json.TransportObjects;

namespace Ixdara.Vim.Internal.Protocol.Creators
{
    internal static class BalanceInquiryRequestCreator
    {
        public static EpasSaleToPOIRequest CreateEpas(TerminalInformation terminalInformation, BalanceInquiryParameters balanceInquiryParameters)
        {
            EpasSaleToPOIRequest request = new EpasSaleToPOIRequest
            {
                MessageHeader = CreateMessageHeader(terminalInformation, balanceInquiryParameters),
                BalanceInquiryRequest = CreateBalanceInquiryRequest()
            };
            return request;
        }

        public static NexoSaleToPOIRequest CreateNexo(TerminalInformation terminalInformation, BalanceInquiryParameters balanceInquiryParameters)
        {
            NexoSaleToPOIRequest request = new NexoSaleToPOIRequest
            {
                MessageHeader = CreateMessageHeader(terminalInformation, balanceInquiryParameters),
                BalanceInquiryRequest = CreateBalanceInquiryRequest()
            };
            return request;
        }

        public static GpaSaleToPOIRequest CreateGpa(TerminalInformation terminalInformation, BalanceInquiryParameters balanceInquiryParameters)
        {
            var request = new GpaSaleToPOIRequest
            {
                MessageHeader = CreateMessageHeader(terminalInformation, balanceInquiryParameters),
                BalanceInquiryRequest = CreateBalanceInquiryRequest()
            };
            return request;
        }

        /// <summary>
        /// Invoked once per envelope built, so each request receives its own service id. The
        /// terminal id comes from TerminalInformation and the ECR id from the parameters.
        /// </summary>
        private static MessageHeader CreateMessageHeader(TerminalInformation terminalInformation, BalanceInquiryParameters balanceInquiryParameters)
        {
            string serviceId = IdGenerator.NextId(IdType.Service);
            return MessageHeaderCreator.CreateServiceRequest(terminalInformation.TerminalId, balanceInquiryParameters.EcrId, serviceId, MessageCategory.BalanceInquiry);
        }

        /// <summary>
        /// Takes no parameters, so nothing the caller supplies reaches this body or its
        /// payment-account request.
        /// </summary>
        private static BalanceInquiryRequest CreateBalanceInquiryRequest()
        {
            BalanceInquiryRequest balanceInquiryRequest = new BalanceInquiryRequest();
            balanceInquiryRequest.PaymentAccountReq = CreatePaymentAccountRequest();
            return balanceInquiryRequest;
        }

        /// <summary>
        /// AccountType is fixed to Default, and no other field of the payment-account request is
        /// set.
        /// </summary>
        private static PaymentAccountReq CreatePaymentAccountRequest()
        {
            PaymentAccountReq paymentAccountReq = new PaymentAccountReq();
            paymentAccountReq.AccountType = AccountType.Default;
            return paymentAccountReq;
        }     
    }
}
