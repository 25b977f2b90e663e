/*
 * Plain field holder for a result, an optional error condition and a text.
 */
namespace Ixdara.Vim.Internal.TerminalIdentification.Protocol.Json.TransportObjects
{
    class Response
    {
        public Result Result;
        public ErrorCondition? ErrorCondition;
        public string AdditionalResponse;
    }
}
