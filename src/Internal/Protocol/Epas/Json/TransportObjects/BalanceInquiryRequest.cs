/*
 * Balance inquiry request body for a payment account, a loyalty account or both. Each of these can
 * refer to an earlier card acquisition through its transaction identification.
 */
namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects {
    class BalanceInquiryRequest {
        public PaymentAccountReq PaymentAccountReq;
        public LoyaltyAccountReq LoyaltyAccountReq;
    }

    internal class LoyaltyAccountReq {
        public TransactionIdentificationType CardAcquisitionReference;
        public LoyaltyAccountID LoyaltyAccountID;
    }

    internal class PaymentAccountReq {
        public AccountType AccountType;
        public TransactionIdentificationType CardAcquisitionReference;
        public PaymentInstrumentData PaymentInstrumentData;
    }
}
