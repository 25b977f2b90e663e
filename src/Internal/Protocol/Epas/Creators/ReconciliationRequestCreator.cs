/*
 * Builds a reconciliation request message from the caller's parameters. Create first builds a
 * service-request header from the terminal serial number, the parameters' ECR id and a newly drawn
 * Service-type id, tagged as Reconciliation. It then builds the body, mapping the API
 * reconciliation type onto the transport enum. Only acquirer and previous reconciliation are
 * accepted, and any other type is logged and raises ArgumentException.
 */
using NLog;
using System;
using Ixdara.Vim.Api.Parameters;
using Ixdara.Vim.Api.TerminalInformation;
using Ixdara.Vim.Internal.Id;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Request;
using POIRequest=Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Request.SaleToPOIRequest;

namespace Ixdara.Vim.Internal.Protocol.Epas.Creators
{
    class ReconciliationRequestCreator
    {
        private static readonly NLog.Logger logger = NLog.LogManager.GetLogger(typeof(ReconciliationRequestCreator).ToString());

        /// <summary>
        /// Used only to supply the serial number for the message header.
        /// </summary>
        private readonly TerminalInformation terminalInformation;

        public ReconciliationRequestCreator(TerminalInformation terminalInformation)
        {
            this.terminalInformation = terminalInformation;
        }

        /// <summary>
        /// The header is built before the body, so a service id is drawn even when an unsupported
        /// reconciliation type then throws.
        /// </summary>
        public POIRequest Create(ReconciliationParameters reconciliationParameters)
        {
            var messageHeader = CreateMessageHeader(reconciliationParameters);
            var reconciliationRequest = CreateReconciliationRequest(reconciliationParameters);            

            POIRequest saleToPOIRequestMessage = new POIRequest
            {
                MessageHeader = messageHeader,
                ReconciliationRequest = reconciliationRequest                
            };

            return saleToPOIRequestMessage;
        }

        private ReconciliationRequest CreateReconciliationRequest(ReconciliationParameters reconciliationParameters)
        {
            ReconciliationRequest reconciliationRequest = new ReconciliationRequest
            {
                ReconciliationType = ToReconciliationType(reconciliationParameters.ReconciliationType)
            };

            return reconciliationRequest;
        }

        /// <summary>
        /// Maps AcquirerReconciliation and PreviousReconciliation one to one. Unlike the print
        /// mappers, which return null, an unknown value here throws.
        /// </summary>
        private ReconciliationType ToReconciliationType(Api.Common.ReconciliationType reconciliationType)
        {
            switch (reconciliationType)
            {
                case Api.Common.ReconciliationType.AcquirerReconciliation: return ReconciliationType.AcquirerReconciliation;
                case Api.Common.ReconciliationType.PreviousReconciliation: return ReconciliationType.PreviousReconciliation;
                default:
                    string msg = "Unknown reconciliation type: " + reconciliationType.ToString();
                    logger.Error(msg);
                    throw new ArgumentException(msg);
            }
        }

        /// <summary>
        /// Uses a Service-type id and CreateServiceRequest, whereas print requests use a
        /// Device-type id and CreateDeviceRequest.
        /// </summary>
        private Json.TransportObjects.Common.MessageHeader CreateMessageHeader(ReconciliationParameters reconciliationParameters)
        {
            String serviceId = IdGenerator.NextId(IdType.Service);
            var messageHeader = MessageHeaderCreator.CreateServiceRequest(
                terminalInformation.SerialNumber,
                reconciliationParameters.EcrId,
                serviceId,
                Json.TransportObjects.Common.MessageCategory.Reconciliation
            );

            return messageHeader;
        }
    }
}
