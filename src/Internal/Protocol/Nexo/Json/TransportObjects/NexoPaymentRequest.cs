/*
 * Payment request body: sale data, the transaction with its amounts, payment data and optional
 * loyalty entries.
 */
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects;

namespace Ixdara.Vim.Internal.Protocol.Nexo.Json.TransportObjects
{
  internal class NexoPaymentRequest
  {
    public SaleData SaleData;

    public PaymentTransaction PaymentTransaction;

    public PaymentData PaymentData;

    public LoyaltyData[] LoyaltyData;
  }
}
