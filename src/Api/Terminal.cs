using System;
using Ixdara.Vim.Api.Listeners;
using Ixdara.Vim.Api.TerminalInformation;
using Ixdara.Vim.Internal.Protocol;

namespace Ixdara.Vim.Api
{
    /// <summary>
    /// Terminal.
    /// Model to represent terminal connected to Vim system.
    /// </summary>
    public class Terminal
    {
        private readonly TerminalInformation.TerminalInformation terminalInformation;
        private readonly IProtocolHandler protocolHandler;
        private IVimApiListener apiListener;
        private IVimApi vimApi;
        
        internal Terminal(TerminalInformation.TerminalInformation terminalInformation, IProtocolHandler protocolHandler)
        {
            this.terminalInformation = terminalInformation;
            this.protocolHandler = protocolHandler;
        }

        /// <summary>
        /// Retrieves the terminal information.
        /// </summary>
        public TerminalInformation.TerminalInformation TerminalInformation
        {
            get
            {
                return terminalInformation;
            }
        }

        /// <summary>
        /// Returns the VIM API listener for this terminal.
        /// </summary>
        /// <remarks>
        /// <see cref="GetVimApi"/> must be invoked once before using this method, otherwise null will be returned.
        /// </remarks>
        public IVimApiListener ApiListener
        {
            get
            {
                return apiListener;
            }
        }

        /// <summary>
        /// Returns the VIM API handler for this terminal.
        /// This method must be invoked once in client application for use of specific terminal.
        /// </summary>
        /// <param name="listener">The listener for VIM API events.</param>
        /// <returns>VIM API handler object.</returns>
        public IVimApi GetVimApi(IVimApiListener listener)
        {
            // Later calls return the first API and ignore the listener passed in, even when it is
            // a different one.
            if (vimApi != null)
            {
                return vimApi;
            }

            // The null check runs before anything is wired up, so a null listener leaves the
            // terminal unchanged.
            this.apiListener = listener ?? throw new ArgumentNullException("listener", "listener is null");
            protocolHandler.SetApiListener(listener);
            vimApi = new Internal.VimApiImpl(protocolHandler, terminalInformation);

            return vimApi;
        }
    }
}
