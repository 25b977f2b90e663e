/*
 * Carries the outcome of a failed login as an immutable value: the ECR and terminal ids, a
 * FailureErrorType and an optional free-text reason. Callers set values through the chained
 * setters of the internal Builder and call Build, which hands the builder to the private
 * constructor that copies each field into a readonly one.
 */
using System;
using Ixdara.Vim.Api.Common;

namespace Ixdara.Vim.Api.Results {
    public class LoginFailureResult {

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
        /// Builds a one-line debug text; a null additionalReason shows as additionalReason=''
        /// because string concatenation treats null as empty.
        /// </summary>
        public override String ToString() {
            return "LoginFailureResult{" +
                    "ecrId='" + ecrId + "'" +
                    ", terminalId='" + terminalId + "'" +
                    ", error=" + error +
                    ", additionalReason='" + additionalReason + "'" +
                    "}";
        }

        /// <summary>
        /// If Error was never set on the builder, error holds the enum's zero value, so an unset
        /// error cannot be told apart from one set to that member.
        /// </summary>
        private LoginFailureResult(Builder builder) {
            ecrId = builder.ecrId;
            terminalId = builder.terminalId;
            error = builder.error;
            additionalReason = builder.additionalReason;
        }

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

            public LoginFailureResult Build() {
                return new LoginFailureResult(this);
            }
        }
    }
}
