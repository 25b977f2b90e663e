/*
 * Turns a terminal's TransactionStatusResponse into a success or failure result for the session's
 * ITransactionStatusResultListener. Handle looks the listener up in the session and stops with an
 * error log if none is registered. Otherwise the response's Result code picks
 * TransactionStatusResultCreator.Create or CreateFailure, both given the request, the response and
 * their headers, and the result is logged and delivered on a new thread. A separate static entry
 * point builds a failure from request parameters and a terminal ID when there is no response to
 * parse, and it shares the failure log and notification with the response path.
 */
using NLog;
using System.Linq;
using Ixdara.Vim.Api.Listeners;
using Ixdara.Vim.Api.Parameters;
using Ixdara.Vim.Api.Proxy;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Common;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Request;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Response;
using Result = Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Response.Result;
using System.Threading;
using Ixdara.Vim.Internal.ResultCreators;
using Ixdara.Vim.Internal.Protocol.Epas;
using Ixdara.Vim.Api.Results;
using Ixdara.Vim.Api.Common;

namespace Ixdara.Vim.Internal.Protocol.Epas.Handlers.Response
{
    /// <summary>
    /// Receives responses to TransactionStatusRequest from a terminal to ECR over EPAS session
    /// </summary>
    internal class TransactionStatusResponseHandler
    {
        /// <summary>
        /// Logger name is the full type name returned by Type.ToString.
        /// </summary>
        private static readonly Logger logger = LogManager.GetLogger(typeof(TransactionStatusResponseHandler).ToString());
        /// <summary>
        /// Only used to look up the result listener; results are not sent back over the session.
        /// </summary>
        private readonly EpasSession session;

        public TransactionStatusResponseHandler(EpasSession epasSession)
        {
            this.session = epasSession;
        }

        /// <summary>
        /// Handles response to TransactionStatusRequest from a terminal to ECR over EPAS session
        /// </summary>
        /// <param name="requestHeader">message header</param>
        /// <param name="transactionStatusRequest">the request</param>
        /// <param name="responseHeader">the response message header</param>
        /// <param name="transactionStatusResponse">the response</param>
        public void Handle(MessageHeader requestHeader, TransactionStatusRequest transactionStatusRequest, MessageHeader responseHeader, TransactionStatusResponse transactionStatusResponse)
        {
            // Without a listener the response is dropped after logging, and the IDs logged come
            // from the response header.
            if (!HasTransactionStatusResultListener())
            {
                logger.Error("TerminalId:{0} EcrId:{1} Unable to notify ECR about received TransactionStatusResponse. No TransactionStatusResultListener available", responseHeader.POIID, responseHeader.SaleID);
                return;
            }

            // Fetched once here and passed down, so the branches below do not look it up again.
            var listener = GetTransactionStatusResultListener();

            HandleTransactionStatus(listener, requestHeader, transactionStatusRequest, responseHeader, transactionStatusResponse);
        }

        private bool HasTransactionStatusResultListener()
        {
            return session.HasListener<ITransactionStatusResultListener>();
        }

        private ITransactionStatusResultListener GetTransactionStatusResultListener()
        {
            return session.GetListener<ITransactionStatusResultListener>();
        }

        /// <summary>
        /// Handles transaction status response for given transactionStatusRequest, if there was successful response. 
        /// Parses transaction status result and calls listener after.
        /// </summary>
        /// <param name="listener"> for result</param>
        /// <param name="requestHeader">message header</param>
        /// <param name="transactionStatusRequest">the transaction status request</param>
        /// <param name="responseHeader">the response message header</param>
        /// <param name="transactionStatusResponse">the response</param>
        private void HandleTransactionStatus(ITransactionStatusResultListener listener, MessageHeader requestHeader, TransactionStatusRequest transactionStatusRequest, MessageHeader responseHeader, TransactionStatusResponse transactionStatusResponse)
        {
            // Only Response.Result decides the path; the creator reads the rest of the response
            // afterwards.
            Result responseResultCode = transactionStatusResponse.Response.Result;

            switch (responseResultCode)
            {
                // Success and Failure both pass the request, the response and both headers to the
                // creator; only the creator method and the listener callback differ.
                case Result.Success:
                    TransactionStatusResult transactionStatusResult = BuildTransactionStatusResult(requestHeader, transactionStatusRequest, responseHeader, transactionStatusResponse);
                    LogTransactionStatusResult(transactionStatusResult);
                    NotifySuccessToListenerOnNewThread(listener, transactionStatusResult);
                    break;
                case Result.Failure:
                    TransactionStatusFailureResult transactionStatusFailure = BuildTransactionStatusFailure(requestHeader, transactionStatusRequest, responseHeader, transactionStatusResponse);
                    LogTransactionStatusFailureResult(transactionStatusFailure);
                    NotifyFailureToListenerOnNewThread(listener, transactionStatusFailure);
                    break;
                // Any other result code is logged as unhandled, and the listener receives neither
                // OnSuccess nor OnFailure for this request.
                default:
                    logger.Error("TerminalId:{0} EcrId:{1} Unhandled TransactionStatusResponse result:{2}", responseHeader.POIID, responseHeader.SaleID, transactionStatusResponse.Response.Result);
                    break;
            }
        }

        private TransactionStatusResult BuildTransactionStatusResult(MessageHeader requestHeader, TransactionStatusRequest transactionStatusRequest, MessageHeader responseHeader, TransactionStatusResponse transactionStatusResponse)
        {
            // The transport-to-API mapping is done entirely by TransactionStatusResultCreator;
            // this class adds no fields of its own.
            return TransactionStatusResultCreator.Create(requestHeader, transactionStatusRequest, responseHeader, transactionStatusResponse);
        }

        private TransactionStatusFailureResult BuildTransactionStatusFailure(MessageHeader requestHeader, TransactionStatusRequest transactionStatusRequest, MessageHeader responseHeader, TransactionStatusResponse transactionStatusResponse)
        {
            return TransactionStatusResultCreator.CreateFailure(requestHeader, transactionStatusRequest, responseHeader, transactionStatusResponse);
        }

        private void LogTransactionStatusResult(TransactionStatusResult result)
        {
            logger.Info("TerminalId:{0} EcrId:{1} TransactionStatus success: {2}", result.TerminalId, result.EcrId, result);
        }

        /// <summary>
        /// Static, like NotifyFailureToListenerOnNewThread, because the static NotifyFailureResult
        /// calls it and a static method can only reach static members.
        /// </summary>
        private static void LogTransactionStatusFailureResult(TransactionStatusFailureResult result)
        {
            // Failures are logged at Info, not Error, on both the response path and the parameter
            // path.
            logger.Info("TerminalId:{0} EcrId:{1} Transaction status failure: {2}", result.TerminalId, result.EcrId, result);
        }

        /// <summary>
        /// Create a failure status and sends it to listener on a new thread.
        /// </summary>
        /// <param name="param">that was used for transaction status request</param>
        /// <param name="terminalId">poiid</param>
        /// <param name="listener">listener for transaction, must not be null</param>
        /// <param name="errorType">error that occurred</param>
        /// <param name="additionalReason">additional reason for failure</param>
        internal static void NotifyFailureResult(TransactionStatusParameters param, string terminalId, ITransactionStatusResultListener listener, FailureErrorType errorType, string additionalReason)
        {
            // This overload works from the error type, the original parameters and the terminal ID
            // rather than from a response, and no check for the listener's presence is done here.
            TransactionStatusFailureResult result = TransactionStatusResultCreator.CreateFailure(errorType, param, terminalId, additionalReason);
            LogTransactionStatusFailureResult(result);
            NotifyFailureToListenerOnNewThread(listener, result);
        }

        private void NotifySuccessToListenerOnNewThread(ITransactionStatusResultListener listener, TransactionStatusResult transactionStatusResult)
        {
            // Delivered on a new thread so the caller is not blocked by the listener; the order
            // relative to other notifications is not fixed.
            new Thread(() => { listener.OnSuccess(transactionStatusResult); }).Start();
        }

        private static void NotifyFailureToListenerOnNewThread(ITransactionStatusResultListener listener, TransactionStatusFailureResult transactionStatusFailure)
        {
            // Shared by the response path and NotifyFailureResult, so both kinds of failure reach
            // the listener the same way.
            new Thread(() => { listener.OnFailure(transactionStatusFailure); }).Start();
        }
    }
}
