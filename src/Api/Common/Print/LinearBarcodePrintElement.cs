/*
 * Describes a one-dimensional barcode to print and validates it when built. The builder checks, in
 * this order: that a printable barcode type is set; that the value is present, within that type's
 * length limit and in the right character set; and that height and width are both at least 10. The
 * first failure throws ArgumentException. Size defaults to 300 by 300 when not set.
 */
using System;
using Ixdara.Vim.Internal.Util;

namespace Ixdara.Vim.Api.Common.Print
{
    /// <summary>
    /// Linear (1D) barcode.
    /// </summary>
    public class LinearBarcodePrintElement : PrintElement
    {
        private readonly BarcodeType  type;
        private readonly string value;
        private readonly int height; // (Optional) Must be greater than or equal to 10.
        private readonly int width; // (Optional) Must be greater than or equal to 10.

        public BarcodeType Type
        {
            get { return type; }
        }

        public string Value
        {
            get { return value; }
        }

        public int Height
        {
            get { return height; }
        }

        public int Width
        {
            get { return width; }
        }

        public override string ToString()
        {
            return "LinearBarcodePrintElement{" +
                "type=" + type +
                ", getValue='" + value + '\'' +
                ", height=" + height +
                ", width=" + width +
                '}';
        }

        private LinearBarcodePrintElement(Builder builder)
        {
            type = builder.type.Value;
            value = builder.value;
            height = builder.height;
            width = builder.width;
        }

        public class Builder
        {
            internal const int Ean8MaxLength = 8;
            /// <summary>
            /// These are the maximum value lengths per type. The EAN13 and UPCA limits add 6
            /// characters for a length qualifier, giving 19 and 17.
            /// </summary>
            internal const int Ean13MaxLength = 13 + 6; // length + EAN128 length qualifier
            internal const int UpcaMaxLength = 11 + 6; // length + EAN128 length qualifier
            internal const int UpceMaxLength = 8;
            internal const int Code25MaxLength = 16;
            internal const int Code128MaxLength = 128;

            /// <summary>
            /// Nullable so that ValidateBarcodeType catches an unset type before the constructor
            /// unwraps it.
            /// </summary>
            internal BarcodeType? type;
            internal string value;
            internal int height = 300;
            internal int width = 300;

            public Builder()
            {
            }

            public Builder Type(BarcodeType type)
            {
                this.type = type;
                return this;
            }

            public Builder Value(string val)
            {
                value = val;
                return this;
            }

            public Builder Height(int val)
            {
                height = val;
                return this;
            }

            public Builder Width(int val)
            {
                width = val;
                return this;
            }

            public LinearBarcodePrintElement Build()
            {
                // The type is validated first because the value checks branch on it.
                ValidateBarcodeType();
                ValidateBarcodeValue();
                ValidateSize();
                return new LinearBarcodePrintElement(this);
            }

            private void ValidateBarcodeType()
            {
                if (type == null)
                {
                    throw new ArgumentException("Type is required.");
                }

               // Unknown and PDF417 are refused for printing even though both are BarcodeType
               // values.
               if (type == BarcodeType.Unknown || type == BarcodeType.PDF417)
                {
                    throw new ArgumentException("Type '" + type + "' not supported for printing.");
                }
            }

            private void ValidateBarcodeValue()
            {
                // The null and whitespace check runs first, so the later .Length reads always have
                // a value.
                if (string.IsNullOrWhiteSpace(value))
                {
                    throw new ArgumentException("Value is required.");
                }

                // && binds tighter than ||, so each line pairs one type with its own limit.
                // Example: EAN8 with "123456789" (9 characters) exceeds 8 and throws, while the
                // same value as Code25 (limit 16) passes.
                if (type == BarcodeType.EAN8 && value.Length > Ean8MaxLength ||
                    type == BarcodeType.EAN13 && value.Length > Ean13MaxLength ||
                    type == BarcodeType.UPCA && value.Length > UpcaMaxLength ||
                    type == BarcodeType.UPCE && value.Length > UpceMaxLength ||
                    type == BarcodeType.Code25 && value.Length > Code25MaxLength ||
                    type == BarcodeType.Code128 && value.Length > Code128MaxLength)
                {
                    throw new ArgumentException(type + " value is too long: " + value.Length);
                }

                // Every type except Code128 needs a value that BytesUtil.IsNumeric accepts.
                // Code128 instead needs a value that BytesUtil.CanAsciiEncode accepts.
                if (type != BarcodeType.Code128 && !BytesUtil.IsNumeric(value))
                {
                    throw new ArgumentException("Value must be numeric for barcode type '" + type + "'.");
                }

                if (type == BarcodeType.Code128 && !BytesUtil.CanAsciiEncode(value))
                {
                    throw new ArgumentException("Value must be ASCII encodable for barcode type '" + type + "'.");
                }
            }

            private void ValidateSize()
            {
                // Example: height 9 with width 300 throws; 10 by 10 is the smallest size accepted.
                if (height < 10 || width < 10)
                {
                    throw new ArgumentException("Invalid size: " + height + " " + width);
                }
            }
        }
    }
}
