/*
 * Describes a QR code to print, with its size and error correction level, and validates it when
 * built. Build first checks the value: it must be present, at most 4296 characters long and ASCII
 * encodable as judged by BytesUtil. It then checks that height and width are both at least 10, and
 * finally that an error correction level was set. The first failure throws ArgumentException. Size
 * defaults to 300 by 300, but the error correction level has no default.
 */
using System;
using Ixdara.Vim.Internal.Util;

namespace Ixdara.Vim.Api.Common.Print
{
    /// <summary>
    /// QR code with the specified height, width and error correction level.
    /// </summary>
    public class QrCodePrintElement : PrintElement
    {
        private readonly string value;
        private readonly int height; // (Optional) Must be greater than or equal to 10.
        private readonly int width; // (Optional) Must be greater than or equal to 10.
        private readonly QrCodeErrorCorrectionType errorCorrection;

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

        public QrCodeErrorCorrectionType ErrorCorrection
        {
            get { return errorCorrection; }
        }

        public override string ToString()
        {
            return "QrCodePrintElement{" +
                "value='" + value + '\'' +
                ", height=" + height +
                ", width=" + width +
                ", errorCorrection=" + errorCorrection +
                '}';
        }

        private QrCodePrintElement(Builder builder)
        {
            value = builder.value;
            height = builder.height;
            width = builder.width;
            // This is never null here, because Build runs ValidateErrorCorrection first.
            errorCorrection = builder.errorCorrection.Value;
        }

        public class Builder
        {
            /// <summary>
            /// Upper bound on the value length in characters. Example: a 4297-character value is
            /// rejected whatever error correction level is chosen.
            /// </summary>
            internal const int QrCodeMaxLengthAlphanumeric = 4296;

            internal string value;
            /// <summary>
            /// Nullable so ValidateErrorCorrection can detect a level that was never set.
            /// </summary>
            internal QrCodeErrorCorrectionType? errorCorrection;
            internal int height = 300;
            internal int width = 300;

            public Builder()
            {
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

            public Builder ErrorCorrection(QrCodeErrorCorrectionType val)
            {
                errorCorrection = val;
                return this;
            }

            public QrCodePrintElement Build()
            {
                ValidateValue();
                ValidateSize();
                ValidateErrorCorrection();
                return new QrCodePrintElement(this);
            }

            private void ValidateValue()
            {
                // Whitespace-only values are rejected, as are null and empty ones.
                if (string.IsNullOrWhiteSpace(value))
                {
                    throw new ArgumentException("Value is required.");
                }

                if (value.Length > QrCodeMaxLengthAlphanumeric) // Highest possible capacity
                {
                    throw new ArgumentException("Value is too long: " + value.Length);
                }

                if (!BytesUtil.CanAsciiEncode(value))
                {
                    throw new ArgumentException("Value must be ASCII encodable.");
                }
            }

            private void ValidateSize()
            {
                if (height < 10 || width < 10)
                {
                    throw new ArgumentException("Invalid size: " + height + " " + width);
                }
            }

            private void ValidateErrorCorrection()
            {
                if (errorCorrection == null)
                {
                    throw new ArgumentException("Error correction is required.");
                }
            }
        }
    }
}
