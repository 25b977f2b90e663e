using System;
using Ixdara.Vim.Internal.Util;

namespace Ixdara.Vim.Api.Common.Print
{

    /// <summary>
    ///     Print element wrapper for AztecCode (ISO/IEC 24778) lib.
    /// </summary>
    public class AztecCodePrintElement : PrintElement
    {
        private readonly string value;
        private readonly int height;
        private readonly int width;

        /// <summary>
        /// AztecCode value.
        /// </summary>
        public string Value => value;

        /// <summary>
        /// Height in pixels. Minimum 10.
        /// </summary>
        public int Height => height;

        /// <summary>
        /// Width in pixels. Minimum 10.
        /// </summary>
        public int Width => width;

        /// <inheritdoc/>
        public override string ToString()
        {
            return $"AztecCodePrintElement{{value='{value}', height={height}, width={width}}}";
        }

        private AztecCodePrintElement(Builder builder)
        {
            value = builder.value;
            height = builder.height;
            width = builder.width;
        }

        /// <summary>
        ///     AztecCode print element builder.
        /// </summary>
        public class Builder
        {
            /// <summary>
            /// Upper limit on the number of characters in the value; a 3833-character value is
            /// rejected.
            /// </summary>
            internal const int AztecCodeMaxLength = 3832;

            internal string value;
            /// <summary>
            /// Both sides default to 300 pixels when not set.
            /// </summary>
            internal int height = 300;
            internal int width = 300;

            /// <summary>
            ///     Set AztecCode value.
            /// </summary>
            /// <param name="val">value.</param>
            /// <returns>Builder</returns>
            public Builder Value(string val)
            {
                value = val;
                return this;
            }

            /// <summary>
            ///     Set AztecCode height.
            /// </summary>
            /// <param name="val">height.</param>
            /// <returns>Builder</returns>
            public Builder Height(int val)
            {
                height = val;
                return this;
            }

            /// <summary>
            ///     Set AztecCode width.
            /// </summary>
            /// <param name="val">width.</param>
            /// <returns>Builder</returns>
            public Builder Width(int val)
            {
                width = val;
                return this;
            }

            /// <summary>
            ///     Build AztecCode print element.
            /// </summary>
            /// <returns>AztecCode print element.</returns>
            public AztecCodePrintElement Build()
            {
                ValidateAztecCodeValue();
                ValidateSize();
                return new AztecCodePrintElement(this);
            }

            private void ValidateAztecCodeValue()
            {
                // Checked first so the length and ASCII checks never run on a null value.
                if (string.IsNullOrWhiteSpace(value))
                {
                    throw new ArgumentException("Value is required.");
                }

                if (value.Length > AztecCodeMaxLength)
                {
                    throw new ArgumentException("Value is too long: " + value.Length);
                }

                // Runs after the length check, so an overlong non-ASCII value reports its length.
                if (!BytesUtil.CanAsciiEncode(value))
                {
                    throw new ArgumentException("Value must be ASCII encodable.");
                }
            }

            private void ValidateSize()
            {
                // Each side must be at least 10; 10x10 passes, 9x300 throws. There is no upper
                // bound.
                if (height < 10 || width < 10)
                {
                    throw new ArgumentException("Invalid size: " + height + " " + width);
                }
            }
        }
    }
}
