/*
 * Delivers the outcome of an admin request to the session's admin listener. Handle checks that a
 * listener is registered and ends the service dialogue in every case. It then builds an
 * AdminResult or AdminFailureResult with AdminResultCreator, depending on the response's Result.
 * NotifyFailureResult reports a failure built from AdminParameters when no response is available.
 * Results are logged at Info level and passed to the listener on a new thread.
 */
using System.Threading;
using NLog;
using Ixdara.Vim.Api.Common;
using Ixdara.Vim.Api.Listeners;
using Ixdara.Vim.Api.Parameters;
using Ixdara.Vim.Api.Results;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects;
using Ixdara.Vim.Internal.ResultCreators;

namespace Ixdara.Vim.Internal.Protocol.Handlers.Response
{
    internal static class AdminResponseHandler
    {
        /// <summary>
        /// Logger for this class. Both the missing-listener error and the unhandled-result error
        /// identify the exchange by the response header's POIID and SaleID.
        /// </summary>
        private static readonly Logger logger = LogManager.GetLogger(typeof(AdminResponseHandler).ToString());

        public static void Handle(ISession session, MessageHeader requestHeader, AdminRequest adminRequest, MessageHeader responseHeader, AdminResponse adminResponse)
        {
            // The dialogue is ended on this early-return path too, so a response with no listener
            // still closes the dialogue.
            if (!HasAdminResultListener(session))
            {
                logger.Error("TerminalId: {0}, EcrId: {1}, Unable to notify ECR about received AdminResponse. No AdminResultListener available", responseHeader.POIID, responseHeader.SaleID);
                session.EndServiceDialogue();
                return;
            }

            // Ending the dialogue comes after the listener lookup and before HandleAdmin, so it
            // does not depend on whether the result can be built.
            IAdminResultListener listener = GetAdminResultListener(session);
            session.EndServiceDialogue();

            HandleAdmin(requestHeader, adminRequest, responseHeader, adminResponse, listener);
        }

        private static bool HasAdminResultListener(ISession session)
        {
            return session.HasListener<IAdminResultListener>();
        }

        private static IAdminResultListener GetAdminResultListener(ISession session)
        {
            return session.GetListener<IAdminResultListener>();
        }

        private static void HandleAdmin(MessageHeader requestHeader, AdminRequest adminRequest, MessageHeader responseHeader, AdminResponse adminResponse, IAdminResultListener listener)
        {
            // A Result outside Success and Failure produces only an error log entry and no
            // callback.
            switch (adminResponse.Response.Result)
            {
                case Result.Success:
                    AdminResult adminResult = BuildSuccessResult(requestHeader, adminRequest, responseHeader, adminResponse);
                    LogAdminResult(adminResult);

                    NotifySuccessOnNewThread(listener, adminResult);
                    break;
                case Result.Failure:
                    AdminFailureResult adminFailureResult = BuildAdminFailureResult(requestHeader, adminRequest, responseHeader, adminResponse);
                    LogAdminFailureResult(adminFailureResult);

                    NotifyFailureOnNewThread(listener, adminFailureResult);
                    break;
                default:
                    logger.Error("TerminalId: {0}, EcrId: {1}, Unhandled AdminResponse result: '{2}'", responseHeader.POIID, responseHeader.SaleID, adminResponse.Response.Result);
                    break;
            }
        }

        private static AdminResult BuildSuccessResult(MessageHeader requestHeader, AdminRequest adminRequest, MessageHeader responseHeader, AdminResponse adminResponse)
        {
            return AdminResultCreator.Create(requestHeader, adminRequest, responseHeader, adminResponse);
        }

        private static AdminFailureResult BuildAdminFailureResult(MessageHeader requestHeader, AdminRequest adminRequest, MessageHeader responseHeader, AdminResponse adminResponse)
        {
            return AdminResultCreator.CreateFailure(requestHeader, adminRequest, responseHeader, adminResponse);
        }

        private static void LogAdminResult(AdminResult result)
        {
            logger.Info("TerminalId: {0}, EcrId: {1}, Admin success: {2}", result.TerminalId, result.EcrId, result);
        }

        private static void LogAdminFailureResult(AdminFailureResult result)
        {
            logger.Info("TerminalId: {0}, EcrId: {1}, Admin failure: {2}", result.TerminalId, result.EcrId, result);
        }

        /// <summary>
        /// Used where a failure must be reported from request parameters alone; the session and any
        /// response are not involved.
        /// </summary>
        internal static void NotifyFailureResult(AdminParameters param, string terminalId, IAdminResultListener listener, FailureErrorType errorType, string additionalReason)
        {
            AdminFailureResult adminFailureResult = AdminResultCreator.CreateFailure(errorType, param, terminalId, additionalReason);
            LogAdminFailureResult(adminFailureResult);

            NotifyFailureOnNewThread(listener, adminFailureResult);
        }

        private static void NotifySuccessOnNewThread(IAdminResultListener listener, AdminResult result)
        {
            // The callback is started on a separate thread and this method returns at once, with
            // no wait for the listener to finish.
            new Thread(() => listener.OnSuccess(result)).Start();
        }

        private static void NotifyFailureOnNewThread(IAdminResultListener listener, AdminFailureResult result)
        {
            new Thread(() => listener.OnFailure(result)).Start();
        }
    }
}
