/*
 * Converts an admin response from the terminal into an AdminResult or AdminFailureResult for the
 * IAdminResultListener held by the EpasSession. Handle checks for the listener and switches on the
 * response's Result. AdminResultCreator builds the outcome, which is logged and then passed to the
 * listener on a newly started thread. NotifyFailureResult offers a static path for failures
 * created from AdminParameters rather than from a response.
 */
using System.Threading;
using NLog;
using Ixdara.Vim.Api.Common;
using Ixdara.Vim.Api.Listeners;
using Ixdara.Vim.Api.Parameters;
using Ixdara.Vim.Api.Results;
using Ixdara.Vim.Internal.Protocol.Epas.Json;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Common;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Request;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Response;
using Ixdara.Vim.Internal.ResultCreators;

namespace Ixdara.Vim.Internal.Protocol.Epas.Handlers.Response
{
    internal class AdminResponseHandler
    {
        /// <summary>
        /// Keyed by the full type name, since Type.ToString includes the namespace.
        /// </summary>
        private static readonly Logger logger = LogManager.GetLogger(typeof(AdminResponseHandler).ToString());
        private readonly EpasSession epasSession;

        public AdminResponseHandler(EpasSession epasSession)
        {
            this.epasSession = epasSession;
        }

        public void Handle(MessageHeader requestHeader, AdminRequest adminRequest,
                               MessageHeader responseHeader, AdminResponse adminResponse)
        {
            // A response that arrives with no admin listener registered is logged as an error and
            // not delivered.
            if (!HasAdminResultListener())
            {
                logger.Error("TerminalId:{0} EcrId:{1} Unable to notify ECR about received AdminResponse. No AdminResultListener available",
                        responseHeader.POIID, responseHeader.SaleID);
                return;
            }
            var listener = GetAdminResultListener();
            HandleAdmin(listener, requestHeader, adminRequest, responseHeader, adminResponse);
        }


        private bool HasAdminResultListener()
        {
            return epasSession.HasListener<IAdminResultListener>();
        }

        private IAdminResultListener GetAdminResultListener()
        {
            return epasSession.GetListener<IAdminResultListener>();
        }

        private void HandleAdmin(
                IAdminResultListener listener,
                MessageHeader requestHeader, AdminRequest adminRequest,
                MessageHeader responseHeader, AdminResponse adminResponse)
        {
            // Only Success and Failure lead to a callback. Any other value is logged in the
            // default branch, and the listener hears nothing for that request.
            Result result = adminResponse.Response.Result;
            switch (result)
            {

                case Result.Success:
                    AdminResult adminResult = BuildSuccessResult(requestHeader, adminRequest, responseHeader, adminResponse);
                    // The log entry is written before the callback thread starts, so it exists
                    // regardless of what the listener does.
                    LogAdminResult(adminResult);
                    NotifySuccessToListenerOnNewThread(listener, adminResult);
                    break;

                case Result.Failure:
                    AdminFailureResult adminFailureResult = BuildAdminFailureResult(requestHeader, adminRequest, responseHeader, adminResponse);
                    LogAdminFailureResult(adminFailureResult);
                    NotifyFailureToListenerOnNewThread(listener, adminFailureResult);
                    break;

                default:
                    logger.Error("TerminalId:{0} EcrId:{1} Unhandled AdminResponse result:{2}",
                            responseHeader.POIID,
                            responseHeader.SaleID,
                            adminResponse.Response.Result);
                    break;
            }
        }

        private AdminResult BuildSuccessResult(MessageHeader requestHeader, AdminRequest adminRequest,
                                                         MessageHeader responseHeader, AdminResponse adminResponse)
        {
            // Forwards the request and response pair unchanged to AdminResultCreator.
            return AdminResultCreator.Create(requestHeader, adminRequest, responseHeader, adminResponse);
        }

        private AdminFailureResult BuildAdminFailureResult(MessageHeader requestHeader, AdminRequest adminRequest,
                                                                     MessageHeader responseHeader, AdminResponse adminResponse)
        {
            return AdminResultCreator.CreateFailure(requestHeader, adminRequest, responseHeader, adminResponse);
        }

        private void LogAdminResult(AdminResult result)
        {
            logger.Info("TerminalId:{0} EcrId:{1} Admin success: {2}", result.TerminalId, result.EcrId, result);
        }

        /// <summary>
        /// Static so that the static NotifyFailureResult can log through it without an instance.
        /// </summary>
        private static void LogAdminFailureResult(AdminFailureResult result)
        {
            logger.Info("TerminalId:{0} EcrId:{1} Admin failure: {2}", result.TerminalId, result.EcrId, result);
        }
        /// <summary>
        /// Reports a failure built from the caller's AdminParameters, terminal id, error type and
        /// reason. The caller passes the listener in directly, so no handler or session is
        /// required.
        /// </summary>
        internal static void NotifyFailureResult(AdminParameters param, string terminalId,
                IAdminResultListener listener, FailureErrorType errorType, string additionalReason)
        {
            AdminFailureResult failureResult =
                    AdminResultCreator.CreateFailure(errorType, param, terminalId, additionalReason);
            LogAdminFailureResult(failureResult);
            NotifyFailureToListenerOnNewThread(listener, failureResult);
        }
        private void NotifySuccessToListenerOnNewThread(IAdminResultListener listener, AdminResult result)
        {
            // A separate foreground thread per callback decouples the listener from Handle.
            // Concurrent callbacks may run in any order, and a listener exception is raised on
            // that thread, not in Handle.
            Thread t = new Thread(() => listener.OnSuccess(result));
            t.Start();
        }
        private static void NotifyFailureToListenerOnNewThread(IAdminResultListener listener, AdminFailureResult result)
        {
            // Uses the same threading model as the success path. It is static so that
            // NotifyFailureResult can use it.
            Thread t = new Thread(() => listener.OnFailure(result));
            t.Start();
        }

    }
    
}
