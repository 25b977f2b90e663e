/*
 * Login response body: the result Response and the POI's system data.
 */
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects;

namespace Ixdara.Vim.Internal.Protocol.Nexo.Json.TransportObjects
{
  internal class NexoLoginResponse
  {
    public Response Response;

    public NexoPOISystemData POISystemData;
  }
}
