using Ixdara.Vim.Api.Common;

namespace Ixdara.Vim.Internal.Global
{
    internal static class VimGlobal
    {
        /// <summary>
        /// The default ECR language.
        /// </summary>
        public static LanguageType DefaultEcrLanguage { get; set; } = LanguageType.English;

        /// <summary>
        /// The default currency.
        /// </summary>
        public static CurrencyType DefaultCurrency { get; set; } = CurrencyType.EUR;

        /// <summary>
        /// Current default transaction id.
        /// </summary>
        private static int defaultTransactionId = 1;

        /// <summary>
        /// Values of zero or below are ignored silently, so the id always stays positive.
        /// </summary>
        public static int DefaultTransactionId
        {
            get
            {
                return defaultTransactionId;
            }
            set
            {
                if (value > 0)
                {
                    defaultTransactionId = value;
                }
            }
        }

        /// <summary>
        /// Maximum possible amount in major units.
        /// </summary>
        public static readonly decimal MaxAmount = new decimal(276447231, 23283, 0, false, 6);
    }
}
