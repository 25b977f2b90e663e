/*
 * Represents a failed context reset as an immutable value with the ECR and terminal ids, a
 * FailureErrorType and an optional reason text. The internal Builder receives the values through
 * chained setters, and Build passes it to the private constructor, which copies them into readonly
 * fields read back through getters.
 */
using System;
using Ixdara.Vim.Api.Common;

namespace Ixdara.Vim.Api.Results {
    public class ResetContextFailureResult {

        private readonly String ecrId;
        private readonly String terminalId;
        private readonly FailureErrorType error;
        private readonly String additionalReason;

        public String EcrId {
            get { return ecrId; }
        }

        public String TerminalId {
            get { return terminalId; }
        }

        public FailureErrorType Error {
            get { return error; }
        }

        public String AdditionalReason {
            get { return additionalReason; }
        }

        /// <summary>
        /// One-line debug text; missing strings print as '' since concatenation turns null into an
        /// empty string.
        /// </summary>
        public override String ToString() {
            return "ResetContextFailureResult{" +
                    "ecrId='" + ecrId + "'" +
                    ", terminalId='" + terminalId + "'" +
                    ", error=" + error +
                    ", additionalReason='" + additionalReason + "'" +
                    "}";
        }

        private ResetContextFailureResult(Builder builder) {
            ecrId = builder.ecrId;
            terminalId = builder.terminalId;
            error = builder.error;
            additionalReason = builder.additionalReason;
        }

        /// <summary>
        /// Fields left unset keep their defaults, so error becomes the enum's zero value and the
        /// strings stay null; the builder can be reused for further Build calls.
        /// </summary>
        internal class Builder {
            internal String ecrId;
            internal String terminalId;
            internal FailureErrorType error;
            internal String additionalReason;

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
            public Builder Error(FailureErrorType val) {
                error = val;
                return this;
            }
            public Builder AdditionalReason(String val) {
                additionalReason = val;
                return this;
            }

            public ResetContextFailureResult Build() {
                return new ResetContextFailureResult(this);
            }
        }
    }
}
