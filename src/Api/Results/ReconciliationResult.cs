/*
 * Holds the outcome of a successful reconciliation: the ECR, terminal and service ids, the
 * reconciliation type and a list of TransactionTotal entries. The internal Builder takes the whole
 * list in one call, and Build hands the builder to the private constructor, which copies each
 * value into a readonly field and swaps a missing list for an empty one.
 */
using System;
using System.Collections.Generic;
using Ixdara.Vim.Api.Common;
using Ixdara.Vim.Api.Common.TransactionTotals;

namespace Ixdara.Vim.Api.Results {
    public class ReconciliationResult {

        private readonly String ecrId;
        private readonly String terminalId;
        private readonly String serviceId;
        /// <summary>
        /// Not nullable, so an unset builder leaves the enum's zero value.
        /// </summary>
        private readonly ReconciliationType reconciliationType;
        /// <summary>
        /// Never null after construction; when a list was supplied it is the caller's own instance,
        /// so later changes to it show up here.
        /// </summary>
        private readonly List<TransactionTotal> transactionTotals;

        public String EcrId {
            get { return ecrId; }
        }

        public String TerminalId {
            get { return terminalId; }
        }

        public String ServiceId {
            get { return serviceId; }
        }

        public ReconciliationType ReconciliationType {
            get { return reconciliationType; }
        }

        public List<TransactionTotal> TransactionTotals {
            get { return transactionTotals; }
        }

        /// <summary>
        /// Totals are joined with comma and space inside brackets, each through its own ToString;
        /// an empty list gives transactionTotals=[].
        /// </summary>
        public override String ToString() {
            return "ReconciliationResult{" +
                    "ecrId='" + ecrId + "'" +
                    ", terminalId='" + terminalId + "'" +
                    ", serviceId='" + serviceId + "'" +
                    ", reconciliationType=" + reconciliationType +
                    ", transactionTotals=[" + String.Join(", ", transactionTotals) + "]" +
                    "}";
        }

        private ReconciliationResult(Builder builder) {
            ecrId = builder.ecrId;
            terminalId = builder.terminalId;
            serviceId = builder.serviceId;
            reconciliationType = builder.reconciliationType;
            transactionTotals = builder.transactionTotals ?? new List<TransactionTotal>(0);
        }

        internal class Builder {
            internal String ecrId;
            internal String terminalId;
            internal String serviceId;
            internal ReconciliationType reconciliationType;
            internal List<TransactionTotal> transactionTotals;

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
            public Builder ReconciliationType(ReconciliationType val) {
                reconciliationType = val;
                return this;
            }
            /// <summary>
            /// Replaces any list given before; passing null makes the built result hold an empty
            /// list.
            /// </summary>
            public Builder TransactionTotals(List<TransactionTotal> val) {
                transactionTotals = val;
                return this;
            }

            public ReconciliationResult Build() {
                return new ReconciliationResult(this);
            }
        }
    }
}
