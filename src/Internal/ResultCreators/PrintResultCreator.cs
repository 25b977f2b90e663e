/*
 * Builds print results the same way as logout. A success holds only the ECR and terminal IDs from
 * the response header, and a failure is either mapped from the response or built from values the
 * caller supplies.
 */
using Ixdara.Vim.Api.Parameters;
using Ixdara.Vim.Api.Results;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects;
using Ixdara.Vim.Internal.Util;

namespace Ixdara.Vim.Internal.ResultCreators
{
    internal static class PrintResultCreator
    {
        public static PrintResult Create(
            MessageHeader requestHeader, PrintRequest printRequest,
            MessageHeader responseHeader, PrintResponse printResponse)
        {
            return new PrintResult.Builder()
                .EcrId(responseHeader.SaleID)
                .TerminalId(responseHeader.POIID)                
                .Build();
        }

        /// <summary>
        /// Maps Response.ErrorCondition through TypeConversionUtil.ToError, with the header passed
        /// along, and copies AdditionalResponse as the reason.
        /// </summary>
        public static PrintFailureResult CreateFailure(
            MessageHeader requestHeader, PrintRequest printRequest,
            MessageHeader responseHeader, PrintResponse printResponse)
        {
            return new PrintFailureResult.Builder()
                .EcrId(responseHeader.SaleID)
                .TerminalId(responseHeader.POIID)
                .Error(TypeConversionUtil.ToError(printResponse.Response.ErrorCondition, responseHeader))
                .AdditionalReason(printResponse.Response.AdditionalResponse)
                .Build();
        }

        /// <summary>
        /// EcrId is taken from the print parameters because no response header is read here. The
        /// error type, terminal ID and reason come straight from the caller.
        /// </summary>
        internal static PrintFailureResult CreateFailure(
            Api.Common.FailureErrorType errorType, PrintParameters parameters, string terminalId, string additionalReason)
        {
            return new PrintFailureResult.Builder()
                .EcrId(parameters.EcrId)
                .TerminalId(terminalId)
                .Error(errorType)
                .AdditionalReason(additionalReason)
                .Build();
        }
    }
}
