/*
 * Groups the requested amounts, any original transaction referenced, the payment conditions and
 * the sale items.
 */
namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Request.Payment
{
    internal class PaymentTransaction
    {
        public AmountsReq AmountsReq;
        public OriginalPOITransaction OriginalPOITransaction;
        public TransactionConditions TransactionConditions;
        public SaleItem[] SaleItem;
    }
}
