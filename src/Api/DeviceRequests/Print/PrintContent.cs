using Ixdara.Vim.Api.Common.Content;
using System;

namespace Ixdara.Vim.Api.DeviceRequests.Print
{
    /// <summary>
    /// Content of print request.
    /// </summary>
    public class PrintContent
    {
        /// <summary>
        /// Gets preferred format type of print data.
        /// </summary>
        private readonly PrintFormatType? format;
        public PrintFormatType? Format
        {
            get { return this.format; }
        }

        /// <summary>
        /// Print data in text form.
        /// </summary>
        private readonly ContentText text;
        public ContentText Text
        {
            get { return this.text; }
        }

        /// <summary>
        /// Content in predefined format.
        /// </summary>
        private readonly ContentPredefined predefined;
        public ContentPredefined Predefined
        {
            get { return this.predefined; }
        }

        public override string ToString()
        {
            return "PrintContent{" +
                    "format=" + this.format +
                    (this.format == PrintFormatType.Text ? ", text=" + (this.text == null
                        ? string.Empty : Environment.NewLine + this.text.PlainText) : string.Empty) +
                    (this.format == PrintFormatType.Predefined ? ", predefined=" + this.predefined?.ToString() :
                        string.Empty) +
                    '}';
        }

        /// <param name="builder">with parameters for this object.</param>
        private PrintContent(Builder builder)
        {
            this.format = builder.format;
            this.text = builder.text;
            this.predefined = builder.predefined;
        }

        /// <summary>
        /// Builder to construct <see cref="PrintContent"/> object.
        /// </summary>
        internal class Builder
        {
            internal PrintFormatType? format;
            internal ContentText text;
            internal ContentPredefined predefined;

            /// <param name="val">format of print data. <see cref="PrintFormatType"/></param>
            public Builder Format(PrintFormatType? val)
            {
                this.format = val;
                return this;
            }

            /// <param name="val">print data in text form. <see cref="ContentText"/></param>
            public Builder Text(ContentText val)
            {
                this.text = val;
                return this;
            }

            /// <param name="val">print data in predefined format. <see cref="ContentPredefined"/></param>
            public Builder Predefined(ContentPredefined val)
            {
                this.predefined = val;
                return this;
            }

            /// <returns> created <see cref="PrintContent"/> object.</returns>
            public PrintContent Build()
            {
                // Nothing checks that the content matches the format; all combinations, including
                // all null, are accepted.
                return new PrintContent(this);
            }
        }
    }
}
