/*
 * Details a payment's result, covering the instrument, amounts, currency conversions, signature,
 * allowed products, acquirer data, receipts, payment type, language, online status and
 * authentication method.
 */
namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Response.Payment
{
    using Request.Payment;
    using Common;
    internal class PaymentResult
    {
        public PaymentInstrumentData PaymentInstrumentData;
        public AmountsResp AmountsResp;
        public CurrencyConversion[] CurrencyConversion;
        public CapturedSignature CapturedSignature;
        public byte[] ProtectedSignature;
        public string[] AllowedProduct;
        public PaymentAcquirerData PaymentAcquirerData;
        public PaymentReceipt[] PaymentReceipt;
        /// <summary>
        /// Qualified to pick the Request.Payment PaymentType rather than Common's enum of the same
        /// name.
        /// </summary>
        public Request.Payment.PaymentType? PaymentType;
        public bool? MerchantOverrideFlag;
        public string CustomerLanguage;
        /// <summary>
        /// A nullable bool here, not the Common OnlineFlag enum.
        /// </summary>
        public bool? OnlineFlag;
        public AuthenticationMethod? AuthenticationMethod;
    }
}
