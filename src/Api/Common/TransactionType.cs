/*
 * Five transaction kinds, with Purchase first and therefore the default.
 */
namespace Ixdara.Vim.Api.Common
{
    public enum TransactionType
    {
        Purchase,
        Refund,
        Reversal,
        OneTimeReservation,
        ReservationCompletion
    }
}
