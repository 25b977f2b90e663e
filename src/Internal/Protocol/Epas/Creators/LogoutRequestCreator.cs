/*
 * Builds the logout service request. It draws a fresh Service-kind id and builds a service header
 * with the terminal serial from construction and the caller's ECR id, then adds an empty
 * LogoutRequest body.
 */
using Ixdara.Vim.Api.Parameters;
using Ixdara.Vim.Api.TerminalInformation;
using Ixdara.Vim.Internal.Id;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Common;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Request;

namespace Ixdara.Vim.Internal.Protocol.Epas.Creators
{
    class LogoutRequestCreator
    {
        private readonly TerminalInformation terminalInformation;

        public LogoutRequestCreator(TerminalInformation terminalInformation)
        {
            this.terminalInformation = terminalInformation;
        }

        public SaleToPOIRequest Create(LogoutParameters parameters)
        {
            return CreateSaleRequest(parameters);
        }

        private SaleToPOIRequest CreateSaleRequest(LogoutParameters parameters)
        {
            var serviceId = IdGenerator.NextId(IdType.Service);

            // The LogoutRequest has no fields set, so apart from its category the request carries
            // only the header's POIID, SaleID and ServiceID; unlike login, no ProtocolVersion is
            // set.
            return new SaleToPOIRequest()
            {
                MessageHeader = MessageHeaderCreator.CreateServiceRequest(
                    terminalInformation.SerialNumber,
                    parameters.EcrId,
                    serviceId,
                    MessageCategory.Logout),
                LogoutRequest = new LogoutRequest()
            };
        }
    }
}
