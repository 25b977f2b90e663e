/*
 * Overall terminal status values; OK is first and the default.
 */
namespace Ixdara.Vim.Api.Common
{
    public enum TerminalGlobalStatusType
    {
        OK,
        Busy,
        Maintenance,
        Unreachable
    }
}
