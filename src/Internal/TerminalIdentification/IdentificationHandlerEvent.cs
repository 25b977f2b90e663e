/*
 * Immutable carrier that bundles an event type, a string load and the information of the terminal
 * it concerns. All three are fixed at construction and exposed through read-only properties.
 */
namespace Ixdara.Vim.Internal.TerminalIdentification
{
    using Ixdara.Vim.Api.TerminalInformation;

    internal class IdentificationHandlerEvent
    {
        private readonly IdentificationHandlerEventType type;
        private readonly string load;
        private readonly TerminalInformation terminalInformation;

        /// <summary>
        /// Constructor.
        /// </summary>
        public IdentificationHandlerEvent(IdentificationHandlerEventType type, string load,
            TerminalInformation terminalInformation)
        {
            // No argument is checked, so null values are stored and returned exactly as given.
            this.type = type;
            this.load = load;
            this.terminalInformation = terminalInformation;
        }

        public IdentificationHandlerEventType Type => type;

        public string Load => load;

        public TerminalInformation TerminalInformation => terminalInformation;
    }
}
