/*
 * Builds enable-service requests in the Epas, Nexo and Gpa envelopes from ResetContextParameters.
 * The header carries a service id from IdGenerator, the terminal id, the EcrId and the
 * enable-service category. The body always asks the terminal to abort the current transaction.
 */
using Ixdara.Vim.Api.Common;
using Ixdara.Vim.Api.Parameters;
using Ixdara.Vim.Internal.Id;
using Ixdara.Vim.Api.TerminalInformation;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects;
using Ixdara.Vim.Internal.Protocol.Gpa.Json.TransportObjects;
using Ixdara.Vim.Internal.Protocol.Nexo.Json.TransportObjects;

namespace Ixdara.Vim.Internal.Protocol.Creators
{
    internal static class EnableServiceRequestCreator
    {
        /// <summary>
        /// Header and body come from the same helpers the Nexo and Gpa variants use, so only the
        /// envelope type differs.
        /// </summary>
        public static EpasSaleToPOIRequest CreateEpas(TerminalInformation terminalInformation, ResetContextParameters resetContextParameters)
        {
            EpasSaleToPOIRequest request = new EpasSaleToPOIRequest();
            request.MessageHeader = CreateMessageHeader(terminalInformation, resetContextParameters);
            request.EnableServiceRequest = CreateEnableServiceRequest(resetContextParameters);
            return request;
        }

        public static NexoSaleToPOIRequest CreateNexo(TerminalInformation terminalInformation, ResetContextParameters resetContextParameters)
        {
            NexoSaleToPOIRequest request = new NexoSaleToPOIRequest();
            request.MessageHeader = CreateMessageHeader(terminalInformation, resetContextParameters);
            request.EnableServiceRequest = CreateEnableServiceRequest(resetContextParameters);
            return request;
        }
        
        public static GpaSaleToPOIRequest CreateGpa(TerminalInformation terminalInformation, ResetContextParameters resetContextParameters)
        {
            var request = new GpaSaleToPOIRequest();
            request.MessageHeader = CreateMessageHeader(terminalInformation, resetContextParameters);
            request.EnableServiceRequest = CreateEnableServiceRequest(resetContextParameters);
            return request;
        }

        /// <summary>
        /// Only EcrId is read from ResetContextParameters, and each envelope built gets its own
        /// service id.
        /// </summary>
        private static MessageHeader CreateMessageHeader(TerminalInformation terminalInformation, ResetContextParameters resetContextParameters)
        {
            string serviceId = IdGenerator.NextId(IdType.Service);
            return MessageHeaderCreator.CreateServiceRequest(terminalInformation.TerminalId, resetContextParameters.EcrId, serviceId, MessageCategory.EnableService);
        }

        /// <summary>
        /// TransactionAction is fixed to AbortTransaction and no other field of the body is set.
        /// Every call therefore yields the same enable-service request, whatever the parameters
        /// hold.
        /// </summary>
        private static EnableServiceRequest CreateEnableServiceRequest(ResetContextParameters resetContextParameters)
        {
            EnableServiceRequest enableServiceRequest = new EnableServiceRequest();
            enableServiceRequest.TransactionAction = TransactionAction.AbortTransaction;
            return enableServiceRequest;
        }
    }
}
