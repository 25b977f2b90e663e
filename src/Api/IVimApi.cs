/*
 * Terminal operations, each pairing a parameters object with a result listener whose OnSuccess and
 * OnFailure take operation-specific result types. Every method returns void, so outcomes reach the
 * caller only through those listeners.
 */
using Ixdara.Vim.Api.Listeners;
using Ixdara.Vim.Api.Parameters;

namespace Ixdara.Vim.Api
{
    public interface IVimApi
    {
        void Login(LoginParameters loginParameters, ILoginResultListener resultListener);

        void Logout(LogoutParameters logoutParameters, ILogoutResultListener resultListener);

        /// <summary>
        /// StartTransaction, StartAdmin, StartReconciliation and the card info, reset context,
        /// balance and account calls take listeners that also handle input, display and print
        /// requests. Login, Logout, TransactionStatus, StartInput and StartTerminalPrint take
        /// listeners with only timeout and result callbacks.
        /// </summary>
        void StartTransaction(TransactionParameters transactionParameters, ITransactionResultListener resultListener);

        void StartAdmin(AdminParameters adminParameters, IAdminResultListener resultListener);

        void StartReconciliation(ReconciliationParameters reconciliationParameters, IReconciliationResultListener resultListener);

        /// <summary>
        /// Abort is the only operation that takes no result listener.
        /// </summary>
        void Abort(AbortParameters abortParameters);

        void TransactionStatus(TransactionStatusParameters transactionStatusParameters, ITransactionStatusResultListener resultListener);

        void StartInput(InputParameters inputParameters, IInputResultListener resultListener);

        void StartTerminalPrint(PrintParameters printParameters, IPrintResultListener resultListener);

        void GetCardInfo(CardInfoParameters cardInfoParameters, ICardInfoResultListener resultListener);

        void ResetContext(ResetContextParameters resetContextParameters, IResetContextResultListener resultListener);

        void StartBalanceInquiry(BalanceInquiryParameters balanceInquiryParameters, IBalanceInquiryResultListener resultListener);

        void StartAccountSelection(AccountSelectionParameters accountSelectionParameters, IAccountSelectionResultListener resultListener);

        void StartAccountOperationSelection(AccountOperationSelectionParameters accountOperationSelectionParameters, IAccountOperationSelectionResultListener resultListener);
    }
}
