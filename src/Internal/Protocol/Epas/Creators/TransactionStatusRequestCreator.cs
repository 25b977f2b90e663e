/*
 * Builds a transaction status request that asks the terminal about an earlier service. Each call
 * generates a fresh service ID for the request's own header. The MessageReference points back at
 * the earlier service through ReferenceServiceId and, when one is given, its message category.
 */
using Ixdara.Vim.Api.Parameters;
using Ixdara.Vim.Api.TerminalInformation;
using Ixdara.Vim.Internal.Id;
using Ixdara.Vim.Internal.Protocol.Epas.Json;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Common;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Request;

namespace Ixdara.Vim.Internal.Protocol.Epas.Creators
{
    internal class TransactionStatusRequestCreator
    {
        private readonly TerminalInformation terminalInformation;
        public TransactionStatusRequestCreator(TerminalInformation terminalInformation)
        {
            this.terminalInformation = terminalInformation;
        }

        public SaleToPOIRequest Create(TransactionStatusParameters transactionStatusParameters)
        {            
            return CreateSaleRequest(transactionStatusParameters);
        }

        private SaleToPOIRequest CreateSaleRequest(TransactionStatusParameters parameters)
        {
            // A new ID on every call keeps this status request distinct from the service it asks
            // about; ReferenceServiceId identifies the service being queried.
            var serviceId = IdGenerator.NextId(IdType.Service);

            var request = new SaleToPOIRequest()
            {
                MessageHeader = MessageHeaderCreator.CreateServiceRequest(terminalInformation.SerialNumber, parameters.EcrId, serviceId, MessageCategory.TransactionStatus),
                TransactionStatusRequest = CreateTransactionStatusRequest(parameters)
            };
            return request;
        }

        private TransactionStatusRequest CreateTransactionStatusRequest(TransactionStatusParameters parameters)
        {
            return new TransactionStatusRequest()
            {
                MessageReference = CreateMessageReference(parameters)
            };
        }

        private MessageReference CreateMessageReference(TransactionStatusParameters parameters)
        {
            return new MessageReference()
            {
              ServiceID = parameters.ReferenceServiceId,
              MessageCategory = ToMessageCategory(parameters.TransactionStatusType)
            };
        }

        /// <summary>
        /// Only Payment and Reversal map to a category. Null or any other status type yields null,
        /// so the reference then names only the service ID.
        /// </summary>
        private MessageCategory? ToMessageCategory(Api.Common.TransactionStatusType? statusType)
        {
            if (statusType != null)
            {
                switch (statusType.Value)
                {
                    case Api.Common.TransactionStatusType.Payment:
                        return MessageCategory.Payment;
                    case Api.Common.TransactionStatusType.Reversal:
                        return MessageCategory.Reversal;
                }
            }

            return null;
        }
    }
}
