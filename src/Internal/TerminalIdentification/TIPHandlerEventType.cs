/*
 * Lists the event kinds for terminal identification handling, from receipt to termination.
 */
namespace Ixdara.Vim.Internal.TerminalIdentification
{
    internal enum TIPHandlerEventType
    {
        Receive,
        TerminalAccept,
        TerminalReject,
        SendFailed,
        ConnectionClosed,
        Terminate
    }
}
