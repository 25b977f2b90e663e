/*
 * Immutable record of a successful logout that keeps only the ECR and terminal ids. The internal
 * Builder sets them by chained calls and Build passes it to the private constructor, which copies
 * both into readonly fields.
 */
using System;

namespace Ixdara.Vim.Api.Results {
    public class LogoutResult {

        private readonly String ecrId;
        private readonly String terminalId;

        public String EcrId {
            get { return ecrId; }
        }

        public String TerminalId {
            get { return terminalId; }
        }

        /// <summary>
        /// A null id prints as empty quotes, e.g. terminalId=''.
        /// </summary>
        public override String ToString() {
            return "LogoutResult{" +
                    "ecrId='" + ecrId + "'" +
                    ", terminalId='" + terminalId + "'" +
                    "}";
        }

        private LogoutResult(Builder builder) {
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
            /// Each call returns a new instance, so the builder can be reused.
            /// </summary>
            public LogoutResult Build() {
                return new LogoutResult(this);
            }
        }
    }
}
