/*
 * Turns a logout response into a public LogoutResult or LogoutFailureResult, or builds a failure
 * from values supplied by the caller.
 */
using Ixdara.Vim.Api.Common;
using Ixdara.Vim.Api.Parameters;
using Ixdara.Vim.Api.Results;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects;
using Ixdara.Vim.Internal.Util;

namespace Ixdara.Vim.Internal.ResultCreators
{
    internal static class LogoutResultCreator
    {
        /// <summary>
        /// A successful logout result carries only the ECR and terminal IDs, both taken from the
        /// response header.
        /// </summary>
        internal static LogoutResult Create(
            MessageHeader requestHeader, LogoutRequest logoutRequest,
            MessageHeader responseHeader, LogoutResponse logoutResponse)
        {
            return new LogoutResult.Builder()
                .EcrId(responseHeader.SaleID)                                
                .TerminalId(responseHeader.POIID)                
                .Build();
        }

        /// <summary>
        /// The error comes from the response's ErrorCondition through TypeConversionUtil.ToError,
        /// with the header passed along, and AdditionalResponse becomes the additional reason.
        /// </summary>
        internal static LogoutFailureResult CreateFailure(
            MessageHeader requestHeader, LogoutRequest logoutRequest,
            MessageHeader responseHeader, LogoutResponse logoutResponse)
        {
            return new LogoutFailureResult.Builder()
                .EcrId(responseHeader.SaleID)
                .TerminalId(responseHeader.POIID)
                .Error(TypeConversionUtil.ToError(logoutResponse.Response.ErrorCondition, responseHeader))
                .AdditionalReason(logoutResponse.Response.AdditionalResponse)
                .Build();
        }

        /// <summary>
        /// No response fields are read here. EcrId comes from the logout parameters, and the
        /// terminal ID, error type and reason are passed in by the caller.
        /// </summary>
        internal static LogoutFailureResult CreateFailure(FailureErrorType errorType, LogoutParameters parameters, string terminalId, string additionalReason)
        {
            return new LogoutFailureResult.Builder()
                .EcrId(parameters.EcrId)
                .TerminalId(terminalId)
                .Error(errorType)
                .AdditionalReason(additionalReason)
                .Build();
        }
    }
}
