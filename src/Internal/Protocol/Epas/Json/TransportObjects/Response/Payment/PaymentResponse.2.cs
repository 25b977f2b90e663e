/*
 * Returns a payment's outcome: response status, sale data, POI identifiers, payment and loyalty
 * results, and any tokens or token responses.
 */
namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Response.Payment
{
    using Common;
    using Common.Token;

    internal class PaymentResponse
    {
        public Response Response;
        public SaleData SaleData;
        public POIData POIData;
        public PaymentResult PaymentResult;
        public LoyaltyResult[] LoyaltyResult;

        public _vf_Token[] _vf_Token;
        public _vf_TokenResponse[] _vf_TokenResponse;
    }
}
