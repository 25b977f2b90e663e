/*
 * Details of a completed payment. The nullable fields are left out of the JSON when unset, because
 * the converter ignores null values.
 */
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects;

namespace Ixdara.Vim.Internal.Protocol.Nexo.Json.TransportObjects
{
  internal class NexoPaymentResult
  {
    public PaymentType? PaymentType;

    public PaymentInstrumentData PaymentInstrumentData;

    public AmountsResp AmountsResp;

    public bool? MerchantOverrideFlag;

    public bool? OnlineFlag;

    public AuthenticationMethod[] AuthenticationMethod;

    public PaymentAcquirerData PaymentAcquirerData;
  }
}
