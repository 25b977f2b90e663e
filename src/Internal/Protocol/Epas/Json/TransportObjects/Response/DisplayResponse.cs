/*
 * Display response body. Each OutputResult gives the device, the info qualifier and a separate
 * result for one display output.
 */
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Common;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Request;

namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Response
{
    internal class DisplayResponse
    {
        /// <summary>
        /// An array here, while InputResponse holds a single OutputResult.
        /// </summary>
        public OutputResult[] OutputResult;
    }

    internal class OutputResult
    {
        public Device Device;
        public InfoQualify InfoQualify;
        public Response Response;
    }
}
