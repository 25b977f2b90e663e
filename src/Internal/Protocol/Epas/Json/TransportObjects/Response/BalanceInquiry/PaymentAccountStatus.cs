/*
 * Reports a payment account's balance and currency, with instrument details and acquirer data from
 * the Payment namespace.
 */
namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Response.BalanceInquiry
{
    using Common;
    using Payment;

    internal class PaymentAccountStatus
    {
        public PaymentInstrumentData PaymentInstrumentData;
        public decimal? CurrentBalance;
        public string Currency;
        public PaymentAcquirerData PaymentAcquirerData;
    }
}
