/*
 * Describes how to pay: payment type, split flag, a reference to a prior card acquisition and
 * instrument details, all optional.
 */
namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Request.Payment
{
    using Common;
    internal class PaymentData
    {
        public PaymentType? PaymentType;
        public bool? SplitPaymentFlag;
        public TransactionIdentificationType CardAcquisitionReference;
        public PaymentInstrumentData PaymentInstrumentData;
    }
}
