/*
 * Types that make up payment and loyalty results: the amounts breakdown, currency conversion,
 * loyalty account, acquirer and result data, payment acquirer data and receipts. Every decimal is
 * nullable. An absent value parses as null and is left out when written, and a set value is
 * written as a raw invariant-culture number.
 */
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Common;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Request;

namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Response.Payment
{
    /// <summary>
    /// Each amount is optional. When none are returned, all five stay null.
    /// </summary>
    internal class AmountsResp
    {
        public decimal? AuthorizedAmount;
        public decimal? TotalRebatesAmount;
        public decimal? TotalFeesAmount;
        public decimal? CashBackAmount;
        public decimal? TipAmount;
    }

    internal class ConvertedAmount
    {
        public decimal? AmountValue;
        public string Currency;
        public decimal? ForeignAmount;
    }

    internal class CurrencyConversion
    {
        public ConvertedAmount ConvertedAmount;
        public string Declaration;
    }

    /// <summary>
    /// Used both in CardAcquisitionResponse's array and inside LoyaltyResult.
    /// </summary>
    internal class LoyaltyAccount
    {
        public LoyaltyData.LoyaltyAccountID LoyaltyAccountID;
        public string LoyaltyBrand;
    }

    internal class LoyaltyAcquirerData
    {
        public string LoyaltyAcquirerID; 
        public string ApprovalCode;
        /// <summary>
        /// Uses the same identification type that PaymentAcquirerData uses for
        /// AcquirerTransactionID.
        /// </summary>
        public TransactionIdentificationType LoyaltyTransactionID;
        public string HostReconciliationID;
    }

    internal class LoyaltyResult
    {
        public LoyaltyAccount LoyaltyAccount;
        public decimal? CurrentBalance;
        public LoyaltyAmount LoyaltyAmount;
        public LoyaltyAcquirerData LoyaltyAcquirerData;
        public Rebates Rebates;
    }

    internal class PaymentAcquirerData
    {
        public string AcquirerID;
        public string MerchantID;
        public string AcquirerPOIID;
        public TransactionIdentificationType AcquirerTransactionID;
        public string ApprovalCode;
        public string HostReconciliationID;
    }

    /// <summary>
    /// ReversalResponse returns these as an array, one for each document qualifier.
    /// </summary>
    internal class PaymentReceipt
    {
        public DocumentQualifier DocumentQualifier;
        public bool? IntegratedPrintFlag;
        public bool? RequiredSignatureFlag;
        public OutputContent OutputContent;
    }
}
