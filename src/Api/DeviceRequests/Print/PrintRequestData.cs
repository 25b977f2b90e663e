using Ixdara.Vim.Api.Common;

namespace Ixdara.Vim.Api.DeviceRequests.Print
{
    /// <summary>
    /// Request data required for print functionality.
    /// </summary>
    public class PrintRequestData 
    {
        private readonly string ecrId;
        /// <summary>
        /// Gets POS id.
        /// </summary>
        public string EcrId
        {
            get { return this.ecrId; }
        }

        private readonly string terminalId;
        /// <summary>
        /// Gets terminal id.
        /// </summary>
        public string TerminalId
        {
            get { return this.terminalId; }
        }

        /// <summary>
        /// A non-nullable enum, so when unset it holds the enum's zero value rather than "not set".
        /// </summary>
        private readonly DocumentType documentType;
        /// <summary>
        /// Gets a type of the document which should be printed.
        /// <see cref="DocumentType"/>
        /// </summary>
        public DocumentType DocumentType
        {
            get { return this.documentType; }
        }

        /// <summary>
        /// Null is a real third state meaning device defaults, so do not replace it with false.
        /// </summary>
        private readonly bool? integratedPrint;
        /// <summary>
        /// Gets value indicating if ITP5/ITP7 printing should be used.
        /// True: Print document via payment terminal.
        /// False: Print document via POS printer.
        /// Null (not defined): Device defaults.
        /// </summary>
        public bool? IntegratedPrint
        {
            get { return this.integratedPrint; }
        }

        /// <summary>
        /// As with integrated print, null defers to the device and must stay distinct from false.
        /// </summary>
        private readonly bool? signatureRequired;
        /// <summary>
        /// Gets value indicating if signature is needed for this document.
        /// True: Print with signature line.
        /// False: Print without signature line.
        /// Null (not defined): Device defaults.
        /// </summary>
        public bool? SignatureRequired
        {
            get { return this.signatureRequired; }
        }

        private readonly PrintContent content;
        /// <summary>
        /// Gets content for the printer. Either text or predefined.
        /// Text needs also a format to be set or device will assume plaintext.
        /// </summary>
        public PrintContent Content
        {
            get { return this.content; }
        }

        public override string ToString()
        {
            return "PrintRequestData{" +
                    "ecrId='" + this.ecrId + '\'' +
                    ", terminalId='" + this.terminalId + '\'' +
                    ", documentType=" + this.documentType +
                    ", integratedPrint=" + this.integratedPrint +
                    ", signatureRequired=" + this.signatureRequired +
                    ", content=" + this.content?.ToString() +
                    '}';
        }

        /// <param name="builder">with parameters for this object.</param>
        private PrintRequestData(Builder builder)
        {
            this.ecrId = builder.ecrId;
            this.terminalId = builder.terminalId;
            this.documentType = builder.documentType;
            this.integratedPrint = builder.integratedPrint;
            this.signatureRequired = builder.signatureRequired;
            this.content = builder.content;
        }

        /// <summary>
        /// Builder to construct <see cref="PrintRequestData"/> object.
        /// </summary>
        internal class Builder
        {
            internal string ecrId;
            internal string terminalId;
            internal DocumentType documentType;
            internal bool? integratedPrint;
            internal bool? signatureRequired;
            internal PrintContent content;

            /// <param name="val">POS id.</param>
            public Builder EcrId(string val)
            {
                this.ecrId = val;
                return this;
            }

            /// <param name="val">terminal id.</param>
            public Builder TerminalId(string val)
            {
                this.terminalId = val;
                return this;
            }

            /// <param name="val">constant method from
            /// <see cref="DocumentType"/> enumeration.</param>
            public Builder DocumentType(DocumentType val)
            {
                this.documentType = val;
                return this;
            }

            /// <param name="val">true - use integrated printer,
            /// false - use external printer, null - use defaults.</param>
            public Builder IntegratedPrint(bool? val)
            {
                this.integratedPrint = val;
                return this;
            }

            /// <param name="val">true - print with signature line,
            /// false - print without signature line,
            /// null - use defaults.</param>
            public Builder SignatureRequired(bool? val)
            {
                this.signatureRequired = val;
                return this;
            }
 
            /// <param name="val">
            /// content for the printer. Either text or predefined. Text needs also a format to be set
            /// or device will assume plaintext.</param>
            public Builder Content(PrintContent val)
            {
                this.content = val;
                return this;
            }

            /// <returns> created <see cref="PrintRequestData"/> object.</returns>
            public PrintRequestData Build()
            {
                // No validation runs, so every field may be left unset.
                return new PrintRequestData(this);
            }
        }
    }
}
