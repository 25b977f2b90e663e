/*
 * Contract for a protocol handler. It is given a transport and an API listener, has Initialise and
 * UnInitialise lifecycle calls, and starts each terminal operation from a parameter object plus a
 * result listener of the type matching that operation.
 */
namespace Ixdara.Vim.Internal.Protocol
{
    using Ixdara.Vim.Api.Listeners;
    using Ixdara.Vim.Api.Parameters;
    using Ixdara.Vim.Internal.Transport;

    internal interface IVimProtocolHandler
    {
        void SetTransportHandler(IVimTransportHandler transportHandler);

        IVimTransportHandler GetTransportHandler();

        void HandoverTransport(IVimTransportHandler transportHandler);

        void SetApiListener(IVimApiListener apiListener);

        void Initialise();

        /// <summary>
        /// Each operation's listener interface matches one of the session's Has checks, such as
        /// ILoginResultListener for Login.
        /// </summary>
        void Login(LoginParameters loginParameters, ILoginResultListener resultListener);

        void Logout(LogoutParameters logoutParameters, ILogoutResultListener resultListener);

        void StartTransaction(TransactionParameters transactionParameters, ITransactionResultListener result);

        void StartAdmin(AdminParameters adminParameters, IAdminResultListener resultListener);

        void StartReconciliation(ReconciliationParameters reconciliationParameters, IReconciliationResultListener resultListener);

        void TransactionStatus(TransactionStatusParameters transactionStatusParameters, ITransactionStatusResultListener result);

        /// <summary>
        /// Abort is the only operation here without a result listener.
        /// </summary>
        void Abort(AbortParameters abortParameters);

        /// <summary>
        /// StartInput takes an IInputResultListener, which VimEpasSession checks separately from
        /// IInputRequestListener.
        /// </summary>
        void StartInput(InputParameters inputParameters, IInputResultListener resultListener);

        void StartTerminalPrint(PrintParameters printParameters, IPrintResultListener resultListener);

        void GetCardInfo(CardInfoParameters cardInfoParameters, ICardInfoResultListener resultListener);

        void ResetContext(ResetContextParameters resetContextParameters, IResetContextResultListener resultListener);

        void StartBalanceInquiry(BalanceInquiryParameters balanceInquiryParameters, IBalanceInquiryResultListener resultListener);

        void StartAccountSelection(AccountSelectionParameters accountSelectionParameters, IAccountSelectionResultListener resultListener);

        void StartAccountOperationSelection(AccountOperationSelectionParameters accountOperationSelectionParameters, IAccountOperationSelectionResultListener resultListener);

        void UnInitialise();
    }
}
