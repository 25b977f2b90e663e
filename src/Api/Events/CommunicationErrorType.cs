/*
 * Communication error kinds: sending to the terminal failed, or the terminal rejected the message.
 */
namespace Ixdara.Vim.Api.Events
{
    public enum CommunicationErrorType
    {
        SendMessageToTerminalFailed,
        MessageRejectedByTerminal
    }
}
