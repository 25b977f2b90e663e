/*
 * Builds a SaleToPOIRequest holding an EnableServiceRequest from ResetContextParameters. The
 * header gets a fresh service id, the terminal serial number, the ECR id and the EnableService
 * category. The body always asks the terminal to abort the current transaction.
 */
using NLog;
using Ixdara.Vim.Api.Parameters;
using Ixdara.Vim.Api.TerminalInformation;
using Ixdara.Vim.Internal.Id;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Common;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Request;

namespace Ixdara.Vim.Internal.Protocol.Epas.Creators {
    internal class EnableServiceRequestCreator {
        private static readonly Logger logger = LogManager.GetLogger(typeof (EnableServiceRequestCreator).ToString());
        private readonly TerminalInformation terminalInformation;

        public EnableServiceRequestCreator(TerminalInformation terminalInformation) {
            this.terminalInformation = terminalInformation;
        }

        public SaleToPOIRequest Create(ResetContextParameters resetContextParameters) {
            var request = new SaleToPOIRequest {
                MessageHeader = CreateMessageHeader(resetContextParameters),
                EnableServiceRequest = CreateEnableServiceRequest(resetContextParameters)
            };
            return request;
        }

        /// <summary>
        /// The parameters are not read here. Every request produced carries the AbortTransaction
        /// action.
        /// </summary>
        private EnableServiceRequest CreateEnableServiceRequest(ResetContextParameters resetContextParameters) {
            return new EnableServiceRequest {
                TransactionAction = TransactionAction.AbortTransaction
            };
        }

        /// <summary>
        /// Only the ECR id is taken from the parameters, together with a newly drawn service id, so
        /// each Create call has a distinct header.
        /// </summary>
        private MessageHeader CreateMessageHeader(ResetContextParameters resetContextParameters) {
            var serviceId = IdGenerator.NextId(IdType.Service);
            return MessageHeaderCreator.CreateServiceRequest(terminalInformation.SerialNumber, resetContextParameters.EcrId, serviceId, MessageCategory.EnableService);
        }
    }
}
