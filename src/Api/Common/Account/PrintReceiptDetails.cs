/*
 * Pairs an ECR transaction id with a terminal transaction id, and both are required. The internal
 * Builder collects the two ids and Build throws ArgumentException if either is null. The private
 * constructor copies them into readonly fields, so only this assembly can create instances and
 * every instance holds both ids.
 */
using System;

namespace Ixdara.Vim.Api.Common.Account
{
    public class PrintReceiptDetails
    {
        private readonly TransactionId ecrTransactionId;
        private readonly TransactionId terminalTransactionId;

        internal class Builder
        {
            internal TransactionId ecrTransactionId;
            internal TransactionId terminalTransactionId;

            public Builder()
            {
            }

            public Builder EcrTransactionId(TransactionId val)
            {
                ecrTransactionId = val;
                return this;
            }

            public Builder TerminalTransactionId(TransactionId val)
            {
                terminalTransactionId = val;
                return this;
            }

            public PrintReceiptDetails Build()
            {
                ValidateParameters();

                return new PrintReceiptDetails(this);
            }

            private void ValidateParameters()
            {
                // The ECR id is checked first, so a builder with neither id set reports the ECR id
                // as missing.
                if (ecrTransactionId == null)
                {
                    throw new ArgumentException("Ecr transaction id is required.");
                }
                if (terminalTransactionId == null)
                {
                    throw new ArgumentException("Terminal transaction id is required.");
                }
            }
        }

        /// <summary>
        /// Both ids are non-null here because Build validates them before calling this constructor.
        /// </summary>
        private PrintReceiptDetails(PrintReceiptDetails.Builder builder)
        {
            ecrTransactionId = builder.ecrTransactionId;
            terminalTransactionId = builder.terminalTransactionId;
        }

        public TransactionId EcrTransactionId
        {
            get { return ecrTransactionId; }
        }

        public TransactionId TerminalTransactionId
        {
            get { return terminalTransactionId; }
        }

        public override string ToString()
        {
            // Each id is rendered through its own ToString inside the braces.
            return "PrintReceiptDetails{" +
                   "ecrTransactionId=" + (ecrTransactionId != null ? ecrTransactionId.ToString() : null) +
                   ", terminalTransactionId=" + (terminalTransactionId != null ? terminalTransactionId.ToString() : null) +
                   "}";
        }
    }
}
