/*
 * Identifies a payment account for a balance inquiry; AccountType reads as Default, its first
 * member, when unassigned.
 */
namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Request.BalanceInquiry {
    using Common;
    internal class PaymentAccountReq {
        public AccountType AccountType;
        public TransactionIdentificationType CardAcquisitionReference;
        public PaymentInstrumentData PaymentInstrumentData;
    }
}
