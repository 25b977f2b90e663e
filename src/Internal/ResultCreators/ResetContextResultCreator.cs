/*
 * Builds reset-context success and failure results, either from a response header and body or, for
 * failures, from caller-supplied parameters and an error type with no response message.
 */
using Ixdara.Vim.Api.Common;
using Ixdara.Vim.Api.Parameters;
using Ixdara.Vim.Api.Results;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects;
using Ixdara.Vim.Internal.Util;

namespace Ixdara.Vim.Internal.ResultCreators
{
    internal static class ResetContextResultCreator
    {
        /// <summary>
        /// SaleID becomes EcrId, POIID becomes TerminalId and ServiceID becomes ServiceId, all read
        /// from the response header.
        /// </summary>
        internal static ResetContextResult Create(MessageHeader requestHeader, EnableServiceRequest enableServiceRequest, MessageHeader responseHeader, EnableServiceResponse enableServiceResponse)
        {
            return new ResetContextResult.Builder()
                .EcrId(responseHeader.SaleID)
                .TerminalId(responseHeader.POIID)
                .ServiceId(responseHeader.ServiceID)
                .Build();
        }

        /// <summary>
        /// The error comes from the response's ErrorCondition together with its header, and
        /// AdditionalResponse becomes the reason text.
        /// </summary>
        internal static ResetContextFailureResult CreateFailure(MessageHeader requestHeader, EnableServiceRequest enableServiceRequest, MessageHeader responseHeader, EnableServiceResponse enableServiceResponse)
        {
            return new ResetContextFailureResult.Builder()
                .EcrId(responseHeader.SaleID)
                .TerminalId(responseHeader.POIID)
                .Error(TypeConversionUtil.ToError(enableServiceResponse.Response.ErrorCondition, responseHeader))
                .AdditionalReason(enableServiceResponse.Response.AdditionalResponse)
                .Build();
        }

        /// <summary>
        /// The ECR id comes from the parameters and the terminal id is passed in separately, so
        /// this overload needs no message header.
        /// </summary>
        internal static ResetContextFailureResult CreateFailure(FailureErrorType errorType, ResetContextParameters parameters, string terminalId, string additionalReason)
        {
            return new ResetContextFailureResult.Builder()
                .EcrId(parameters.EcrId)
                .TerminalId(terminalId)
                .Error(errorType)
                .AdditionalReason(additionalReason)
                .Build();
        }
    }
}
