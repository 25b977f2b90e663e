/*
 * Builds the public results for an administrative request. The success result and the
 * response-based failure take the ECR and terminal ids from the response header. They take the
 * service identification from the original request, parsed into ServiceIdentificationType. The
 * parameter-based failure takes that value directly from the caller's parameters.
 */
using System;
using Ixdara.Vim.Api.Common;
using Ixdara.Vim.Api.Results;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects;
using Ixdara.Vim.Internal.Util;

namespace Ixdara.Vim.Internal.ResultCreators
{
    internal static class AdminResultCreator
    {
        /// <summary>
        /// The request is needed here, not just the response, because the service identification is
        /// read from it.
        /// </summary>
        internal static AdminResult Create(MessageHeader requestHeader, AdminRequest adminRequest, MessageHeader responseHeader, AdminResponse adminResponse)
        {
            return new AdminResult.Builder()
                .EcrId(responseHeader.SaleID)
                .TerminalId(responseHeader.POIID)
                .ServiceIdentification(ToServiceIdentification(adminRequest.ServiceIdentification))
                .Build();
        }

        /// <summary>
        /// Parsing ignores case, so a request string that differs from a member name only in letter
        /// case still matches, and a numeric string is accepted too. Enum.Parse throws for null or
        /// for a name that matches no member, and Create or CreateFailure then produces no result.
        /// </summary>
        private static ServiceIdentificationType ToServiceIdentification(String serviceIdentification)
        {
            return (ServiceIdentificationType)Enum.Parse(typeof(ServiceIdentificationType), serviceIdentification, true);
        }

        internal static AdminFailureResult CreateFailure(MessageHeader requestHeader, AdminRequest adminRequest, MessageHeader responseHeader, AdminResponse adminResponse)
        {
            return new AdminFailureResult.Builder()
                .EcrId(responseHeader.SaleID)
                .TerminalId(responseHeader.POIID)
                .Error(TypeConversionUtil.ToError(adminResponse.Response.ErrorCondition, responseHeader))
                .AdditionalReason(adminResponse.Response.AdditionalResponse)
                .ServiceIdentification(ToServiceIdentification(adminRequest.ServiceIdentification))
                .Build();
        }

        /// <summary>
        /// No parsing happens here, because the parameters already hold the enum value.
        /// </summary>
        internal static AdminFailureResult CreateFailure(FailureErrorType errorType, Api.Parameters.AdminParameters parameters, String terminalId, String additionalReason)
        {
            return new AdminFailureResult.Builder()
                .EcrId(parameters.EcrId)
                .TerminalId(terminalId)
                .ServiceIdentification(parameters.ServiceIdentification)
                .Error(errorType)
                .AdditionalReason(additionalReason)
                .Build();
        }
    }
}
