/*
 * Describes a failed reconciliation: the ECR, terminal and service ids, a FailureErrorType, an
 * optional reason and an optional reconciliation type. Values are set through the internal
 * Builder's chained methods, and Build passes the builder to the private constructor, which copies
 * each one into a readonly field. The reconciliation type is the one nullable member, so it can be
 * absent where the error cannot.
 */
using System;
using Ixdara.Vim.Api.Common;

namespace Ixdara.Vim.Api.Results {
    public class ReconciliationFailureResult {

        private readonly String ecrId;
        private readonly String terminalId;
        private readonly String serviceId;
        private readonly FailureErrorType error;
        private readonly String additionalReason;
        /// <summary>
        /// Nullable: it is null when the builder setter was never called or was given null, unlike
        /// error, which falls back to the enum's zero value.
        /// </summary>
        private readonly ReconciliationType? reconciliationType;

        public String EcrId {
            get { return ecrId; }
        }

        public String TerminalId {
            get { return terminalId; }
        }

        public String ServiceId {
            get { return serviceId; }
        }

        public FailureErrorType Error {
            get { return error; }
        }

        public String AdditionalReason {
            get { return additionalReason; }
        }

        public ReconciliationType? ReconciliationType {
            get { return reconciliationType; }
        }

        /// <summary>
        /// A null reconciliationType prints nothing after the equals sign, e.g.
        /// reconciliationType=}, because concatenating a null Nullable yields an empty string; null
        /// strings likewise show as ''.
        /// </summary>
        public override String ToString() {
            return "ReconciliationFailureResult{" +
                    "ecrId='" + ecrId + "'" +
                    ", terminalId='" + terminalId + "'" +
                    ", serviceId='" + serviceId + "'" +
                    ", error=" + error +
                    ", additionalReason='" + additionalReason + "'" +
                    ", reconciliationType=" + reconciliationType +
                    "}";
        }

        private ReconciliationFailureResult(Builder builder) {
            ecrId = builder.ecrId;
            terminalId = builder.terminalId;
            serviceId = builder.serviceId;
            error = builder.error;
            additionalReason = builder.additionalReason;
            reconciliationType = builder.reconciliationType;
        }

        /// <summary>
        /// Fields mirror the result's own; Build can be called repeatedly, each time copying the
        /// current values into a new result.
        /// </summary>
        internal class Builder {
            internal String ecrId;
            internal String terminalId;
            internal String serviceId;
            internal FailureErrorType error;
            internal String additionalReason;
            internal ReconciliationType? reconciliationType;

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
            public Builder Error(FailureErrorType val) {
                error = val;
                return this;
            }
            public Builder AdditionalReason(String val) {
                additionalReason = val;
                return this;
            }
            /// <summary>
            /// Accepts null, which clears a value set by an earlier call.
            /// </summary>
            public Builder ReconciliationType(ReconciliationType? val) {
                reconciliationType = val;
                return this;
            }

            public ReconciliationFailureResult Build() {
                return new ReconciliationFailureResult(this);
            }
        }
    }
}
