/*
 * Builds the logout request for the Epas, Nexo and Gpa flavours. Each flavour pairs an empty
 * logout body with a service header of the logout category and a newly generated service id.
 * Unlike the login builders, these set no protocol version on the header.
 */
using Ixdara.Vim.Api.Parameters;
using Ixdara.Vim.Api.TerminalInformation;
using Ixdara.Vim.Internal.Id;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects;
using Ixdara.Vim.Internal.Protocol.Gpa.Json.TransportObjects;
using Ixdara.Vim.Internal.Protocol.Nexo.Json.TransportObjects;

namespace Ixdara.Vim.Internal.Protocol.Creators
{
    internal static class LogoutRequestCreator
    {
        public static EpasSaleToPOIRequest CreateEpas(TerminalInformation terminalInformation,
            LogoutParameters logoutParameters)
        {
            return new EpasSaleToPOIRequest
            {
                MessageHeader = CreateMessageHeader(terminalInformation, logoutParameters),
                LogoutRequest = new LogoutRequest()
            };
        }
        
        public static NexoSaleToPOIRequest CreateNexo(TerminalInformation terminalInformation,
            LogoutParameters logoutParameters)
        {
            return new NexoSaleToPOIRequest()
            {
                MessageHeader = CreateMessageHeader(terminalInformation, logoutParameters),
                LogoutRequest = new LogoutRequest()
            };
        }
        
        public static GpaSaleToPOIRequest CreateGpa(TerminalInformation terminalInformation,
            LogoutParameters logoutParameters)
        {
            return new GpaSaleToPOIRequest
            {
                MessageHeader = CreateMessageHeader(terminalInformation, logoutParameters),
                LogoutRequest = new LogoutRequest()
            };
        }

        /// <summary>
        /// Draws a new service id on each call and puts the terminal id in POIID and the ECR id in
        /// SaleID, the same way the login header does.
        /// </summary>
        private static MessageHeader CreateMessageHeader(TerminalInformation terminalInformation,
            LogoutParameters logoutParameters)
        {
            string serviceId= IdGenerator.NextId(IdType.Service);
            return MessageHeaderCreator.CreateServiceRequest(
                terminalInformation.TerminalId, logoutParameters.EcrId, serviceId, MessageCategory.Logout);
        }
    }
}
