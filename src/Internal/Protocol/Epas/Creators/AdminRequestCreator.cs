/*
 * Builds a SaleToPOIRequest holding an AdminRequest from AdminParameters. It pairs a header that
 * has a fresh service id and the Admin category with a body whose only field is the service
 * identification written as text.
 */
using Ixdara.Vim.Api.Parameters;
using Ixdara.Vim.Api.TerminalInformation;
using Ixdara.Vim.Internal.Id;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Common;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Request;

namespace Ixdara.Vim.Internal.Protocol.Epas.Creators {
    internal class AdminRequestCreator {
        private readonly TerminalInformation terminalInformation;
        
        public AdminRequestCreator(TerminalInformation terminalInformation) {
            this.terminalInformation = terminalInformation;
        }
        
        /// <summary>
        /// The header comes from the terminal serial number and the ECR id, and the body comes from
        /// the parameters' service identification.
        /// </summary>
        public SaleToPOIRequest Create(AdminParameters adminParameters) {
            var request = new SaleToPOIRequest {
                MessageHeader = CreateMessageHeader(adminParameters),
                AdminRequest = CreateAdminRequest(adminParameters)
            };
            return request;
        }
        
        private AdminRequest CreateAdminRequest(AdminParameters adminParameters) {
            var adminRequest = new AdminRequest {
                ServiceIdentification = ToServiceIdentification(adminParameters.ServiceIdentification)
            };

            return adminRequest;
        }
        
        /// <summary>
        /// The enum's member name becomes the wire string. A value with no defined member yields
        /// its numeric text instead.
        /// </summary>
        private string ToServiceIdentification(Api.Common.ServiceIdentificationType serviceIdentification) {
            return serviceIdentification.ToString();
        }

        /// <summary>
        /// Every call takes a new service id from IdGenerator, so service ids are not reused
        /// between requests.
        /// </summary>
        private MessageHeader CreateMessageHeader(AdminParameters adminParameters) {
            var serviceId = IdGenerator.NextId(IdType.Service);
            return MessageHeaderCreator.CreateServiceRequest(terminalInformation.SerialNumber, adminParameters.EcrId, serviceId, MessageCategory.Admin);
        }
    }
}
