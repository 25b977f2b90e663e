using System;
using NLog;
using Ixdara.Vim.Internal.Global;
using Ixdara.Vim.Internal.Id;

namespace Ixdara.Vim.Api.Common
{

    /// <summary>
    ///     Object containing the transaction Id with a timestamp, used to correlate Requests with Responses and to include
    ///     in a logging.
    /// </summary>
    public class TransactionId
    {
        private static readonly Logger logger = LogManager.GetLogger(typeof(TransactionId).ToString());

        private readonly string id;
        private readonly DateTime timestamp;

        /// <summary>
        ///     Transaction ID.
        /// </summary>
        public string Id => id;

        /// <summary>
        ///     Transaction timestamp.
        /// </summary>
        public DateTime Timestamp => timestamp;

        /// <summary>
        ///     Constructs new TransactionId.
        /// </summary>
        /// <param name="id">non null transaction ID.</param>
        /// <param name="timestamp">non unspecified timestamp.</param>
        public TransactionId(string id, DateTime timestamp)
        {
            // Only null is rejected; an empty or blank id is accepted.
            if (id == null)
            {
                throw new ArgumentException("Id is required.");
            }

            // Local and Utc timestamps are accepted; Unspecified is rejected so the value cannot
            // be read as the wrong zone.
            if (timestamp.Kind == DateTimeKind.Unspecified)
            {
                throw new ArgumentException("Invalid timestamp: DateTime.Kind is Unspecified.");
            }

            this.id = id;
            this.timestamp = timestamp;
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            return $"TransactionId{{id='{id}', timestamp={timestamp}}}";
        }

        /// <summary>
        ///     Creates next TransactionId.
        /// </summary>
        /// <param name="lastTransactionId">last transaction ID to get an offset for a next transaction ID.</param>
        /// <returns>TransactionId</returns>
        public static TransactionId CreateNext(string lastTransactionId)
        {
            // Fallback id kept when parsing or generation throws, so CreateNext never throws for a
            // bad last id.
            string id = "1";
            try
            {
                // Null and empty both take the default path; whitespace is passed on to parsing,
                // which throws and falls back to "1".
                if (lastTransactionId != null && lastTransactionId.Length > 0)
                {
                    id = GenerateNextTransactionId(lastTransactionId);
                }
                else
                {
                    id = GetDefaultTransactionId();
                }
            }
            catch (Exception e)
            {
                // The exception is logged and swallowed; the caller still gets a TransactionId,
                // with id "1".
                logger.Error(e, "Error parsing last TransactionId: ");
            }

            // DateTime.Now has Kind Local, so the constructor's Unspecified check always passes
            // here.
            return new TransactionId(id, DateTime.Now);
        }

        private static string GenerateNextTransactionId(string lastTransactionId)
        {
            // int.Parse throws on non-numeric or out-of-range text, such as "abc" or "2147483648",
            // which CreateNext catches.
            return Convert.ToString(IdGenerator.GenerateNextId(int.Parse(lastTransactionId)));
        }

        private static string GetDefaultTransactionId()
        {
            return Convert.ToString(VimGlobal.DefaultTransactionId);
        }
    }
}
