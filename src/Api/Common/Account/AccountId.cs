/*
 * Holds an account id string and a timestamp that cannot be changed after construction. The
 * constructor rejects a null, empty or whitespace-only id, but stores the timestamp without
 * checks.
 */
using System;

namespace Ixdara.Vim.Api.Common.Account
{
    /// <summary>
    /// Account id.
    /// </summary>
    public class AccountId
    {
        private readonly string id;
        private readonly DateTime timestamp;

        public string Id
        {
            get { return id; }
        }

        public DateTime Timestamp
        {
            get { return timestamp; }
        }

        public AccountId(string id, DateTime timestamp)
        {
            if (string.IsNullOrWhiteSpace(id))
            {
                throw new ArgumentException("Account id is required.");
            }

            this.id = id;
            this.timestamp = timestamp;
        }

        /// <summary>
        /// Example output is AccountId{id='A1', timestamp=...}, where the timestamp uses DateTime's
        /// default string form.
        /// </summary>
        public override string ToString()
        {
            return "AccountId{" +
                "id='" + id + '\'' +
                ", timestamp=" + timestamp +
                '}';
        }


    }
}
