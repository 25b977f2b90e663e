/*
 * Creates admin requests in the Epas, Nexo and Gpa envelopes, all filled by the same pair of
 * private builders. Each envelope gets a service-request header carrying a service id from
 * IdGenerator, the terminal id, the EcrId and the admin category. It also gets an admin body whose
 * only field is the service identification taken from AdminParameters.
 */
using Ixdara.Vim.Api.Common;
using Ixdara.Vim.Api.Parameters;
using Ixdara.Vim.Api.TerminalInformation;
using Ixdara.Vim.Internal.Id;
using Ixdara.Vim.Internal.Protocol.Gpa.Json.TransportObjects;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects;
using Ixdara.Vim.Internal.Protocol.Nexo.Json.TransportObjects;

namespace Ixdara.Vim.Internal.Protocol.Creators
{
    internal static class AdminRequestCreator
    {
        public static EpasSaleToPOIRequest CreateEpas(TerminalInformation terminalInformation, AdminParameters adminParameters)
        {
            var request = new EpasSaleToPOIRequest();
            request.MessageHeader = CreateMessageHeader(terminalInformation, adminParameters);
            request.AdminRequest = CreateAdminRequest(adminParameters);
            return request;
        }

        public static NexoSaleToPOIRequest CreateNexo(TerminalInformation terminalInformation, AdminParameters adminParameters)
        {
            var request = new NexoSaleToPOIRequest();
            request.MessageHeader = CreateMessageHeader(terminalInformation, adminParameters);
            request.AdminRequest = CreateAdminRequest(adminParameters);
            return request;
        }

        public static GpaSaleToPOIRequest CreateGpa(TerminalInformation terminalInformation, AdminParameters adminParameters)
        {
            var request = new GpaSaleToPOIRequest
            {
                MessageHeader = CreateMessageHeader(terminalInformation, adminParameters),
                AdminRequest = CreateAdminRequest(adminParameters)
            };
            return request;
        }

        /// <summary>
        /// Runs once per envelope, so each request draws its own service id from IdGenerator.
        /// </summary>
        private static MessageHeader CreateMessageHeader(TerminalInformation terminalInformation, AdminParameters adminParameters)
        {
            var serviceId = IdGenerator.NextId(IdType.Service);
            return MessageHeaderCreator.CreateServiceRequest(terminalInformation.TerminalId, adminParameters.EcrId,
                serviceId, MessageCategory.Admin);
        }

        private static AdminRequest CreateAdminRequest(AdminParameters adminParameters)
        {
            var adminRequest = new AdminRequest();
            adminRequest.ServiceIdentification = ToServiceIdentification(adminParameters.ServiceIdentification);

            return adminRequest;
        }

        /// <summary>
        /// The enum is sent as its member name via ToString, so renaming a
        /// ServiceIdentificationType member changes the string put into the request. A numeric
        /// value with no defined member would be sent as its digits instead.
        /// </summary>
        private static string ToServiceIdentification(ServiceIdentificationType serviceIdentification)
        {
            return serviceIdentification.ToString();
        }
    }
}
