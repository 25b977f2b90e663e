/*
 * Pairs a Terminal with the protocol handler that serves it. Both are fixed at construction and
 * exposed read-only, so one object carries the two together.
 */
using Ixdara.Vim.Api;
using Ixdara.Vim.Internal.Protocol;

namespace Ixdara.Vim.Internal.Util
{
	internal class VimTerminalProtocol
	{
		private readonly Terminal terminal;
		private readonly IVimProtocolHandler protocolHandler;

		internal VimTerminalProtocol(Terminal terminal,
		                             IVimProtocolHandler protocolHandler)
		{
			this.terminal = terminal;
			this.protocolHandler = protocolHandler;
		}

		internal Terminal Terminal
		{
			get { return terminal; }
		}

		internal IVimProtocolHandler ProtocolHandler
		{
			get { return protocolHandler; }
		}
	}
}
