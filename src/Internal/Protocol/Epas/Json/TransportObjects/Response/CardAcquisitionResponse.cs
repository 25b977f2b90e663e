/*
 * Body for the CardAcquisition category, which the envelope requires to be non-null under that
 * header. It carries the result, sale and POI data, the accepted brands, instrument data, loyalty
 * accounts and token arrays.
 */
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Common;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Response.Payment;
using static Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Common.Token;

namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Response
{
    internal class CardAcquisitionResponse
    {
        public Response Response;
        public SaleData SaleData;
        public POIData POIData;
        public string[] PaymentBrand;
        public PaymentInstrumentData PaymentInstrumentData;
        public LoyaltyAccount[] LoyaltyAccount;
        /// <summary>
        /// The _vf_Token and _vf_TokenResponse types come from the static import of Common.Token.
        /// </summary>
        public _vf_Token[] _vf_Token;
        public _vf_TokenResponse[] _vf_TokenResponse;
    }
}
