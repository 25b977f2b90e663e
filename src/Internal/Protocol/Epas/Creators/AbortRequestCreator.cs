/*
 * Builds an abort request that points back at an earlier message. The outgoing header gets a newly
 * generated service id and the Abort category. The body copies the identifying fields of the
 * referenced header into a message reference and adds a fixed reason text. Create is the only
 * public entry; the private helpers each build one layer of the request. The terminal information
 * given at construction supplies the serial number for every request this instance builds.
 */
using Ixdara.Vim.Api.Parameters;
using Ixdara.Vim.Api.TerminalInformation;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Common;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Request;
using Ixdara.Vim.Internal.Id;
using Ixdara.Vim.Internal.Protocol.Epas.Json;

namespace Ixdara.Vim.Internal.Protocol.Epas.Creators
{
    internal class AbortRequestCreator
    {
        /// <summary>
        /// The same reason text is sent with every abort, whatever the caller passes in
        /// AbortParameters.
        /// </summary>
        private const string ABORT_REASON = "Aborted by operator";
        private readonly Ixdara.Vim.Api.TerminalInformation.TerminalInformation terminalInformation;

        public AbortRequestCreator(Ixdara.Vim.Api.TerminalInformation.TerminalInformation terminalInformation)
        {
            this.terminalInformation = terminalInformation;
        }

        public SaleToPOIRequest Create(AbortParameters abortParameters, MessageHeader referenceMessageHeader)
        {
            return CreateServiceRequest(abortParameters, referenceMessageHeader);
        }

        private SaleToPOIRequest CreateServiceRequest(AbortParameters abortParameters, MessageHeader referenceMessageHeader)
        {
            // The abort gets its own service id rather than reusing the id of the message it
            // cancels; that older id travels only inside the MessageReference.
            string serviceId = IdGenerator.NextId(IdType.Service);
            return new SaleToPOIRequest()
            {
                MessageHeader = MessageHeaderCreator.CreateServiceRequest(terminalInformation.SerialNumber, abortParameters.EcrId, serviceId, MessageCategory.Abort),
                AbortRequest = CreateAbortRequest(referenceMessageHeader)
            };
        }

        private AbortRequest CreateAbortRequest(MessageHeader referenceMessageHeader)
        {
            return new AbortRequest()
            {
                AbortReason = ABORT_REASON,
                MessageReference = CreateMessageReference(referenceMessageHeader)
            };
        }

        /// <summary>
        /// Copies the five identifying fields from the header of the message being aborted, so the
        /// terminal can tell which exchange to stop; a null referenceMessageHeader throws
        /// NullReferenceException here.
        /// </summary>
        private MessageReference CreateMessageReference(MessageHeader referenceMessageHeader)
        {
            return new MessageReference
            {
                ServiceID = referenceMessageHeader.ServiceID,
                DeviceID = referenceMessageHeader.DeviceID,
                SaleID = referenceMessageHeader.SaleID,
                POIID = referenceMessageHeader.POIID,
                MessageCategory = referenceMessageHeader.MessageCategory
            };
        }
    }
}
