/*
 * How attended the terminal is: Attended, SemiAttended or Unattended.
 */
namespace Ixdara.Vim.Api.Common
{
    public enum TerminalEnvironmentType
    {
        Attended,
        SemiAttended,
        Unattended
    }
}
