namespace Ixdara.Vim.Api.Common.Receipt
{

    /// <summary>
    ///     Receipt.
    /// </summary>
    public class Receipt
    {
        private readonly DocumentType documentType;
        /// <summary>
        /// Nullable so that "not given" stays distinct from false.
        /// </summary>
        private readonly bool? integratedPrint;
        private readonly bool? signatureRequired;
        private readonly ReceiptContent content;

        /// <summary>
        ///     Receipt document type.
        /// </summary>
        public DocumentType DocumentType => documentType;

        /// <summary>
        ///     0 = no, 1 = yes. Determines whether or not the intended receiver would print the receipt and process it.
        /// </summary>
        public bool? IntegratedPrint => integratedPrint;

        /// <summary>
        ///     0 = no, 1 = yes. Signal to the proxy application that a signature is required for this receipt.
        /// </summary>
        public bool? SignatureRequired => signatureRequired;

        /// <summary>
        ///     Receipt content.
        /// </summary>
        public ReceiptContent Content => content;

        /// <inheritdoc/>
        public override string ToString()
        {
            // Content prints through ReceiptContent.ToString, which adds the receipt text only for
            // the Text format.
            return $"Receipt{{documentType={documentType}, integratedPrint={integratedPrint}, signatureRequired={signatureRequired}, content={content}}}";
        }

        private Receipt(Builder builder)
        {
            documentType = builder.documentType;
            integratedPrint = builder.integratedPrint;
            signatureRequired = builder.signatureRequired;
            content = builder.content;
        }

        /// <summary>
        ///     Receipt builder.
        /// </summary>
        public class Builder
        {
            /// <summary>
            /// Not nullable; an unset document type takes the enum default.
            /// </summary>
            internal DocumentType documentType;
            internal bool? integratedPrint;
            internal bool? signatureRequired;
            /// <summary>
            /// Optional; a receipt may be built with no content.
            /// </summary>
            internal ReceiptContent content;

            /// <summary>
            ///     Set receipt document type.
            /// </summary>
            /// <param name="val">receipt document type.</param>
            /// <returns>Builder</returns>
            public Builder DocumentType(DocumentType val)
            {
                documentType = val;
                return this;
            }

            /// <summary>
            ///     Set integrated print flag.
            /// </summary>
            /// <param name="val">integratedPrint flag.</param>
            /// <returns>Builder</returns>
            public Builder IntegratedPrint(bool? val)
            {
                integratedPrint = val;
                return this;
            }

            /// <summary>
            ///     Set signatureRequired flag.
            /// </summary>
            /// <param name="val">signatureRequired flag.</param>
            /// <returns>Builder</returns>
            public Builder SignatureRequired(bool? val)
            {
                signatureRequired = val;
                return this;
            }

            /// <summary>
            ///     Set receipt content.
            /// </summary>
            /// <param name="val">receipt content.</param>
            /// <returns>Builder</returns>
            public Builder Content(ReceiptContent val)
            {
                content = val;
                return this;
            }

            /// <summary>
            ///     Build Receipt.
            /// </summary>
            /// <returns>Receipt object</returns>
            public Receipt Build()
            {
                // No validation here; only ReceiptContent checks its own format.
                return new Receipt(this);
            }
        }
    }
}
