/*
 * Builds abort requests for the Epas, Nexo and Gpa protocol variants, which differ only in the
 * envelope type they return. Each public method pairs a new service-request header in the Abort
 * category with an AbortRequest. That AbortRequest carries a fixed reason and a MessageReference
 * copied from the header of the message being aborted. Callers must therefore pass the original
 * message's header, not the header of the abort itself.
 */
using Ixdara.Vim.Internal.Id;
using Ixdara.Vim.Internal.Protocol;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects;
using Ixdara.Vim.Internal.Protocol.Gpa.Json.TransportObjects;
using Ixdara.Vim.Internal.Protocol.Nexo.Json.TransportObjects;

namespace Ixdara.Vim.Internal.Protocol.Creators
{
    using Api.Parameters;
    using Api.TerminalInformation;

    internal static class AbortRequestCreator
    {
        /// <summary>
        /// The same reason text is sent with every abort, whichever protocol variant or caller
        /// builds it.
        /// </summary>
        private const string AbortReason = "Aborted by operator";

        /// <summary>
        /// All three factories share CreateMessageHeader and CreateAbortRequest, so the header and
        /// body rules below apply identically to Epas, Nexo and Gpa.
        /// </summary>
        public static EpasSaleToPOIRequest CreateEpas(TerminalInformation terminalInformation, AbortParameters abortParameters, MessageHeader referenceMessageHeader) =>
            new EpasSaleToPOIRequest
            {
                MessageHeader = CreateMessageHeader(terminalInformation, abortParameters),
                AbortRequest = CreateAbortRequest(referenceMessageHeader)
            };

        public static NexoSaleToPOIRequest CreateNexo(TerminalInformation terminalInformation, AbortParameters abortParameters, MessageHeader referenceMessageHeader) =>
            new NexoSaleToPOIRequest
            {
                MessageHeader = CreateMessageHeader(terminalInformation, abortParameters),
                AbortRequest = CreateAbortRequest(referenceMessageHeader)
            };

        public static GpaSaleToPOIRequest CreateGpa(TerminalInformation terminalInformation, AbortParameters abortParameters, MessageHeader referenceMessageHeader) =>
            new GpaSaleToPOIRequest
            {
                MessageHeader = CreateMessageHeader(terminalInformation, abortParameters),
                AbortRequest = CreateAbortRequest(referenceMessageHeader)
            };


        private static MessageHeader CreateMessageHeader(TerminalInformation terminalInformation, AbortParameters abortParameters)
        {
            // A fresh service id is drawn for each abort, so the abort is its own service
            // exchange. The message being cancelled is identified only through MessageReference,
            // not through this id.
            var serviceId = IdGenerator.NextId(IdType.Service);

            return MessageHeaderCreator.CreateServiceRequest(terminalInformation.TerminalId, abortParameters.EcrId, serviceId, MessageCategory.Abort);
        }

        private static AbortRequest CreateAbortRequest(MessageHeader referenceMessageHeader) =>
            new AbortRequest
            {
                AbortReason = AbortReason,
                MessageReference = CreateMessageReference(referenceMessageHeader)
            };

        /// <summary>
        /// Copying ServiceID, DeviceID, SaleID, POIID and MessageCategory from the referenced
        /// header lets the terminal match the abort to the exact request it cancels. A null
        /// referenceMessageHeader throws a NullReferenceException here.
        /// </summary>
        private static MessageReference CreateMessageReference(MessageHeader referenceMessageHeader) =>
            new MessageReference
            {
                ServiceID = referenceMessageHeader.ServiceID,
                DeviceID = referenceMessageHeader.DeviceID,
                SaleID = referenceMessageHeader.SaleID,
                POIID = referenceMessageHeader.POIID,
                MessageCategory = referenceMessageHeader.MessageCategory
            };
    }
}
