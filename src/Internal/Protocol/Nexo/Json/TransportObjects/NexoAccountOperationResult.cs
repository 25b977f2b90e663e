/*
 * Pairs one account operation with the payment or reversal response produced for it.
 */
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects;

namespace Ixdara.Vim.Internal.Protocol.Nexo.Json.TransportObjects
{
  internal class NexoAccountOperationResult
  {
    public AccountOperation AccountOperation;

    public NexoPaymentResponse PaymentResponse;

    public NexoReversalResponse ReversalResponse;
  }
}
