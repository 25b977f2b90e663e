using System;
using Ixdara.Vim.Api.Common.Content;

namespace Ixdara.Vim.Api.Common.Receipt
{

    /// <summary>
    ///     Receipt content.
    /// </summary>
    public class ReceiptContent
    {
        private readonly ReceiptFormatType? format;
        private readonly ContentText text;

        /// <summary>
        ///     Format of the content.
        /// </summary>
        public ReceiptFormatType? Format => format;

        /// <summary>
        ///     Contains human readable characters. The maximum width of the content is depending on the printing capabilities of
        ///     the POI.
        ///     Chars above the limit will be truncated.
        /// </summary>
        public ContentText Text => text;

        /// <inheritdoc/>
        public override string ToString()
        {
            // Text is appended on a new line only when the format is Text; a missing text prints
            // as "text=" with nothing after.
            return $"ReceiptContent{{format={format}{(format == ReceiptFormatType.Text ? ", text=" + (text == null ? string.Empty : Environment.NewLine + text.PlainText) : string.Empty)}}}";
        }

        private ReceiptContent(Builder builder)
        {
            format = builder.format;
            text = builder.text;
        }

        /// <summary>
        ///     Receipt content builder.
        /// </summary>
        public class Builder
        {
            internal ReceiptFormatType? format;
            internal ContentText text;

            /// <summary>
            ///     Set format of the content.
            /// </summary>
            /// <param name="val">format of the content.</param>
            /// <returns>Builder</returns>
            public Builder Format(ReceiptFormatType? val)
            {
                format = val;
                return this;
            }

            /// <summary>
            ///     Set text.
            /// </summary>
            /// <param name="val">text.</param>
            /// <returns>Builder</returns>
            public Builder Text(ContentText val)
            {
                text = val;
                return this;
            }

            /// <summary>
            ///     Build receipt content object.
            /// </summary>
            /// <returns>Receipt content object.</returns>
            public ReceiptContent Build()
            {
                ValidateParameters();

                return new ReceiptContent(this);
            }

            private void ValidateParameters()
            {
                // Format is required, but text is not, even when the format is Text.
                if (!format.HasValue)
                {
                    throw new ArgumentException("Format type is required.");
                }
            }
        }
    }
}
