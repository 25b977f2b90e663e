/*
 * Describes one piece of text to print, together with its style, height, width, alignment and
 * whether the line ends after it. Build checks only the text: it must be non-null and pass
 * BytesUtil.CanUTF8Encode, otherwise ArgumentException is thrown. Style, height, width and
 * alignment are copied as given. The end-of-line flag starts as true, so each element ends its
 * line unless the caller sets the flag to false to continue on the same line.
 */
using System;
using Ixdara.Vim.Api.Common.TextFormatting;
using Ixdara.Vim.Internal.Util;

namespace Ixdara.Vim.Api.Common.Print
{
    /// <summary>
    /// Text with the specified style, width and height. Supported fonts are so called linear fonts and the width and height
    /// defines scaling of the font. All print elements are printed on their own line by default but text may be left open
    /// to allow further data to be printed together on the same line.
    /// </summary>
    public class TextPrintElement : PrintElement
    {
        private readonly string text;
        private readonly TextStyle textStyle;
        private readonly TextHeight textHeight;
        private readonly TextWidth textWidth;
        private readonly TextAlignment textAlignment;
        private readonly bool endOfLineFlag;

        public string Text
        {
            get { return text; }
        }

        public TextStyle TextStyle
        {
            get { return textStyle; }
        }

        public TextHeight TextHeight
        {
            get { return textHeight; }
        }

        public TextWidth TextWidth
        {
            get { return textWidth; }
        }

        public TextAlignment TextAlignment
        {
            get { return textAlignment; }
        }

        public bool EndOfLineFlag
        {
            get { return endOfLineFlag; }
        }

        public override string ToString()
        {
            return "TextPrintElement{" +
                "text='" + text + '\'' +
                ", textStyle=" + textStyle +
                ", textHeight=" + textHeight +
                ", textWidth=" + textWidth +
                ", textAlignment=" + textAlignment +
                ", endOfLineFlag=" + endOfLineFlag + 
                '}';
        }

        private TextPrintElement(Builder builder)
        {
            text = builder.text;
            textStyle = builder.textStyle;
            textHeight = builder.textHeight;
            textWidth = builder.textWidth;
            textAlignment = builder.textAlignment;
            endOfLineFlag = builder.endOfLineFlag;
        }

        public class Builder
        {
            internal string text;
            /// <summary>
            /// Formatting values that are never set keep their type's default, and Build does not
            /// check them.
            /// </summary>
            internal TextStyle textStyle;
            internal TextHeight textHeight;
            internal TextWidth textWidth;
            internal TextAlignment textAlignment;
            /// <summary>
            /// Example: "Qty:" built with EndOfLineFlag(false), followed by "3" with the default
            /// true, prints both on one line.
            /// </summary>
            internal bool endOfLineFlag = true;

            public Builder()
            {
            }

            public Builder Text(string val)
            {
                text = val;
                return this;
            }

            public Builder TextStyle(TextStyle val)
            {
                textStyle = val;
                return this;
            }

            public Builder TextHeight(TextHeight val)
            {
                textHeight = val;
                return this;
            }

            public Builder TextWidth(TextWidth val)
            {
                textWidth = val;
                return this;
            }

            public Builder TextAlignment(TextAlignment val)
            {
                textAlignment = val;
                return this;
            }

            public Builder EndOfLineFlag(bool val)
            {
                endOfLineFlag = val;
                return this;
            }

            public TextPrintElement Build()
            {
                ValidateText();
                return new TextPrintElement(this);
            }

            private void ValidateText()
            {
                // Only null is refused; an empty string passes and is built.
                if (text == null)
                {
                    throw new ArgumentException("Text is required.");
                }

                if (!BytesUtil.CanUTF8Encode(text))
                {
                    throw new ArgumentException("Not possible to UTF-8 encode text: " + text);
                }
            }
        }
    }
}
