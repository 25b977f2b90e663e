namespace Ixdara.Vim.Api.Common
{
    /// <summary>
    /// <p>
    /// Scanned barcode. Value data is at most 64 bytes long.
    /// </p>
    /// <p>
    /// Example:
    /// -VFI:SCAN:UPCE:04515260
    /// </p> 
    /// </summary>
    public class Barcode 
    {
        /// <summary>
        /// Gets type of barcode this object represents.
        /// </summary>
        private readonly BarcodeType type;
        public BarcodeType Type
        {
            get { return this.type; }
        }

        /// <summary>
        /// Gets value of barcode. Non-ASCII characters are removed.
        /// </summary>
        private readonly string value;
        public string Value   
        {
            get { return this.value; }
        }

        public override string ToString()
        {
            return "Barcode{" +
                    "type=" + this.type +
                    ", value='" + this.value + '\'' +
                    '}';
        }

        /// <param name="builder">with parameters for this object.</param>
        private Barcode(Builder builder)
        {
            this.type = builder.type;
            this.value = builder.value;
        }

        /// <summary>
        /// Creates Barcode object according given build method and given parameters.
        /// </summary>
        public class Builder
        {
            internal BarcodeType type;
            internal string value;

            /// <param name="val">a type of barcode.
            /// <see cref="Common.BarcodeType"/></param>
            public Builder BarcodeType(BarcodeType val)
            {
                this.type = val;
                return this;
            }

            /// <param name="val">non-ASCII characters are removed.</param>
            public Builder BarcodeValue(string val)
            {
                // Stored as given; the non-ASCII removal named above happens elsewhere if at all.
                this.value = val;
                return this;
            }

            /// <returns> created <see cref="Barcode"/> object.</returns>
            public Barcode Build()
            {
                // Type and value are not validated and may be left at default or null.
                return new Barcode(this);
            }
        }
    }
}
