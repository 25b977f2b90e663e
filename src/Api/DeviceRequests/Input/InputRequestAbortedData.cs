/*
 * Read-only data for an aborted input request that names its POS and terminal; only code in this
 * assembly can create it, through the internal Builder, whose values the private constructor
 * copies.
 */
namespace Ixdara.Vim.Api.DeviceRequests.Input
{
    /// <summary>
    /// Data for InputRequestAborted event.
    /// </summary>
    public class InputRequestAbortedData 
    {
        private readonly string ecrId;
        public string EcrId 
        {
            get { return this.ecrId; }
        }

        private readonly string terminalId;
        public string TerminalId
        {
            get { return this.terminalId; }
        }

        public override string ToString()
        {
            // Both ids are wrapped in quotes, and a null id prints as empty quotes because string
            // concatenation treats null as empty.
            return "InputRequestAbortedData{" +
                    "ecrId='" + this.ecrId + '\'' +
                    ", terminalId='" + this.terminalId + '\'' +
                    '}';
        }

        /// <param name="builder">with parameters for this object.</param>
        private InputRequestAbortedData(Builder builder)
        {
            // Values are taken as given, with no checks, so an id left unset stays null on the
            // built object.
            this.ecrId = builder.ecrId;
            this.terminalId = builder.terminalId;
        }

        /// <summary>
        /// Builder to construct <see cref="InputRequestAbortedData"/> object.
        /// </summary>
        internal class Builder
        {
            internal string ecrId;
            internal string terminalId;

            /// <param name="val">POS id.</param>
            public Builder EcrId(string val)
            {
                this.ecrId = val;
                // Returning the builder lets calls chain, as in new
                // Builder().EcrId(a).TerminalId(b).Build().
                return this;
            }

            /// <param name="val">terminal id.</param>
            public Builder TerminalId(string val)
            {
                this.terminalId = val;
                return this;
            }

            /// <returns> created <see cref="InputRequestAbortedData"/> object.</returns>
            public InputRequestAbortedData Build()
            {
                // Each call makes a new object from the builder's current fields, so setters
                // called afterwards do not change objects already built.
                return new InputRequestAbortedData(this);
            }
        }
    }
}
