/*
 * Immutable record of a successful print carrying only the ECR and terminal ids. Both come from
 * the internal Builder's chained setters and are copied into readonly fields by the private
 * constructor that Build calls.
 */
using System;

namespace Ixdara.Vim.Api.Results {
    public class PrintResult {

        private readonly String ecrId;
        private readonly String terminalId;

        public String EcrId {
            get { return ecrId; }
        }

        public String TerminalId {
            get { return terminalId; }
        }

        /// <summary>
        /// Null ids appear as empty quotes, e.g. ecrId=''.
        /// </summary>
        public override String ToString() {
            return "PrintResult{" +
                    "ecrId='" + ecrId + "'" +
                    ", terminalId='" + terminalId + "'" +
                    "}";
        }

        private PrintResult(Builder builder) {
            ecrId = builder.ecrId;
            terminalId = builder.terminalId;
        }

        internal class Builder {
            internal String ecrId;
            internal String terminalId;

            public Builder() {
            }

            public Builder EcrId(String val) {
                ecrId = val;
                return this;
            }
            public Builder TerminalId(String val) {
                terminalId = val;
                return this;
            }

            /// <summary>
            /// Every call builds a separate instance from the current builder values.
            /// </summary>
            public PrintResult Build() {
                return new PrintResult(this);
            }
        }
    }
}
