/*
 * Terminal sub-device kinds: hardware, logical or unknown.
 */
namespace Ixdara.Vim.Api.TerminalInformation
{
    public enum TerminalSubDeviceType
    {
        Hardware,
        Logical,
        Unknown
    }
}
