/*
 * Account selection objects: a request carrying account items and search criteria by status and
 * operator.
 */
using System;

namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects {
    class AccountSelectionRequest {
        public AccountItem[] AccountItem;
    }

    internal class AccountSearchCriteria {
        public AccountStatus[] AccountStatus;
        public string OperatorID; //Optional
    }

    internal class AccountItem {
        public SaleAccountID SaleAccountID;
        public AccountStatus AccountStatus;
        public string AccountLockedBy; //Optional
        public string OperatorID; //Optional
        public string Currency;
        /// <summary>
        /// TotalAmount is non-nullable, so it is always written, as 0 when unset; RemainingAmount
        /// is omitted when null.
        /// </summary>
        public decimal TotalAmount;
        public decimal? RemainingAmount; //Optional
    }

    internal class SaleAccountID {
        public string AccountID;
        public DateTime TimeStamp;
    }
}
