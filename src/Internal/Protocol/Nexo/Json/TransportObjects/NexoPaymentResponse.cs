/*
 * Payment response body: result Response, sale and POI data, payment result, loyalty results,
 * receipts and the vendor-specific token arrays.
 */
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects;

namespace Ixdara.Vim.Internal.Protocol.Nexo.Json.TransportObjects
{
  internal class NexoPaymentResponse
  {
    public Response Response;

    public SaleData SaleData;

    public POIData POIData;

    public NexoPaymentResult PaymentResult;

    public LoyaltyResult[] LoyaltyResult;

    public PaymentReceipt[] PaymentReceipt;

    public _vf_Token[] _vf_Token;

    public _vf_TokenResponse[] _vf_TokenResponse;
  }
}
