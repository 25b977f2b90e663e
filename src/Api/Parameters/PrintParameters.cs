using System;
using System.Collections.Generic;
using Ixdara.Vim.Api.Common.Print;

namespace Ixdara.Vim.Api.Parameters
{
    /// <summary>
    /// This class describes the parameter object for print request.
    /// The print request contains a sequence of print elements, which describe
    /// the data or commands to be printed on the ECR attached printer.
    /// </summary>
    public class PrintParameters
    {
        private readonly string ecrId;
        private readonly List<PrintElement> printElements;

        /// <summary>
        /// Indicates device identifier against which client will issue requests (i.e. IP/IMEI address) 
        /// </summary>
        /// <returns> Unique ECR identifier </returns> 
        public string EcrId
        {
            get { return this.ecrId; }
        }

        /// <summary>
        /// Returns list of print elements to be printed depending on the order they appear in the list
        /// </summary>
        /// <returns> Print element list </returns> 
        public List<PrintElement> PrintElements
        {
            get { return this.printElements; }
        }

        /// <summary>
        /// Outputs all parameters in a readable format.
        /// </summary>
        public override string ToString()
        {
            return "PrintParameters{" +
                "ecrId='" + EcrId + '\'' +
                ", printElements=[" + string.Join(", ", PrintElements) +
                "]}";
        }

        /// <summary>
        /// Convenience builder for class constructors.
        /// </summary>
        public class Builder
        {
            internal string ecrId;
            /// <summary>
            /// Unlike the other list builders, this one does not remove duplicates, because
            /// repeating an element on a printout is valid and the order must be kept.
            /// </summary>
            internal List<PrintElement> printElements = new List<PrintElement>();

            /// <summary>
            /// Initializes a new instance of PrintParameters
            /// </summary>
            public Builder() { }

            /// <summary>
            /// Sets an identifier against which client will issue requests (i.e. IP/ID address)
            /// </summary>
            /// <param name="ecrId">Unique ECR identifier</param>
            /// <returns>Current builder instance.</returns>
            /// <seealso cref="PrintParameters.EcrId"/>
            public Builder EcrId(string ecrId)
            {
                this.ecrId = ecrId;
                return this;
            }

            /// <summary>
            /// Sets a new print element into the list to be printed depending on the order print elements are appending to the list
            /// </summary>
            /// <param name="printElement">Print element object</param>
            /// <returns>Current builder instance.</returns>
            /// <seealso cref="PrintParameters.PrintElements"/>
            public Builder AddPrintElement(PrintElement printElement)
            {
                if (printElement != null)
                {
                    printElements.Add(printElement);
                }
                return this;
            }

            /// <summary>
            /// Sets a new text print element into the list to be printed
            /// </summary>
            /// <param name="printText">Print text</param>
            /// <returns>Current builder instance.</returns>
            /// <seealso cref="PrintParameters.PrintElements"/>
            public Builder AddPrintElement(string printText)
            {
                // A null string is skipped, but an empty string still becomes a text element and
                // counts toward the required minimum of one.
                if (printText != null)
                {
                    // Building the text element can throw its own validation error, which then
                    // comes out of this add call rather than from Build.
                    var printElement = new TextPrintElement.Builder().Text(printText).Build();
                    printElements.Add(printElement);
                }
                return this;
            }

            /// <summary>
            /// Finalize the current state of the builder and creates a
            /// new PrintParameters-object.
            /// </summary>
            /// <returns>The resulting PrintParameters-object.</returns>
            public PrintParameters Build()
            {
                ValidateEcrId();
                ValidatePrintElements();
                return new PrintParameters(this);
            }

            private void ValidateEcrId()
            {
                if (string.IsNullOrWhiteSpace(ecrId))
                {
                    throw new System.ArgumentException("EcrId is required.");
                }
            }

            private void ValidatePrintElements()
            {
                // A print request with nothing to print is rejected at Build time, not when
                // elements are added.
                if (printElements.Count == 0)
                {
                    throw new System.ArgumentException("No print elements added.");
                }
            }
        }

        private PrintParameters(Builder builder)
        {
            this.ecrId = builder.ecrId;
            // The list is handed over without a copy, so elements added to the builder afterwards
            // also change this object.
            this.printElements = builder.printElements ?? new List<PrintElement>(0);
        }
    }
}
