/*
 * Shared result block that bodies carry: the outcome, an optional error condition and free text.
 */
namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Response
{
    internal class Response
    {
        public Result Result;
        public ErrorCondition? ErrorCondition;
        public string AdditionalResponse;
    }
}
