/*
 * Acts as the public entry point behind IVimApi. Each operation checks its arguments for null,
 * writes one Info log line with the terminal id and the caller's EcrId, and then passes the same
 * arguments unchanged to the protocol handler. None of the methods return a result. Outcomes reach
 * the caller through the listener object that is passed along. Instances share a static logger,
 * and each instance keeps the protocol handler and terminal information it was built with. Within
 * every operation the order is fixed: check, then log, then forward.
 */
using NLog;
using System;
using Ixdara.Vim.Api;
using Ixdara.Vim.Api.TerminalInformation;
using Ixdara.Vim.Internal.Protocol;

namespace Ixdara.Vim.Internal
{
    internal class VimApiImpl : IVimApi
    {
        /// <summary>
        /// One logger is shared by all instances. It is named after the full type name, so the log
        /// configuration can filter on that name.
        /// </summary>
        private static readonly Logger logger = LogManager.GetLogger(typeof(VimApiImpl).ToString());
        /// <summary>
        /// Receives every forwarded call. The constructor does not check it for null, so a null
        /// handler only fails on the first forwarded operation, after that operation has already
        /// been logged.
        /// </summary>
        private readonly IProtocolHandler protocolHandler;
        /// <summary>
        /// Only TerminalId is read from this object, and it is read again on every log call rather
        /// than copied at construction.
        /// </summary>
        private readonly TerminalInformation terminalInformation;

        /// <summary>
        /// Stores both references exactly as given, with no validation or copying.
        /// </summary>
        internal VimApiImpl(IProtocolHandler protocolHandler, TerminalInformation terminalInformation)
        {
            this.protocolHandler = protocolHandler;
            this.terminalInformation = terminalInformation;
        }

        public void Login(Api.Parameters.LoginParameters loginParameters, Api.Listeners.ILoginResultListener resultListener)
        {
            // The null check must come before logging, because the log helpers read param.EcrId. A
            // null parameter object would otherwise fail with a NullReferenceException inside the
            // logging call instead of an ArgumentNullException.
            NullCheck(loginParameters, resultListener);
            // Logging happens before forwarding, so the request is recorded even if the protocol
            // handler then throws.
            LogLoginParameters(loginParameters);
            // The method returns once the handler call returns. Any login result is delivered
            // through resultListener, not through this method.
            protocolHandler.Login(loginParameters, resultListener);
        }

        public void Logout(Api.Parameters.LogoutParameters logoutParameters, Api.Listeners.ILogoutResultListener resultListener)
        {
            NullCheck(logoutParameters, resultListener);
            LogLogoutParameters(logoutParameters);
            protocolHandler.Logout(logoutParameters, resultListener);
        }

        public void StartTransaction(Api.Parameters.TransactionParameters transactionParameters, Api.Listeners.ITransactionResultListener resultListener)
        {
            NullCheck(transactionParameters, resultListener);
            LogTransactionParameters(transactionParameters);
            protocolHandler.StartTransaction(transactionParameters, resultListener);
        }

        public void StartAdmin(Api.Parameters.AdminParameters adminParameters, Api.Listeners.IAdminResultListener resultListener)
        {
            NullCheck(adminParameters, resultListener);
            LogAdminParameters(adminParameters);
            protocolHandler.StartAdmin(adminParameters, resultListener);
        }

        public void StartReconciliation(Api.Parameters.ReconciliationParameters reconciliationParameters, Api.Listeners.IReconciliationResultListener resultListener)
        {
            NullCheck(reconciliationParameters, resultListener);
            LogReconciliationParameters(reconciliationParameters);
            protocolHandler.StartReconciliation(reconciliationParameters, resultListener);
        }

        /// <summary>
        /// Abort is the one operation that takes no listener, so it uses the single-argument
        /// NullCheck overload. No completion is reported back through this API.
        /// </summary>
        public void Abort(Api.Parameters.AbortParameters abortParameters)
        {
            NullCheck(abortParameters);
            LogAbortParameters(abortParameters);
            protocolHandler.Abort(abortParameters);
        }

        public void TransactionStatus(Api.Parameters.TransactionStatusParameters transactionStatusParameters, Api.Listeners.ITransactionStatusResultListener resultListener)
        {
            NullCheck(transactionStatusParameters, resultListener);
            LogTransactionStatusParameters(transactionStatusParameters);
            protocolHandler.TransactionStatus(transactionStatusParameters, resultListener);
        }

        public void StartInput(Api.Parameters.InputParameters inputParameters, Api.Listeners.IInputResultListener resultListener)
        {
            NullCheck(inputParameters, resultListener);
            LogInputParameters(inputParameters);
            protocolHandler.StartInput(inputParameters, resultListener);
        }

        public void StartTerminalPrint(Api.Parameters.PrintParameters printParameters, Api.Listeners.IPrintResultListener resultListener)
        {
            NullCheck(printParameters, resultListener);
            LogStartPrintParameters(printParameters);
            protocolHandler.StartTerminalPrint(printParameters, resultListener);
        }

        public void GetCardInfo(Api.Parameters.CardInfoParameters cardInfoParameters, Api.Listeners.ICardInfoResultListener resultListener)
        {
            NullCheck(cardInfoParameters, resultListener);
            LogCardInfoParameters(cardInfoParameters);
            protocolHandler.GetCardInfo(cardInfoParameters, resultListener);
        }

        public void ResetContext(Api.Parameters.ResetContextParameters resetContextParameters, Api.Listeners.IResetContextResultListener resultListener)
        {
            NullCheck(resetContextParameters, resultListener);
            LogResetContextParameters(resetContextParameters);
            protocolHandler.ResetContext(resetContextParameters, resultListener);
        }

        public void StartBalanceInquiry(Api.Parameters.BalanceInquiryParameters balanceInquiryParameters, Api.Listeners.IBalanceInquiryResultListener resultListener)
        {
            NullCheck(balanceInquiryParameters, resultListener);
            LogBalanceInquiryParameters(balanceInquiryParameters);
            protocolHandler.StartBalanceInquiry(balanceInquiryParameters, resultListener);
        }

        public void StartAccountSelection(Api.Parameters.AccountSelectionParameters accountSelectionParameters, Api.Listeners.IAccountSelectionResultListener resultListener)
        {
            NullCheck(accountSelectionParameters, resultListener);
            LogAccountSelectionParameters(accountSelectionParameters);
            protocolHandler.StartAccountSelection(accountSelectionParameters, resultListener);
        }

        public void StartAccountOperationSelection(Api.Parameters.AccountOperationSelectionParameters accountOperationSelectionParameters, Api.Listeners.IAccountOperationSelectionResultListener resultListener)
        {
            NullCheck(accountOperationSelectionParameters, resultListener);
            LogAccountOperationSelectionParameters(accountOperationSelectionParameters);
            protocolHandler.StartAccountOperationSelection(accountOperationSelectionParameters, resultListener);
        }

        /// <summary>
        /// Each Log helper writes a single Info line with the same leading fields: terminal id,
        /// EcrId and an action label, followed by the parameter object itself. How that object
        /// appears in the log depends on how NLog renders its type.
        /// </summary>
        private void LogLoginParameters(Api.Parameters.LoginParameters param)
        {
            logger.Info("TerminalId: {0}, EcrId: {1}, Start login: {2}", GetTerminalId(), param.EcrId, param);
        }

        private void LogLogoutParameters(Api.Parameters.LogoutParameters param)
        {
            logger.Info("TerminalId: {0}, EcrId: {1}, Start logout: {2}", GetTerminalId(), param.EcrId, param);
        }

        private void LogTransactionParameters(Api.Parameters.TransactionParameters param)
        {
            // Unlike the other helpers, this line also writes TransactionType before the full
            // object. For example, it could read "Start <type> transaction", so the kind of
            // transaction can be seen without reading the object's rendering.
            logger.Info("TerminalId: {0}, EcrId: {1}, Start {2} transaction: {3}", GetTerminalId(), param.EcrId, param.TransactionType, param);
        }

        private void LogAdminParameters(Api.Parameters.AdminParameters param)
        {
            logger.Info("TerminalId: {0}, EcrId: {1}, Start admin: {2}", GetTerminalId(), param.EcrId, param);
        }

        private void LogReconciliationParameters(Api.Parameters.ReconciliationParameters param)
        {
            logger.Info("TerminalId: {0}, EcrId: {1}, Start reconciliation: {2}", GetTerminalId(), param.EcrId, param);
        }

        private void LogAbortParameters(Api.Parameters.AbortParameters param)
        {
            logger.Info("TerminalId: {0}, EcrId: {1}, Start abort: {2}", GetTerminalId(), param.EcrId, param);
        }

        private void LogTransactionStatusParameters(Api.Parameters.TransactionStatusParameters param)
        {
            logger.Info("TerminalId: {0}, EcrId: {1}, Start transaction status: {2}", GetTerminalId(), param.EcrId, param);
        }

        private void LogInputParameters(Api.Parameters.InputParameters param)
        {
            logger.Info("TerminalId: {0}, EcrId: {1}, Start input: {2}", GetTerminalId(), param.EcrId, param);
        }

        private void LogStartPrintParameters(Api.Parameters.PrintParameters param)
        {
            logger.Info("TerminalId: {0}, EcrId: {1}, Start terminal print: {2}", GetTerminalId(), param.EcrId, param);
        }

        /// <summary>
        /// This label reads "Get card info" rather than the "Start ..." form most other helpers
        /// use. Keep this in mind when searching logs by label.
        /// </summary>
        private void LogCardInfoParameters(Api.Parameters.CardInfoParameters param)
        {
            logger.Info("TerminalId: {0}, EcrId: {1}, Get card info: {2}", GetTerminalId(), param.EcrId, param);
        }

        private void LogResetContextParameters(Api.Parameters.ResetContextParameters param)
        {
            // This label is "Reset context", again without the "Start" prefix.
            logger.Info("TerminalId: {0}, EcrId: {1}, Reset context: {2}", GetTerminalId(), param.EcrId, param);
        }

        private void LogBalanceInquiryParameters(Api.Parameters.BalanceInquiryParameters param)
        {
            logger.Info("TerminalId: {0}, EcrId: {1}, Start balance inquiry: {2}", GetTerminalId(), param.EcrId, param);
        }

        private void LogAccountSelectionParameters(Api.Parameters.AccountSelectionParameters param)
        {
            logger.Info("TerminalId: {0}, EcrId: {1}, Start account selection: {2}", GetTerminalId(), param.EcrId, param);
        }

        private void LogAccountOperationSelectionParameters(Api.Parameters.AccountOperationSelectionParameters param)
        {
            logger.Info("TerminalId: {0}, EcrId: {1}, Start account operation selection: {2}", GetTerminalId(), param.EcrId, param);
        }

        /// <summary>
        /// Reads the id from terminalInformation at call time. If terminalInformation is null, this
        /// throws during logging, before the operation reaches the protocol handler.
        /// </summary>
        private string GetTerminalId()
        {
            return terminalInformation.TerminalId;
        }

        /// <summary>
        /// Used only by Abort.
        /// </summary>
        private void NullCheck(object parameters)
        {
            if (parameters == null)
            {
                // The exception's parameter name is always the literal "parameters", whatever the
                // caller's argument was called. For example, a null loginParameters in Login is
                // reported as ParamName "parameters", not "loginParameters".
                throw new ArgumentNullException("parameters", "Parameter object is null.");
            }
        }

        /// <summary>
        /// Checks the parameter object first. When both arguments are null, the exception names
        /// "parameters", and a null listener is reported only when the parameter object is
        /// non-null.
        /// </summary>
        private void NullCheck(object parameters, object resultListener)
        {
            if (parameters == null)
            {
                throw new ArgumentNullException("parameters", "Parameter object is null.");
            }

            if (resultListener == null)
            {
                // The parameter name is the literal "resultListener" for every operation, so the
                // exception alone does not show which API method was called. The preceding log
                // line cannot help either, because logging happens only after this check passes.
                throw new ArgumentNullException("resultListener", "ResultListener object is null.");
            }
        }
    }
}
