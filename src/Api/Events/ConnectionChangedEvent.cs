using System;
using Ixdara.Vim.Api.TerminalInformation;

namespace Ixdara.Vim.Api.Events
{
    /// <summary>
    /// Event informing that the connection to a payment terminal has changed.
    /// </summary>
    public class ConnectionChangedEvent 
    {
        /// <summary>
        /// Gets the identifier of the terminal that the event concerns.
        /// </summary>
        private readonly string terminalId;
        public string TerminalId 
        {
            get { return this.terminalId; } 
        }

        /// <summary>
        /// Gets the timestamp when the event occurred.
        /// </summary>
        private readonly DateTime timestamp;
        public DateTime Timestamp
        {
            get { return this.timestamp; }
        }

        /// <summary>
        /// Gets this type of the connection change.
        /// </summary>
        private readonly ConnectionChangedEventType type;
        public ConnectionChangedEventType Type
        {
            get { return this.type; }
        }

        /// <summary>
        /// Gets <see cref="Ixdara.Vim.Api.TerminalInformation.TerminalInformation"/> of
        /// the terminal associated with this event.
        /// </summary>
        private readonly Ixdara.Vim.Api.TerminalInformation.TerminalInformation terminalInformation;
        public Ixdara.Vim.Api.TerminalInformation.TerminalInformation TerminalInformation
        {
            get { return this.terminalInformation; }
        }

        public override string ToString()
        {
            // The null-conditional keeps ToString from throwing when the builder never set
            // terminal information; the text then ends with an empty value.
            return "ConnectionChangedEvent{" +
                    "terminalId='" + this.terminalId + '\'' +
                    ", timestamp=" + this.timestamp +
                    ", type=" + this.type +
                    ", terminalInformation=" + this.terminalInformation?.ToString() +
                    '}';
        }

        /// <param name="builder">with parameters for this event.</param>
        private ConnectionChangedEvent(Builder builder)
        {
            // The builder's fields are copied once, so later calls on the same builder do not
            // change an event already built.
            this.terminalId = builder.terminalId;
            this.timestamp = builder.timestamp;
            this.type = builder.type;
            this.terminalInformation = builder.terminalInformation;
        }

        /// <summary>
        /// Builder constructor.
        /// </summary>
        internal class Builder
        {
            internal string terminalId;
            internal DateTime timestamp;
            internal ConnectionChangedEventType type;
            internal Ixdara.Vim.Api.TerminalInformation.TerminalInformation terminalInformation;

            /// <param name="val">terminalId of terminal under connection change.</param>
            public Builder TerminalId(string val)
            {
                this.terminalId = val;
                return this;
            }

            /// <param name="val">timestamp of the event.</param>
            public Builder Timestamp(DateTime val)
            {
                this.timestamp = val;
                return this;
            }

            /// <param name="val">a type of connection change.
            ///  <see cref="ConnectionChangedEventType"/></param>
            public Builder Type(ConnectionChangedEventType val)
            {
                this.type = val;
                return this;
            }

            /// <param name="val">information about terminal under connection change.
            /// <see cref="Ixdara.Vim.Api.TerminalInformation.TerminalInformation"/></param>
            public Builder TerminalInformation(Ixdara.Vim.Api.TerminalInformation.TerminalInformation val)
            {
                this.terminalInformation = val;
                return this;
            }

            /// <returns> created <see cref="ConnectionChangedEvent"/> object.</returns>
            public ConnectionChangedEvent Build()
            {
                // No field is validated, so unset values stay null, DateTime.MinValue or the
                // enum's zero value.
                return new ConnectionChangedEvent(this);
            }
        }
    }

}
