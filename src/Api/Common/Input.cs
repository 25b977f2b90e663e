namespace Ixdara.Vim.Api.Common
{
    using Ixdara.Vim.Api.Common.Content;

    /// <summary>
    /// Contains input of different types. For example, scanned barcode.
    /// </summary>
    public class Input
    {
        /// <summary>
        /// Gets type of input.
        /// </summary>
        private readonly InputType inputType;
        public InputType InputType
        {
            get { return this.inputType; }
        }

        /// <summary>
        /// Gets input when user scans an item.
        /// </summary>
        private readonly Barcode barcode;
        public Barcode Barcode
        {
            get { return this.barcode; }
        }

        public override string ToString()
        {
            return "Input{" +
                    "inputType=" + this.inputType +
                    ", barcode=" + this.barcode?.ToString() +
                    '}';
        }

        /// <param name="builder">with parameters for this object.</param>
        private Input(Builder builder)
        {
            this.inputType = builder.inputType;
            this.barcode = builder.barcode;
        }

        /// <summary>
        /// Builder to construct <see cref="Input"/> object.
        /// </summary>
        public class Builder
        {
            internal InputType inputType;
            internal Barcode barcode;

            /// <param name="val">
            /// Barcode input inputType. <see cref="InputType"/></param>
            public Builder InputType(InputType val)
            {
                this.inputType = val;
                return this;
            }

            /// <param name="val">scanned barcode.</param>
            public Builder Barcode(Barcode val)
            {
                this.barcode = val;
                return this;
            }

            /// <returns> created <see cref="Input"/> object.</returns>
            public Input Build()
            {
                // Nothing ties the input type to having a barcode; both are accepted
                // independently.
                return new Input(this);
            }
        }
    }
}
