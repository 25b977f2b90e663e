/*
 * Builds the public results for an account selection exchange. Create copies the ECR and terminal
 * ids from the response header and converts the response's sale account id. The two CreateFailure
 * overloads build a failure either from the response's error fields or from caller-supplied values
 * when no response is used.
 */
using System;
using Ixdara.Vim.Api.Results;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects;
using Ixdara.Vim.Internal.Util;

namespace Ixdara.Vim.Internal.ResultCreators
{
    internal static class AccountSelectionResultCreator
    {
        /// <summary>
        /// Only the response header and body are read; the account id is converted through
        /// TypeConversionUtil.
        /// </summary>
        internal static AccountSelectionResult Create(MessageHeader requestHeader, AccountSelectionRequest accountnSelectionRequest, MessageHeader responseHeader, AccountSelectionResponse accountSelectionResponse)
        {
            return new AccountSelectionResult.Builder()
                .EcrId(responseHeader.SaleID)
                .TerminalId(responseHeader.POIID)
                .AccountId(TypeConversionUtil.ToAccountId(accountSelectionResponse.SaleAccountID))
                .Build();
        }

        /// <summary>
        /// Error and reason come from the response's Response block; unlike the account operation
        /// failure, no account id is carried.
        /// </summary>
        internal static AccountSelectionFailureResult CreateFailure(MessageHeader requestHeader, AccountSelectionRequest accountSelectionRequest, MessageHeader responseHeader, AccountSelectionResponse accountSelectionResponse)
        {
            return new AccountSelectionFailureResult.Builder()
                .EcrId(responseHeader.SaleID)
                .TerminalId(responseHeader.POIID)
                .Error(TypeConversionUtil.ToError(accountSelectionResponse.Response.ErrorCondition, responseHeader))
                .AdditionalReason(accountSelectionResponse.Response.AdditionalResponse)
                .Build();
        }

        /// <summary>
        /// The ECR id comes from the parameters, while the terminal id and reason are used exactly
        /// as passed in.
        /// </summary>
        internal static AccountSelectionFailureResult CreateFailure(Api.Common.FailureErrorType errorType, Api.Parameters.AccountSelectionParameters parameters, String terminalId, String additionalReason)
        {
            return new AccountSelectionFailureResult.Builder()
                .EcrId(parameters.EcrId)
                .TerminalId(terminalId)
                .Error(errorType)
                .AdditionalReason(additionalReason)
                .Build();
        }
    }
}
