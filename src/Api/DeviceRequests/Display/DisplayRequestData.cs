namespace Ixdara.Vim.Api.DeviceRequests.Display
{
    using System.Collections.Generic;

    /// <summary>
    /// Additional details for display request. E.g. list may contain instructions for
    /// the cashier and the customer.
    /// </summary>
    public class DisplayRequestData 
    {
        private readonly string ecrId;
        /// <summary>
        /// Gets POS id.
        /// </summary>
        public string EcrId
        {
            get { return this.ecrId; }
        }

        private readonly string terminalId;
        /// <summary>
        /// Gets terminal id.
        /// </summary>
        public string TerminalId
        {
            get { return this.terminalId; }
        }

        /// <summary>
        /// The list is shared with the builder's caller rather than copied, so changes to it after
        /// Build are visible here.
        /// </summary>
        private readonly List<DisplayOutput> displayOutput;
        /// <summary>
        /// Gets display requests.
        /// </summary>
        public List<DisplayOutput> DisplayOutput
        {
            get { return this.displayOutput; }
        }
 
        public override string ToString()
        {
            return "DisplayRequestData{" +
                    "ecrId='" + this.ecrId + '\'' +
                    ", terminalId='" + this.terminalId + '\'' +
                    ", displayOutput=[" + string.Join(", ", this.displayOutput) +
                    "]}";
        }

        /// <param name="builder">with parameters for this object.</param>
        private DisplayRequestData(Builder builder)
        {
            this.ecrId = builder.ecrId;
            this.terminalId = builder.terminalId;
            // A missing list becomes an empty one, so DisplayOutput is never null and callers can
            // enumerate without a check.
            this.displayOutput = builder.displayOutput ?? new List<DisplayOutput>(0);
        }

        /// <summary>
        /// Builder to construct <see cref="DisplayRequestData"/> object.
        /// </summary>
        internal class Builder
        {
            internal string ecrId;
            internal string terminalId;
            internal List<DisplayOutput> displayOutput;

            /// <param name="val">POS id.</param>
            public Builder EcrId(string val)
            {
                this.ecrId = val;
                return this;
            }

            /// <param name="val">terminal id.</param>
            public Builder TerminalId(string val)
            {
                this.terminalId = val;
                return this;
            }

            /// <param name="val">display requests.
            /// <see cref="DisplayOutput"/></param>
            public Builder Display(List<DisplayOutput> val)
            {
                this.displayOutput = val;
                return this;
            }

            /// <returns> created <see cref="DisplayRequestData"/> object.</returns>
            public DisplayRequestData Build()
            {
                return new DisplayRequestData(this);
            }
        }
    }
}
