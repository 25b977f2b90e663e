/*
 * Turns an account operation selection response into the public result objects, either a success
 * result or a failure result. CreateEpas and CreateNexo build a success result from the response
 * header and body, then pass the optional operation data to private converters. Each converter
 * maps one nested transport object onto its public counterpart through that type's builder. The
 * failure creators copy the response's error condition and additional text instead. CreateFailure
 * builds a failure from caller parameters without any response. All methods are static and share
 * only the logger.
 */
using System;
using Ixdara.Vim.Api.Common.Account;
using Ixdara.Vim.Api.Results;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects;
using Ixdara.Vim.Internal.Protocol.Nexo.Json.TransportObjects;
using Ixdara.Vim.Internal.Util;
using NLog;
using PrintReceiptDetails = Ixdara.Vim.Api.Common.Account.PrintReceiptDetails;
using RefundDetails = Ixdara.Vim.Api.Common.Account.RefundDetails;
using ReversalDetails = Ixdara.Vim.Api.Common.Account.ReversalDetails;
using PartialPaymentDetails = Ixdara.Vim.Api.Common.Account.PartialPaymentDetails;

namespace Ixdara.Vim.Internal.ResultCreators
{
    internal static class AccountOperationSelectionResultCreator
    {
        /// <summary>
        /// Shared by both success creators and the operation converter; it records the missing-data
        /// case and unknown operation values.
        /// </summary>
        private static readonly Logger logger = LogManager.GetLogger(typeof(AccountOperationSelectionResultCreator).ToString());

        /// <summary>
        /// Identity fields come from the response header, not the request header: SaleID becomes
        /// the ECR id and POIID the terminal id. The account id is converted from the response's
        /// SaleAccountID through TypeConversionUtil.
        /// </summary>
        internal static AccountOperationSelectionResult CreateEpas(MessageHeader requestHeader, EpasAccountOperationSelectionRequest accountOperationSelectionRequest, MessageHeader responseHeader, AccountOperationSelectionResponse accountOperationSelectionResponse)
        {
            var builder = new AccountOperationSelectionResult.Builder();
            builder.EcrId(responseHeader.SaleID);
            builder.TerminalId(responseHeader.POIID);
            builder.AccountId(TypeConversionUtil.ToAccountId(accountOperationSelectionResponse.SaleAccountID));

            // Operation data is optional in the response. When it is null the error is logged and
            // the result is still built, carrying only the ECR, terminal and account ids, with the
            // operation fields left at the builder's defaults.
            if (accountOperationSelectionResponse.AccountOperationData != null)
            {
                // An operation value outside the four mapped ones throws here, so no result is
                // built at all. Each detail converter below returns null for a missing detail
                // object, so a response carrying only RefundDetails sets that one and passes null
                // for partial payment, reversal and print receipt.
                builder.SelectedAccountOperation(ToAccountOperationType(accountOperationSelectionResponse.AccountOperationData.AccountOperation));
                builder.PartialPaymentDetails(ToPartialPaymentDetails(accountOperationSelectionResponse.AccountOperationData.PartialPaymentDetails));
                builder.ReversalDetails(ToReversalDetails(accountOperationSelectionResponse.AccountOperationData.ReversalDetails));
                builder.RefundDetails(ToRefundDetails(accountOperationSelectionResponse.AccountOperationData.RefundDetails));
                builder.PrintReceiptDetails(ToPrintReceiptDetails(accountOperationSelectionResponse.AccountOperationData.PrintReceiptDetails));
            }
            else
            {
                logger.Error("AccountOperationData is null");
            }
            return builder.Build();
        }

        /// <summary>
        /// Same steps as CreateEpas; only the request type differs and the result is built from the
        /// response alone, so a change to one method normally belongs in both.
        /// </summary>
        internal static AccountOperationSelectionResult CreateNexo(MessageHeader requestHeader, NexoAccountOperationSelectionRequest accountOperationSelectionRequest, MessageHeader responseHeader, AccountOperationSelectionResponse accountOperationSelectionResponse)
        {
            var builder = new AccountOperationSelectionResult.Builder();
            builder.EcrId(responseHeader.SaleID);
            builder.TerminalId(responseHeader.POIID);
            builder.AccountId(TypeConversionUtil.ToAccountId(accountOperationSelectionResponse.SaleAccountID));

            if (accountOperationSelectionResponse.AccountOperationData != null)
            {
                builder.SelectedAccountOperation(ToAccountOperationType(accountOperationSelectionResponse.AccountOperationData.AccountOperation));
                builder.PartialPaymentDetails(ToPartialPaymentDetails(accountOperationSelectionResponse.AccountOperationData.PartialPaymentDetails));
                builder.ReversalDetails(ToReversalDetails(accountOperationSelectionResponse.AccountOperationData.ReversalDetails));
                builder.RefundDetails(ToRefundDetails(accountOperationSelectionResponse.AccountOperationData.RefundDetails));
                builder.PrintReceiptDetails(ToPrintReceiptDetails(accountOperationSelectionResponse.AccountOperationData.PrintReceiptDetails));
            }
            else
            {
                logger.Error("AccountOperationData is null");
            }
            return builder.Build();
        }

        /// <summary>
        /// The sale transaction id becomes the ECR transaction id, and the terminal transaction id
        /// is read from the nested original POI transaction, which therefore has to be present
        /// whenever these details are.
        /// </summary>
        private static PrintReceiptDetails ToPrintReceiptDetails(Protocol.Epas.Json.TransportObjects.PrintReceiptDetails printReceiptDetails)
        {
            if (printReceiptDetails == null)
            {
                return null;
            }

            return new PrintReceiptDetails.Builder()
                .EcrTransactionId(TypeConversionUtil.ToTransactionIdType(printReceiptDetails.SaleTransactionID))
                .TerminalTransactionId(TypeConversionUtil.ToTransactionIdType(printReceiptDetails.OriginalPOITransaction.POITransactionID))
                .Build();
        }

        /// <summary>
        /// Carries only the requested amount across; a null input yields null, so the result simply
        /// has no refund details.
        /// </summary>
        private static RefundDetails ToRefundDetails(Protocol.Epas.Json.TransportObjects.RefundDetails refundDetails)
        {
            if (refundDetails == null)
            {
                return null;
            }

            return new RefundDetails.Builder()
                .RequestedAmount(refundDetails.RequestedAmount)
                .Build();
        }

        /// <summary>
        /// Copies the reversed amount and takes the terminal transaction id from the nested
        /// original POI transaction, in the same way as the print-receipt converter.
        /// </summary>
        private static ReversalDetails ToReversalDetails(Protocol.Epas.Json.TransportObjects.ReversalDetails reversalDetails)
        {
            if (reversalDetails == null)
            {
                return null;
            }

            return new ReversalDetails.Builder()
                .ReversedAmount(reversalDetails.ReversedAmount)
                .TerminalTransactionId(TypeConversionUtil.ToTransactionIdType(reversalDetails.OriginalPOITransaction.POITransactionID))
                .Build();
        }

        /// <summary>
        /// Like the refund converter, only the requested amount is carried, and null stays null.
        /// </summary>
        private static PartialPaymentDetails ToPartialPaymentDetails(Protocol.Epas.Json.TransportObjects.PartialPaymentDetails partialPaymentDetails)
        {
            if (partialPaymentDetails == null)
            {
                return null;
            }

            return new PartialPaymentDetails.Builder()
                .RequestedAmount(partialPaymentDetails.RequestedAmount)
                .Build();
        }

        /// <summary>
        /// Maps the four transport operation values one to one onto AccountOperationType members of
        /// the same name.
        /// </summary>
        private static AccountOperationType ToAccountOperationType(Protocol.Epas.Json.TransportObjects.AccountOperation accountOperation)
        {
            switch (accountOperation)
            {
                case Protocol.Epas.Json.TransportObjects.AccountOperation.CompletePayment:
                    return AccountOperationType.CompletePayment;
                case Protocol.Epas.Json.TransportObjects.AccountOperation.PartialPayment:
                    return AccountOperationType.PartialPayment;
                case Protocol.Epas.Json.TransportObjects.AccountOperation.PrintAccount:
                    return AccountOperationType.PrintAccount;
                case Protocol.Epas.Json.TransportObjects.AccountOperation.PrintReceipt:
                    return AccountOperationType.PrintReceipt;
                // Any other value, including an undefined number cast to the enum, is logged with
                // its value and thrown as ArgumentOutOfRangeException, which propagates out of
                // CreateEpas or CreateNexo.
                default:
                    String message = String.Format("Discarding unknown AccountOperation: {0}", accountOperation);
                    logger.Error(message);
                    throw new ArgumentOutOfRangeException(message);
            }
        }

        /// <summary>
        /// Used for a response that carries an error: TypeConversionUtil.ToError turns the error
        /// condition, together with the response header, into the public error, and the additional
        /// response text becomes the additional reason. Unlike the parameter-based failure, this
        /// one also keeps the account id.
        /// </summary>
        internal static AccountOperationSelectionFailureResult CreateFailureEpas(MessageHeader requestHeader, EpasAccountOperationSelectionRequest accountOperationSelectionRequest, MessageHeader responseHeader, AccountOperationSelectionResponse accountOperationSelectionResponse)
        {
            return new AccountOperationSelectionFailureResult.Builder()
                .EcrId(responseHeader.SaleID)
                .TerminalId(responseHeader.POIID)
                .Error(TypeConversionUtil.ToError(accountOperationSelectionResponse.Response.ErrorCondition, responseHeader))
                .AdditionalReason(accountOperationSelectionResponse.Response.AdditionalResponse)
                .AccountId(TypeConversionUtil.ToAccountId(accountOperationSelectionResponse.SaleAccountID))
                .Build();
        }

        /// <summary>
        /// Nexo counterpart of CreateFailureEpas, with the identical field mapping.
        /// </summary>
        internal static AccountOperationSelectionFailureResult CreateFailureNexo(MessageHeader requestHeader, NexoAccountOperationSelectionRequest accountOperationSelectionRequest, MessageHeader responseHeader, AccountOperationSelectionResponse accountOperationSelectionResponse)
        {
            return new AccountOperationSelectionFailureResult.Builder()
                .EcrId(responseHeader.SaleID)
                .TerminalId(responseHeader.POIID)
                .Error(TypeConversionUtil.ToError(accountOperationSelectionResponse.Response.ErrorCondition, responseHeader))
                .AdditionalReason(accountOperationSelectionResponse.Response.AdditionalResponse)
                .AccountId(TypeConversionUtil.ToAccountId(accountOperationSelectionResponse.SaleAccountID))
                .Build();
        }

        /// <summary>
        /// Builds a failure without any response: the error type, terminal id and reason come
        /// straight from the caller, the ECR id from the parameters, and no account id is set.
        /// </summary>
        internal static AccountOperationSelectionFailureResult CreateFailure(Api.Common.FailureErrorType errorType, Api.Parameters.AccountOperationSelectionParameters parameters, string terminalId, string additionalReason)
        {
            return new AccountOperationSelectionFailureResult.Builder()
                .Error(errorType)
                .EcrId(parameters.EcrId)
                .TerminalId(terminalId)
                .AdditionalReason(additionalReason)
                .Build();
        }
    }
}
