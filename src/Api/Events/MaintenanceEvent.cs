using System;

namespace Ixdara.Vim.Api.Events
{
    /// <summary>
    /// Event informing that the state of the payment terminal has changed.
    /// It could be needed to update certain services in the POS (e.g. gift card service).
    /// </summary>
    public class MaintenanceEvent
    {
        /// <summary>
        /// Gets the identifier of the POS that the event concerns.
        /// </summary>
        private readonly string ecrId;
        public string EcrId
        {
            get { return this.ecrId; }
        }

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
        /// Gets a type of the occurred event.
        /// <see cref="MaintenanceEventType"/>
        /// </summary>
        private readonly MaintenanceEventType type;
        /// <summary>
        /// The property is nullable but the backing field is not, so after construction it always
        /// has a value.
        /// </summary>
        public MaintenanceEventType? Type
        {
            get { return this.type; }
        }

        /// <summary>
        /// Gets details of the event, information specific for the event type.
        /// For example, <see cref="MaintenanceEventType.GiftCardUpdateComplete"/> can
        /// have following details: A, R or VIM:NUMBER where NUMBER is number of updated
        /// gift card records.
        /// These details can be set only via <see cref="MaintenanceEvent.Builder.Details"/>
        /// Limitation of 40 characters applies.
        /// </summary>
        private readonly string details;
        public string Details
        {
            get { return this.details; }
        }

        public override string ToString()
        {
            return "MaintenanceEvent{" +
                    "ecrId='" + this.ecrId + '\'' +
                    ", terminalId='" + this.terminalId + '\'' +
                    ", timestamp=" + this.timestamp +
                    ", type=" + this.type +
                    ", details='" + this.details + '\'' +
                    '}';
        }

        /// <param name="builder">with parameters for this event.</param>
        private MaintenanceEvent(Builder builder)
        {
            this.ecrId = builder.ecrId;
            this.terminalId = builder.terminalId;
            this.timestamp = builder.timestamp;
            // Reading Value is safe here only because Build validates the type first; constructing
            // without ValidateParameters would throw InvalidOperationException on an unset type.
            this.type = builder.type.Value;
            this.details = builder.details;
        }

        /// <summary>
        /// Builder constructor.
        /// </summary>
        internal class Builder
        {
            internal string ecrId;
            internal string terminalId;
            internal DateTime timestamp;
            internal MaintenanceEventType? type;
            internal string details;

            /// <param name="val">EcrId of this event.</param>
            public Builder EcrId(string val)
            {
                this.ecrId = val;
                return this;
            }

            /// <param name="val">TerminalId of this event.</param>
            public Builder TerminalId(string val)
            {
                this.terminalId = val;
                return this;
            }

            /// <param name="val">timestamp of this event.</param>
            public Builder Timestamp(DateTime val)
            {
                this.timestamp = val;
                return this;
            }

            /// <param name="val">a type of maintenance event.
            /// <see cref="MaintenanceEventType"/></param>
            public Builder Type(MaintenanceEventType val)
            {
                this.type = val;
                return this;
            }

            /// <param name="val">details of this event.
            /// Limitation of 40 characters applies.</param>
            public Builder Details(string val)
            {
                // The 40-character limit is not enforced here; longer text is stored as given.
                this.details = val;
                return this;
            }

            /// <returns> created <see cref="MaintenanceEvent"/> object.</returns>
            public MaintenanceEvent Build()
            {
                // Validation must run before the constructor, which dereferences the nullable
                // type.
                ValidateParameters();

                return new MaintenanceEvent(this);
            }

            private void ValidateParameters()
            {
                // Only the type is required; ecrId, terminalId, details and timestamp may stay
                // unset.
                if (!this.type.HasValue)
                {
                    throw new ArgumentException("Maintenance event type is required.");
                }
            }
        }
    }
}
