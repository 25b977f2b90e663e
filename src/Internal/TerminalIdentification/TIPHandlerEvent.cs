/*
 * Immutable record of one queued event for TIPHandler: its type plus an optional text payload or
 * TerminalInformation. Only Receive events carry text, and only TerminalAccept events carry
 * TerminalInformation; every other type has both set to null.
 */
using System;
using Ixdara.Vim.Api.TerminalInformation;

namespace Ixdara.Vim.Internal.TerminalIdentification
{
    internal class TIPHandlerEvent
    {
        private readonly TIPHandlerEventType type;
        /// <summary>
        /// The received message text after UTF-8 decoding.
        /// </summary>
        private readonly string load;
        private readonly TerminalInformation terminalInformation;

        public TIPHandlerEvent(TIPHandlerEventType type, string load, TerminalInformation terminalInformation)
        {
            this.type = type;
            this.load = load;
            this.terminalInformation = terminalInformation;
        }

        public TIPHandlerEventType Type
        {
            get
            {
                return type;
            }
        }

        public string Load
        {
            get
            {
                return load;
            }
        }

        public TerminalInformation TerminalInformation
        {
            get { return terminalInformation; }
        }
    }
}
