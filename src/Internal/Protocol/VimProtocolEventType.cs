/*
 * Four protocol event kinds: a send, a receive, a timeout, and quit.
 */
namespace Ixdara.Vim.Internal.Protocol
{
    internal enum VimProtocolEventType
    {
        Send,
        Received,
        Timeout,
        Quit
    }
}
