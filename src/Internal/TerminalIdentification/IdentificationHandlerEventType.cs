/*
 * Identification handler event kinds, ReceiveTip 0 through Terminate 6, with no explicit values.
 */
namespace Ixdara.Vim.Internal.TerminalIdentification {
    internal enum IdentificationHandlerEventType {
        ReceiveTip,
        ReceiveNexo,
        TerminalAccept,
        TerminalReject,
        SendFailed,
        ConnectionClosed,
        Terminate
    }
}
