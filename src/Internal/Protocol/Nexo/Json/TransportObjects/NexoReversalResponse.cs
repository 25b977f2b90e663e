/*
 * Reversal response body: result, POI data, reversed amount, receipts and vendor-specific acquirer
 * data.
 */
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects;

namespace Ixdara.Vim.Internal.Protocol.Nexo.Json.TransportObjects
{
  internal class NexoReversalResponse
  {
    public Response Response;

    public POIData POIData;

    public decimal? ReversedAmount;

    public PaymentReceipt[] PaymentReceipt;

    public _vf_ReversalAcquirerData _vf_ReversalAcquirerData;
  }
}
