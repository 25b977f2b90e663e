/*
 * Lists the transaction types a response in this namespace can report, numbered from zero in
 * declaration order.
 */
namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Response
{
    #region Usings

    using System.Diagnostics.CodeAnalysis;

    #endregion

    /// <summary>
    /// The transaction type enum.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1028:EnumStorageShouldBeInt32", Justification = "Reviewed. Suppression is OK here.")]
    internal enum TransactionType
    {
        /// <summary>
        /// Debit is 0 and the default, ReverseRebate is 17, and moving or inserting a member
        /// renumbers all that follow.
        /// </summary>
        Debit,
        Credit,
        ReverseDebit,
        ReverseCredit,
        OneTimeReservation,
        CompleteDeferred,
        FirstReservation,
        UpdateReservation,
        CompletedReservation,
        CashAdvance,
        Declined,
        Failed,
        Award,
        ReverseAward,
        Redemption,
        ReverseRedemption,
        Rebate,
        ReverseRebate,
    }
}
