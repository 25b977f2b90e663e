/*
 * Immutable holder for one text string, built through a chained Builder with no checks, so the
 * text may be null or empty. ContentText concatenates these values to form its plain-text view.
 */
namespace Ixdara.Vim.Api.Common.Content
{
    /// <summary>
    /// Formatted text.
    /// </summary>
    public class FormattedText
    {
        private readonly string text;

        public string Text
        {
            get { return text; }
        }

        public override string ToString()
        {
            return "FormattedText{" +
                "text='" + text + '\'' +
                '}';
        }

        private FormattedText(Builder builder)
        {
            text = builder.text;
        }

        public class Builder
        {
            internal string text;

            public Builder()
            {
            }

            public Builder Text(string val)
            {
                text = val;
                return this;
            }

            public FormattedText Build()
            {
                return new FormattedText(this);
            }
        }
    }
}
