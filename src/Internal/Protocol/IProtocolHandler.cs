/*
 * Declares the operations a protocol layer offers: taking over a transport, registering an API
 * listener, setting up and tearing down, and starting each kind of request. Every method returns
 * void, so any result must reach the caller through the listener passed with the request. Abort is
 * the only request method that takes parameters without a result listener.
 */
using Ixdara.Vim.Api.Listeners;
using Ixdara.Vim.Api.Parameters;
using Ixdara.Vim.Internal.Transport;

namespace Ixdara.Vim.Internal.Protocol {
    internal interface IProtocolHandler {
        /// <summary>
        /// Takes an ITransportHandler, the same type that OnTerminalAccepted passes along with the
        /// terminal information.
        /// </summary>
        void HandoverTransport(ITransportHandler transportHandler);

        void SetApiListener(IVimApiListener apiListener);

        void Initialise();

        void UnInitialise();

        void Login(LoginParameters loginParameters, ILoginResultListener resultListener);

        void Logout(LogoutParameters logoutParameters, ILogoutResultListener resultListener);

        void StartTransaction(TransactionParameters transactionParameters, ITransactionResultListener resultListener);

        void StartAdmin(AdminParameters adminParameters, IAdminResultListener resultListener);

        void StartReconciliation(ReconciliationParameters reconciliationParameters, IReconciliationResultListener resultListener);

        void TransactionStatus(TransactionStatusParameters transactionStatusParameters,
			ITransactionStatusResultListener resultListener);

        void Abort(AbortParameters abortParameters);

        void StartInput(InputParameters inputParameters, IInputResultListener resultListener);

        void StartTerminalPrint(PrintParameters printParameters, IPrintResultListener resultListener);

        void GetCardInfo(CardInfoParameters cardInfoParameters, ICardInfoResultListener resultListener);

        void ResetContext(ResetContextParameters resetContextParameters, IResetContextResultListener resultListener);

        void StartBalanceInquiry(BalanceInquiryParameters balanceInquiryParameters, IBalanceInquiryResultListener resultListener);

        void StartAccountSelection(AccountSelectionParameters accountSelectionParameters, IAccountSelectionResultListener resultListener);

        void StartAccountOperationSelection(AccountOperationSelectionParameters accountOperationSelectionParameters, IAccountOperationSelectionResultListener resultListener);
    }

    
}
