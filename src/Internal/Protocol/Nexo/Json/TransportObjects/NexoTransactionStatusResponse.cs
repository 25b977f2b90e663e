/*
 * Transaction status response: result, a reference to the message asked about, and the repeated
 * response itself.
 */
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects;

namespace Ixdara.Vim.Internal.Protocol.Nexo.Json.TransportObjects
{
  internal class NexoTransactionStatusResponse
  {
    public Response Response;

    public MessageReference MessageReference;

    public NexoRepeatedMessageResponse RepeatedMessageResponse;
  }
}
