/*
 * Builds transaction status results from EPAS or Nexo status responses, and failure results either
 * from such a response or from local parameters. The Create methods copy ids from the response
 * header and map the referenced message category to a status type. They hand the repeated message
 * response to paired builders: one yields a TransactionResult when the repeated payment or
 * reversal succeeded, the other a TransactionFailureResult when it failed. Both builders dispatch
 * on the repeated message's own header category, so a category other than Payment or Reversal
 * yields nulls and two error log lines. The EPAS and Nexo paths differ only in their types and in
 * which TransactionResultCreator methods they call.
 */
using Ixdara.Vim.Api.Common;
using Ixdara.Vim.Api.Results;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects;
using Ixdara.Vim.Internal.Protocol.Nexo.Json.TransportObjects;

namespace Ixdara.Vim.Internal.ResultCreators
{
    using NLog;
    using Ixdara.Vim.Api.Parameters;
    using Ixdara.Vim.Internal.Util;

    internal static class TransactionStatusResultCreator
    {
        private static readonly Logger logger = LogManager.GetLogger(typeof(TransactionStatusResultCreator).ToString());

        internal static TransactionStatusResult CreateEpas(
            MessageHeader requestHeader,
            TransactionStatusRequest transactionStatusRequest,
            MessageHeader responseHeader,
            EpasTransactionStatusResponse transactionStatusResponse)
        {
            // Ids come from the response header. TransactionResult and TransactionFailure are
            // built independently from the same repeated response; for Success only the first can
            // be set, for Failure only the second, and for any other result both are null.
            return new TransactionStatusResult.Builder()
                .EcrId(responseHeader.SaleID)
                .TerminalId(responseHeader.POIID)
                .ServiceId(responseHeader.ServiceID)
                .TransactionStatusType(ToTransactionStatusType(transactionStatusResponse.MessageReference))
                .TransactionResult(BuildTransactionResultEpas(transactionStatusResponse.RepeatedMessageResponse))
                .TransactionFailure(BuildTransactionFailureEpas(transactionStatusResponse.RepeatedMessageResponse))
                .Build();
        }
        
        internal static TransactionStatusResult CreateNexo(
            MessageHeader requestHeader,
            TransactionStatusRequest transactionStatusRequest,
            MessageHeader responseHeader,
            NexoTransactionStatusResponse transactionStatusResponse)
        {
            // Same assembly as CreateEpas, using the Nexo response types and the Nexo builders
            // below.
            return new TransactionStatusResult.Builder()
                .EcrId(responseHeader.SaleID)
                .TerminalId(responseHeader.POIID)
                .ServiceId(responseHeader.ServiceID)
                .TransactionStatusType(ToTransactionStatusType(transactionStatusResponse.MessageReference))
                .TransactionResult(BuildTransactionResultNexo(transactionStatusResponse.RepeatedMessageResponse))
                .TransactionFailure(BuildTransactionFailureNexo(transactionStatusResponse.RepeatedMessageResponse))
                .Build();
        }
        
        /// <summary>
        /// Maps the category of the message that the status refers to. Payment and Reversal carry
        /// over; a missing reference, a missing category or any other category gives null. Example:
        /// a reference with category Reversal yields TransactionStatusType.Reversal.
        /// </summary>
        private static TransactionStatusType? ToTransactionStatusType(MessageReference messageReference)
        {
            if (messageReference == null || !messageReference.MessageCategory.HasValue)
            {
                return null;
            }

            switch (messageReference.MessageCategory.Value)
            {
                case MessageCategory.Payment:
                    return TransactionStatusType.Payment;
                case MessageCategory.Reversal:
                    return TransactionStatusType.Reversal;
                default:
                    return null;
            }
        }
        
        /// <summary>
        /// Classifies by the repeated message's own header category, which is read separately from
        /// the MessageReference used for TransactionStatusType. A null repeated response yields
        /// null without logging.
        /// </summary>
        private static TransactionResult BuildTransactionResultEpas(EpasRepeatedMessageResponse repeatedMessageResponse)
        {
            if (repeatedMessageResponse == null)
            {
                return null;
            }

            if (IsPaymentResponseEpas(repeatedMessageResponse))
            {
                return BuildPaymentTransactionResultEpas(repeatedMessageResponse);
            }
            
            if (IsReversalResponseEpas(repeatedMessageResponse))
            {
                return BuildReversalTransactionResultEpas(repeatedMessageResponse);
            }
            
            // Reached for any other category. BuildTransactionFailureEpas logs the same message
            // for the same input, so one CreateEpas call logs it twice.
            logger.Error("TerminalId: {0}, EcrId: {1}, Unhandled RepeatedMessageResponse message category: '{2}'",
                repeatedMessageResponse.MessageHeader.POIID,
                repeatedMessageResponse.MessageHeader.SaleID,
                repeatedMessageResponse.MessageHeader.MessageCategory);
            return null;
        }

        private static bool IsPaymentResponseEpas(EpasRepeatedMessageResponse repeatedMessageResponse)
        {
            return repeatedMessageResponse.MessageHeader.MessageCategory == MessageCategory.Payment;
        }
        
        /// <summary>
        /// Reads the body without null checks, so a Payment header must come with a PaymentResponse
        /// that carries a Response.
        /// </summary>
        private static TransactionResult BuildPaymentTransactionResultEpas(EpasRepeatedMessageResponse repeatedMessageResponse)
        {
            var paymentResponse = repeatedMessageResponse.RepeatedResponseMessageBody.PaymentResponse;

            var result = paymentResponse.Response.Result;
            // Any result other than Success, including Failure, gives no TransactionResult; a
            // Failure is reported by BuildPaymentTransactionFailureEpas instead.
            if (result != Result.Success)
            {
                return null;
            }

            // No request header or request is passed; the repeated message's own header stands in
            // as the response header that supplies the ids.
            return TransactionResultCreator.CreateEpas(null, null, repeatedMessageResponse.MessageHeader, paymentResponse);
        }
        
        private static bool IsReversalResponseEpas(EpasRepeatedMessageResponse repeatedMessageResponse)
        {
            return repeatedMessageResponse.MessageHeader.MessageCategory == MessageCategory.Reversal;
        }
        
        /// <summary>
        /// Same as the payment case, but reads ReversalResponse, which must be present for a
        /// Reversal header.
        /// </summary>
        private static TransactionResult BuildReversalTransactionResultEpas(EpasRepeatedMessageResponse repeatedMessageResponse)
        {
            var reversalResponse = repeatedMessageResponse.RepeatedResponseMessageBody.ReversalResponse;

            var result = reversalResponse.Response.Result;
            if (result != Result.Success)
            {
                return null;
            }

            return TransactionResultCreator.CreateEpas(null, null, repeatedMessageResponse.MessageHeader, reversalResponse);
        }

        /// <summary>
        /// Mirrors BuildTransactionResultEpas but keeps only Failure results, so for the same input
        /// at most one of the two returns a value.
        /// </summary>
        private static TransactionFailureResult BuildTransactionFailureEpas(EpasRepeatedMessageResponse repeatedMessageResponse)
        {
            if (repeatedMessageResponse == null)
            {
                return null;
            }

            if (IsPaymentResponseEpas(repeatedMessageResponse))
            {
                return BuildPaymentTransactionFailureEpas(repeatedMessageResponse);
            }
            
            if (IsReversalResponseEpas(repeatedMessageResponse))
            {
                return BuildReversalTransactionFailureEpas(repeatedMessageResponse);
            }
            
            logger.Error("TerminalId: {0}, EcrId: {1}, Unhandled RepeatedMessageResponse message category: '{2}'",
                repeatedMessageResponse.MessageHeader.POIID,
                repeatedMessageResponse.MessageHeader.SaleID,
                repeatedMessageResponse.MessageHeader.MessageCategory);
            return null;
        }
        
        private static TransactionFailureResult BuildPaymentTransactionFailureEpas(EpasRepeatedMessageResponse repeatedMessageResponse)
        {
            var paymentResponse = repeatedMessageResponse.RepeatedResponseMessageBody.PaymentResponse;

            // Only Failure produces a failure result; Success and any other result give null here.
            if (paymentResponse.Response.Result == Result.Failure)
            {
                return TransactionResultCreator.CreateFailureEpas(null, null, repeatedMessageResponse.MessageHeader, paymentResponse);
            }

            return null;
        }
        
        /// <summary>
        /// Reversal counterpart of the payment failure builder, with the same rule that
        /// ReversalResponse and its Response must be present.
        /// </summary>
        private static TransactionFailureResult BuildReversalTransactionFailureEpas(EpasRepeatedMessageResponse repeatedMessageResponse)
        {
            var reversalResponse = repeatedMessageResponse.RepeatedResponseMessageBody.ReversalResponse;

            if (reversalResponse.Response.Result == Result.Failure)
            {
                return TransactionResultCreator.CreateFailureEpas(null, null, repeatedMessageResponse.MessageHeader, reversalResponse);
            }

            return null;
        }
        
        
        
        /// <summary>
        /// Nexo counterpart of BuildTransactionResultEpas, with the same category dispatch, null
        /// handling and error log for other categories.
        /// </summary>
        private static TransactionResult BuildTransactionResultNexo(NexoRepeatedMessageResponse repeatedMessageResponse)
        {
            if (repeatedMessageResponse == null)
            {
                return null;
            }

            if (IsPaymentResponseNexo(repeatedMessageResponse))
            {
                return BuildPaymentTransactionResultNexo(repeatedMessageResponse);
            }
            
            if (IsReversalResponseNexo(repeatedMessageResponse))
            {
                return BuildReversalTransactionResultNexo(repeatedMessageResponse);
            }
            
            logger.Error("TerminalId: {0}, EcrId: {1}, Unhandled RepeatedMessageResponse message category: '{2}'",
                repeatedMessageResponse.MessageHeader.POIID,
                repeatedMessageResponse.MessageHeader.SaleID,
                repeatedMessageResponse.MessageHeader.MessageCategory);
            return null;
        }

        private static bool IsPaymentResponseNexo(NexoRepeatedMessageResponse repeatedMessageResponse)
        {
            return repeatedMessageResponse.MessageHeader.MessageCategory == MessageCategory.Payment;
        }
        
        /// <summary>
        /// Returns a result only for Success, built by CreateNexo from the repeated header and the
        /// payment body.
        /// </summary>
        private static TransactionResult BuildPaymentTransactionResultNexo(NexoRepeatedMessageResponse repeatedMessageResponse)
        {
            var paymentResponse = repeatedMessageResponse.RepeatedResponseMessageBody.PaymentResponse;

            var result = paymentResponse.Response.Result;
            if (result != Result.Success)
            {
                return null;
            }

            return TransactionResultCreator.CreateNexo(null, null, repeatedMessageResponse.MessageHeader, paymentResponse);
        }
        
        private static bool IsReversalResponseNexo(NexoRepeatedMessageResponse repeatedMessageResponse)
        {
            return repeatedMessageResponse.MessageHeader.MessageCategory == MessageCategory.Reversal;
        }
        
        /// <summary>
        /// Returns a result only for Success, built by CreateNexo from the repeated header and the
        /// reversal body.
        /// </summary>
        private static TransactionResult BuildReversalTransactionResultNexo(NexoRepeatedMessageResponse repeatedMessageResponse)
        {
            var reversalResponse = repeatedMessageResponse.RepeatedResponseMessageBody.ReversalResponse;

            var result = reversalResponse.Response.Result;
            if (result != Result.Success)
            {
                return null;
            }

            return TransactionResultCreator.CreateNexo(null, null, repeatedMessageResponse.MessageHeader, reversalResponse);
        }

        /// <summary>
        /// Nexo counterpart of BuildTransactionFailureEpas; it logs the unhandled-category error a
        /// second time for the same input.
        /// </summary>
        private static TransactionFailureResult BuildTransactionFailureNexo(NexoRepeatedMessageResponse repeatedMessageResponse)
        {
            if (repeatedMessageResponse == null)
            {
                return null;
            }

            if (IsPaymentResponseNexo(repeatedMessageResponse))
            {
                return BuildPaymentTransactionFailureNexo(repeatedMessageResponse);
            }
            
            if (IsReversalResponseNexo(repeatedMessageResponse))
            {
                return BuildReversalTransactionFailureNexo(repeatedMessageResponse);
            }
            
            logger.Error("TerminalId: {0}, EcrId: {1}, Unhandled RepeatedMessageResponse message category: '{2}'",
                repeatedMessageResponse.MessageHeader.POIID,
                repeatedMessageResponse.MessageHeader.SaleID,
                repeatedMessageResponse.MessageHeader.MessageCategory);
            return null;
        }
        
        /// <summary>
        /// Only a Failure payment result becomes a failure result, built by CreateFailureNexo.
        /// </summary>
        private static TransactionFailureResult BuildPaymentTransactionFailureNexo(NexoRepeatedMessageResponse repeatedMessageResponse)
        {
            var paymentResponse = repeatedMessageResponse.RepeatedResponseMessageBody.PaymentResponse;

            if (paymentResponse.Response.Result == Result.Failure)
            {
                return TransactionResultCreator.CreateFailureNexo(null, null, repeatedMessageResponse.MessageHeader, paymentResponse);
            }

            return null;
        }
        
        /// <summary>
        /// Only a Failure reversal result becomes a failure result, built by CreateFailureNexo.
        /// </summary>
        private static TransactionFailureResult BuildReversalTransactionFailureNexo(NexoRepeatedMessageResponse repeatedMessageResponse)
        {
            var reversalResponse = repeatedMessageResponse.RepeatedResponseMessageBody.ReversalResponse;

            if (reversalResponse.Response.Result == Result.Failure)
            {
                return TransactionResultCreator.CreateFailureNexo(null, null, repeatedMessageResponse.MessageHeader, reversalResponse);
            }

            return null;
        }

        /// <summary>
        /// Builds a failure from an EPAS status response that itself reports an error. Ids come
        /// from the response header, the error is the response's ErrorCondition converted by
        /// TypeConversionUtil.ToError together with that header, and AdditionalResponse becomes the
        /// reason. Unlike CreateEpas, no ServiceId is set.
        /// </summary>
        internal static TransactionStatusFailureResult CreateFailureEpas(
            MessageHeader requestHeader,
            TransactionStatusRequest transactionStatusRequest,
            MessageHeader responseHeader,
            EpasTransactionStatusResponse transactionStatusResponse)
        {
            return new TransactionStatusFailureResult.Builder()
                .EcrId(responseHeader.SaleID)
                .TerminalId(responseHeader.POIID)
                .Error(TypeConversionUtil.ToError(transactionStatusResponse.Response.ErrorCondition, responseHeader))
                .AdditionalReason(transactionStatusResponse.Response.AdditionalResponse)
                .Build();
        }
        
        /// <summary>
        /// Nexo counterpart of CreateFailureEpas, with the same field mapping and no ServiceId.
        /// </summary>
        internal static TransactionStatusFailureResult CreateFailureNexo(
            MessageHeader requestHeader,
            TransactionStatusRequest transactionStatusRequest,
            MessageHeader responseHeader,
            NexoTransactionStatusResponse transactionStatusResponse)
        {
            return new TransactionStatusFailureResult.Builder()
                .EcrId(responseHeader.SaleID)
                .TerminalId(responseHeader.POIID)
                .Error(TypeConversionUtil.ToError(transactionStatusResponse.Response.ErrorCondition, responseHeader))
                .AdditionalReason(transactionStatusResponse.Response.AdditionalResponse)
                .Build();
        }

        /// <summary>
        /// Needs no response: the ECR id comes from the parameters, the terminal id and reason are
        /// passed in, and the error type is used as given rather than converted from an
        /// ErrorCondition.
        /// </summary>
        internal static TransactionStatusFailureResult CreateFailure(
            FailureErrorType errorType,
            TransactionStatusParameters parameters,
            string terminalId,
            string additionalReason)
        {
            return new TransactionStatusFailureResult.Builder()
                .EcrId(parameters.EcrId)
                .TerminalId(terminalId)
                .Error(errorType)
                .AdditionalReason(additionalReason)
                .Build();
        }
        
    }
}
