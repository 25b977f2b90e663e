/*
 * Enable-service response body, which carries only the shared result block.
 */
namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Response
{
    internal class EnableServiceResponse
    {
        public Response Response;
    }
}
