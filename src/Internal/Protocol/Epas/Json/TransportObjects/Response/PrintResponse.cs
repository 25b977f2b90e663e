/*
 * Print response body with the qualifier of the printed document and its result.
 */
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Request;

namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Response
{
    internal class PrintResponse
    {
        public DocumentQualifier DocumentQualifier;
        public Response Response;
    }
}
