/*
 * Abstract base type for terminal connections; only subclasses can construct it.
 */
namespace Ixdara.Vim.Api.TerminalInformation.TerminalConnection
{
    public abstract class TerminalConnection
    {
        protected TerminalConnection() { }
    }
}
