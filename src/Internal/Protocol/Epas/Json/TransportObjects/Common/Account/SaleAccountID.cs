using System;

namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Common.Account
{
    /// <summary>
    ///     Account related information returned by the device
    /// </summary>
    internal class SaleAccountID
    {
        /// <summary>
        ///     Account object ID
        /// </summary>
        public string AccountID;

        /// <summary>
        ///     Timestamp of the account object. Combining with AccountID will uniquely identify the account object
        /// </summary>
        public DateTime TimeStamp;
    }
}
