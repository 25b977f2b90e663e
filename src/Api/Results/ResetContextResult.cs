/*
 * Immutable record of a successful context reset, holding the ECR, terminal and service ids.
 * Values are set through the internal Builder's chained methods and copied into readonly fields by
 * the private constructor that Build calls, so only code with access to the internal Builder can
 * create one.
 */
using System;

namespace Ixdara.Vim.Api.Results {
    public class ResetContextResult {

        private readonly String ecrId;
        private readonly String terminalId;
        private readonly String serviceId;

        public String EcrId {
            get { return ecrId; }
        }

        public String TerminalId {
            get { return terminalId; }
        }

        public String ServiceId {
            get { return serviceId; }
        }

        /// <summary>
        /// Missing ids show as empty quotes, e.g. serviceId=''.
        /// </summary>
        public override String ToString() {
            return "ResetContextResult{" +
                    "ecrId='" + ecrId + "'" +
                    ", terminalId='" + terminalId + "'" +
                    ", serviceId='" + serviceId + "'" +
                    "}";
        }

        /// <summary>
        /// Any id left unset on the builder stays null here.
        /// </summary>
        private ResetContextResult(Builder builder) {
            ecrId = builder.ecrId;
            terminalId = builder.terminalId;
            serviceId = builder.serviceId;
        }

        internal class Builder {
            internal String ecrId;
            internal String terminalId;
            internal String serviceId;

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
            public Builder ServiceId(String val) {
                serviceId = val;
                return this;
            }

            /// <summary>
            /// Each call creates a new instance from the builder's current values.
            /// </summary>
            public ResetContextResult Build() {
                return new ResetContextResult(this);
            }
        }
    }
}
