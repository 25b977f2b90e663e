/*
 * Holds an ordered list of formatted text pieces and derives a plain-text view by joining their
 * Text values. The built object keeps the same list instance the builder was given, so later edits
 * to that list show through. A null or unset list becomes an empty one.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Ixdara.Vim.Api.Common.Content
{
    /// <summary>
    /// (Formatted) text to be sent as part of request or as display instructions.
    /// </summary>
    public class ContentText
    {
        private readonly List<FormattedText> formattedTexts;

        public List<FormattedText> FormattedTexts
        {
            get { return formattedTexts; }
        }

        /// <summary>
        /// Recomputed on every read. Example: the pieces "Total: " and "12.50" give "Total: 12.50";
        /// no separator is added.
        /// </summary>
        public string PlainText
        {
            get { return BuildPlainText(); }
        }

        public override string ToString()
        {
            // Each element prints through FormattedText.ToString, and the elements are separated
            // by ", ".
            return "ContentText{" +
                   "formattedTexts=[" + string.Join(", ", formattedTexts) + "]" +
                   '}';
        }

        private ContentText(Builder builder)
        {
            formattedTexts = builder.formattedTexts ?? new List<FormattedText>(0);
        }

        private string BuildPlainText()
        {
            if (formattedTexts == null || formattedTexts.Count == 0)
            {
                return string.Empty;
            }

            StringBuilder stringBuilder = new StringBuilder();
            foreach (FormattedText formattedText in formattedTexts)
            {
                // Appending a null Text adds nothing, so that piece simply does not appear.
                stringBuilder.Append(formattedText.Text);
            }

            return stringBuilder.ToString();
        }
        
        public class Builder
        {
            internal List<FormattedText> formattedTexts;

            public Builder()
            {
            }

            public Builder FormattedTexts(List<FormattedText> val)
            {
                formattedTexts = val;
                return this;
            }
        
            public ContentText Build()
            {
                return new ContentText(this);
            }
        }
    }
}
