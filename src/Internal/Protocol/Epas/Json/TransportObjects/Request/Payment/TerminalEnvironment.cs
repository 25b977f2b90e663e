/*
 * Three-valued enum for how attended the terminal is: attended, semi-attended or unattended.
 */
namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Request.Payment
{
    internal enum TerminalEnvironment
    {
        Attended,
        SemiAttended,
        Unattended
    }
}
