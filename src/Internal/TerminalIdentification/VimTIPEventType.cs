/*
 * Lists the three terminal identification event kinds: Received, ConnectionClosed and Terminate.
 */
namespace Ixdara.Vim.Internal.TerminalIdentification
{
    enum VimTIPEventType
    {
        Received,
        ConnectionClosed,
        Terminate
    }
}
