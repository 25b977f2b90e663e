/*
 * Carries the successful result of selecting an operation on an account: the ecr and terminal
 * identifiers, the account, the chosen operation type, and four optional detail objects for
 * partial payment, reversal, refund and receipt printing. A nested Builder collects the values
 * through chained setters. Build hands the builder to the private constructor, which copies each
 * field into readonly storage, so the result is fixed once built. No field is checked, so any
 * detail the caller did not set stays null.
 */
using Ixdara.Vim.Api.Common.Account;

namespace Ixdara.Vim.Api.Results
{
    public class AccountOperationSelectionResult
    {
        private readonly string ecrId;
        private readonly string terminalId;
        private readonly AccountId accountId;
        private readonly AccountOperationType selectedAccountOperation;
        /// <summary>
        /// Optional detail objects: any number of them may be null, and this class does not tie any
        /// of them to the selected operation type.
        /// </summary>
        private readonly PartialPaymentDetails partialPaymentDetails;
        private readonly ReversalDetails reversalDetails;
        private readonly RefundDetails refundDetails;
        private readonly PrintReceiptDetails printReceiptDetails;

        public string EcrId
        {
            get { return ecrId; }
        }

        public string TerminalId
        {
            get { return terminalId; }
        }

        public AccountId AccountId
        {
            get { return accountId; }
        }

        public AccountOperationType SelectedAccountOperation
        {
            get { return selectedAccountOperation; }
        }

        public PartialPaymentDetails PartialPaymentDetails
        {
            get { return partialPaymentDetails; }
        }

        public ReversalDetails ReversalDetails
        {
            get { return reversalDetails; }
        }

        public RefundDetails RefundDetails
        {
            get { return refundDetails; }
        }

        public PrintReceiptDetails PrintReceiptDetails
        {
            get { return printReceiptDetails; }
        }

        /// <summary>
        /// Lists all eight fields in declaration order. Details that were never set appear with
        /// nothing after the equals sign, since concatenating null yields an empty string.
        /// </summary>
        public override string ToString()
        {
            return "AccountOperationSelectionResult{" +
                "ecrId='" + ecrId + '\'' +
                ", terminalId='" + terminalId + '\'' +
                ", accountId=" + accountId +
                ", selectedAccountOperation=" + selectedAccountOperation +
                ", partialPaymentDetails=" + partialPaymentDetails +
                ", reversalDetails=" + reversalDetails +
                ", refundDetails=" + refundDetails +
                ", printReceiptDetails=" + printReceiptDetails +
                '}';
        }
        /// <summary>
        /// Reachable only through Builder.Build. It copies the builder's field values rather than
        /// keeping the builder, so later setter calls on the same builder do not alter this result.
        /// Reference-typed values such as the detail objects are still shared.
        /// </summary>
        private AccountOperationSelectionResult(Builder builder)
        {
            ecrId = builder.ecrId;
            terminalId = builder.terminalId;
            accountId = builder.accountId;
            selectedAccountOperation = builder.selectedAccountOperation;
            partialPaymentDetails = builder.partialPaymentDetails;
            reversalDetails = builder.reversalDetails;
            refundDetails = builder.refundDetails;
            printReceiptDetails = builder.printReceiptDetails;
        }

        /// <summary>
        /// Can be reused: Build may be called several times, and each call produces a new result
        /// from the builder's current fields.
        /// </summary>
        internal class Builder
        {
            internal string ecrId;
            internal string terminalId;
            internal AccountId accountId;
            internal AccountOperationType selectedAccountOperation;
            internal PartialPaymentDetails partialPaymentDetails;
            internal ReversalDetails reversalDetails;
            internal RefundDetails refundDetails;
            internal PrintReceiptDetails printReceiptDetails;
            public Builder() { }
            public Builder EcrId(string val)
            {
                ecrId = val;
                return this;
            }
            public Builder TerminalId(string val)
            {
                terminalId = val;
                return this;
            }
            public Builder AccountId(AccountId val)
            {
                accountId = val;
                return this;
            }

            public Builder SelectedAccountOperation(AccountOperationType val)
            {
                selectedAccountOperation = val;
                return this;
            }

            public Builder PartialPaymentDetails(PartialPaymentDetails val)
            {
                partialPaymentDetails = val;
                return this;
            }
            public Builder ReversalDetails(ReversalDetails val)
            {
                reversalDetails = val;
                return this;
            }
            public Builder RefundDetails(RefundDetails val)
            {
                refundDetails = val;
                return this;
            }
            public Builder PrintReceiptDetails(PrintReceiptDetails val)
            {
                printReceiptDetails = val;
                return this;
            }

            /// <summary>
            /// Builds without validation, taking every field as set, including the operation type
            /// and all four detail objects.
            /// </summary>
            public AccountOperationSelectionResult Build()
            {
                return new AccountOperationSelectionResult(this);
            }
        }
    }
}
