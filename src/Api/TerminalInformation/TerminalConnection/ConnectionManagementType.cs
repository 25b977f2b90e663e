/*
 * Whether a connection persists or lasts for one session.
 */
namespace Ixdara.Vim.Api.TerminalInformation.TerminalConnection
{
    public enum ConnectionManagementType
    {
        ConnectionPersistent,
        ConnectionPerSession
    }
}
