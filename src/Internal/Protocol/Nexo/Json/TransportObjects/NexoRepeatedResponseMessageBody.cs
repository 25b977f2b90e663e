/*
 * Body of a repeated response: it holds a payment, reversal or card acquisition response.
 */
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects;

namespace Ixdara.Vim.Internal.Protocol.Nexo.Json.TransportObjects
{
  internal class NexoRepeatedResponseMessageBody
  {
    public NexoPaymentResponse PaymentResponse;

    public NexoReversalResponse ReversalResponse;

    public CardAcquisitionResponse CardAcquisitionResponse;
  }
}
