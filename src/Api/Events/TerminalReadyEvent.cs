namespace Ixdara.Vim.Api.Events
{
    /// <summary>
    /// Event informing that the terminal is ready for usage.
    /// </summary>
    public class TerminalReadyEvent 
    {
        private readonly Terminal terminal;
        public Terminal Terminal
        {
            get { return this.terminal; }
        }

        /// <param name="terminal">a terminal object to be used to communicate with the payment terminal.</param>
        internal TerminalReadyEvent(Terminal terminal)
        {
            this.terminal = terminal;
        }

        public override string ToString()
        {
            return "TerminalReadyEvent{" +
                   "terminalInformation=" + this.terminal.TerminalInformation?.ToString() +
                   '}';
        }
    }
}
