/*
 * JSON transport classes for the account-operation part of a request. AccountOperationData holds a
 * required operation code and optional detail objects for partial payment, reversal, refund and
 * receipt printing. Each class uses opt-in serialization, so only fields marked with JsonProperty
 * are mapped. A Required.Always field must be present and non-null when JSON is read, or Json.NET
 * throws.
 */
using Newtonsoft.Json;

namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects
{
    [JsonObject(MemberSerialization.OptIn)]
    internal class AccountOperationData
    {
        /// <summary>
        /// Code of the account operation. It is the only mandatory member of this class.
        /// </summary>
        [JsonProperty(PropertyName = "AccountOperation", Required = Required.Always, ItemConverterType = typeof(EpasCodeTransportConverter<AccountOperation>))]
        public AccountOperation AccountOperation;

        /// <summary>
        /// The detail objects are left out of the written JSON when null, so only the ones that
        /// have been filled in appear.
        /// </summary>
        [JsonProperty(PropertyName = "PartialPaymentDetails", NullValueHandling = NullValueHandling.Ignore)]
        public PartialPaymentDetails PartialPaymentDetails;

        [JsonProperty(PropertyName = "ReversalDetails", NullValueHandling = NullValueHandling.Ignore)]
        public ReversalDetails ReversalDetails;

        [JsonProperty(PropertyName = "RefundDetails", NullValueHandling = NullValueHandling.Ignore)]
        public RefundDetails RefundDetails;

        [JsonProperty(PropertyName = "PrintReceiptDetails", NullValueHandling = NullValueHandling.Ignore)]
        public PrintReceiptDetails PrintReceiptDetails;
    }


    [JsonObject(MemberSerialization.OptIn)]
    internal class PartialPaymentDetails
    {
        /// <summary>
        /// Non-nullable decimal that must appear in incoming JSON. A new instance holds 0 until it
        /// is set.
        /// </summary>
        [JsonProperty(PropertyName = "RequestedAmount", Required = Required.Always)]
        public decimal RequestedAmount;

        /// <summary>
        /// This field has no per-property null handling, so a null array follows the serializer's
        /// default instead of being skipped like the detail objects above.
        /// </summary>
        [JsonProperty(PropertyName = "SaleItem")]
        public SaleItem[] SaleItem;
    }


    [JsonObject(MemberSerialization.OptIn)]
    internal class PrintReceiptDetails
    {
        /// <summary>
        /// Identifies the sale transaction whose receipt is to be printed. It is mandatory.
        /// </summary>
        [JsonProperty(PropertyName = "SaleTransactionID", Required = Required.Always)]
        public TransactionIdentificationType SaleTransactionID;

        [JsonProperty(PropertyName = "OriginalPOITransaction")]
        public OriginalPOITransaction OriginalPOITransaction;
    }


    [JsonObject(MemberSerialization.OptIn)]
    internal class RefundDetails
    {
        /// <summary>
        /// The reference to the original transaction is optional in the refund, reversal and
        /// print-receipt details alike.
        /// </summary>
        [JsonProperty(PropertyName = "OriginalPOITransaction")]
        public OriginalPOITransaction OriginalPOITransaction;

        /// <summary>
        /// Mandatory refund amount, held as decimal to keep exact currency values.
        /// </summary>
        [JsonProperty(PropertyName = "RequestedAmount", Required = Required.Always)]
        public decimal RequestedAmount;
    }


    [JsonObject(MemberSerialization.OptIn)]
    internal class ReversalDetails
    {
        [JsonProperty(PropertyName = "OriginalPOITransaction")]
        public OriginalPOITransaction OriginalPOITransaction;

        /// <summary>
        /// Mandatory amount to reverse. It is named ReversedAmount here, not RequestedAmount as in
        /// the refund details.
        /// </summary>
        [JsonProperty(PropertyName = "ReversedAmount", Required = Required.Always)]
        public decimal ReversedAmount;
    }
}
