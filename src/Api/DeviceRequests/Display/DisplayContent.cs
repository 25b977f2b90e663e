namespace Ixdara.Vim.Api.DeviceRequests.Display
{
    using System;
    using Ixdara.Vim.Api.Common.Content;
    using Ixdara.Vim.Api.Common.SignatureCapture;

    /// <summary>
    /// Content of the display request.
    /// </summary>
    public class DisplayContent 
    {
        /// <summary>
        /// Gets preferred format type of display data.
        /// </summary>
        private readonly DisplayFormatType? format;
        public DisplayFormatType? Format
        {
            get { return this.format; }
        }

        /// <summary>
        /// Gets display data in text form.
        /// </summary>
        private readonly ContentText text;
        public ContentText Text
        {
            get { return this.text; }
        }

        /// <summary>
        /// Gets content in predefined format.
        /// </summary>
        private readonly ContentPredefined predefined;
        public ContentPredefined Predefined
        {
            get { return this.predefined; }
        }

        /// <summary>
        /// Used only when the format is Signature, matching how ToString chooses what to show.
        /// </summary>
        private readonly Signature signature;
        public Signature Signature
        {
            get { return this.signature; }
        }
        
        public override string ToString()
        {
            // Members not matching the format are left out, so a null format prints only
            // "format=".
            return "DisplayContent{" +
                "format=" + this.format +
                (this.format == DisplayFormatType.Text ? ", text=" + (this.text == null
                    ? string.Empty : Environment.NewLine + this.text.PlainText) : string.Empty) +
                (this.format == DisplayFormatType.Predefined ? ", predefined=" + this.predefined?.ToString() :
                    string.Empty) +
                (this.format == DisplayFormatType.Signature ? ", signature=" + this.signature?.ToString() :
                    string.Empty) +
                '}';
        }

        /// <param name="builder">with parameters for this object.</param>
        private DisplayContent(Builder builder)
        {
            this.format = builder.format;
            this.text = builder.text;
            this.predefined = builder.predefined;
            this.signature = builder.signature;
        }

        /// <summary>
        /// Builder to construct <see cref="DisplayContent"/> object.
        /// </summary>
        public class Builder
        {
            internal DisplayFormatType? format;
            internal ContentText text;
            internal ContentPredefined predefined;
            internal Signature signature;

            /// <param name="val">format of display data. <see cref="DisplayFormatType"/></param>
            public Builder Format(DisplayFormatType? val)
            {
                this.format = val;
                return this;
            }

            /// <param name="val">display data in text form. <see cref="ContentText"/></param>
            public Builder Text(ContentText val)
            {
                this.text = val;
                return this;
            }

            /// <param name="val">display data in predefined format. <see cref="ContentPredefined"/></param>
            public Builder Predefined(ContentPredefined val)
            {
                this.predefined = val;
                return this;
            }

            /// <param name="val">signature display data. <see cref="Signature"/></param>
            public Builder Signature(Signature val)
            {
                this.signature = val;
                return this;
            }

            /// <returns> created <see cref="DisplayContent"/> object.</returns>
            public DisplayContent Build()
            {
                // Nothing enforces that only the member matching the format is set.
                return new DisplayContent(this);
            }
        }
    }
}
