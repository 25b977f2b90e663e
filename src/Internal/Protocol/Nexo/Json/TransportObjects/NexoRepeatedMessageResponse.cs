/*
 * A header together with the body of an earlier response that is being returned again.
 */
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects;

namespace Ixdara.Vim.Internal.Protocol.Nexo.Json.TransportObjects
{
  internal class NexoRepeatedMessageResponse
  {
    public MessageHeader MessageHeader;

    public NexoRepeatedResponseMessageBody RepeatedResponseMessageBody;
  }
}
