/*
 * Reversal request body. ReversedAmount is nullable, so an unset amount is left out of the JSON.
 */
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects;

namespace Ixdara.Vim.Internal.Protocol.Nexo.Json.TransportObjects
{
  internal class NexoReversalRequest
  {
    public SaleData SaleData;

    public OriginalPOITransaction OriginalPOITransaction;

    public decimal? ReversedAmount;

    public ReversalReason ReversalReason;
  }
}
