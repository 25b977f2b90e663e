/*
 * Payment instrument categories: card, cash or an alternative payment.
 */
namespace Ixdara.Vim.Api.Common.PaymentInstrumentData
{
    public enum PaymentInstrumentType
    {
        Card,
        Cash,
        AlternativePayment
    }
}
