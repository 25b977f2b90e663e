namespace Ixdara.Vim.Api.Common
{

    /// <summary>
    /// Contains reason code and additional reason if there was session timeout.
    /// </summary>
    public class TimeoutReason
    {
        private readonly string ecrId;
        private readonly string terminalId;

        /// <summary>
        /// Reason for session timeouts related to ecrId
        /// </summary>
        public string EcrId => ecrId;


        /// <summary>
        /// Reason for session timeouts related to terminalId
        /// </summary>
        public string TerminalId => terminalId;

        /// <inheritdoc/>
        public override string ToString()
        {
            // Either id may be null; the interpolation then prints empty quotes.
            return $"TimeoutReason{{ecrId='{ecrId}', terminalId='{terminalId}'}}";
        }

        /// <summary>
        /// Both ids are optional: Build performs no checks, so an instance with neither id set is
        /// valid.
        /// </summary>
        private TimeoutReason(Builder builder)
        {
            ecrId = builder.ecrId;
            terminalId = builder.terminalId;
        }

        /// <summary>
        /// Builder of timeout reasosn.
        /// </summary>
        public class Builder
        {
            internal string ecrId;
            internal string terminalId;

            /// <summary>
            /// Set ecrId.
            /// </summary>
            /// <param name="val">new ecrId</param>
            /// <returns>Builder</returns>
            public Builder EcrId(string val)
            {
                ecrId = val;
                return this;
            }

            /// <summary>
            /// Set terminalId.
            /// </summary>
            /// <param name="val">new terminalId.</param>
            /// <returns>Builder</returns>
            public Builder TerminalId(string val)
            {
                terminalId = val;
                return this;
            }

            /// <summary>
            /// Build TimeoutReason.
            /// </summary>
            /// <returns>TimeoutReason.</returns>
            public TimeoutReason Build()
            {
                // No validation is done here, unlike most builders in this namespace.
                return new TimeoutReason(this);
            }
        }
    }
}
