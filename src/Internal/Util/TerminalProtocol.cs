/*
 * Pairs a terminal with its protocol handler. Both are set once at construction and exposed
 * read-only.
 */
using Ixdara.Vim.Internal.Protocol;

namespace Ixdara.Vim.Internal.Util
{
    internal class TerminalProtocol
    {
        private readonly Api.Terminal terminal;

        private readonly IProtocolHandler protocolHandler;

        /// <summary>
        /// Neither argument is checked, so either property can return null.
        /// </summary>
        internal TerminalProtocol(Api.Terminal terminal, IProtocolHandler protocolHandler)
        {
            this.terminal = terminal;
            this.protocolHandler = protocolHandler;
        }

        internal Api.Terminal Terminal
        {
            get { return terminal; }
        }

        internal IProtocolHandler ProtocolHandler
        {
            get { return protocolHandler; }
        }
    }
}
