/*
 * Account kinds, each tied to the string in its JsonString attribute. Default is listed first, so
 * it is the zero value that any unset AccountType field holds.
 */
using System;

namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects
{
    [Serializable]
    internal enum AccountType
    {
        [JsonString("default")]
        Default,
        
        [JsonString("savings")]
        Savings,

        [JsonString("checking")]
        Checking,

        [JsonString("creditCard")]
        CreditCard,

        [JsonString("universal")]
        Universal,

        [JsonString("investment")]
        Investment,

        [JsonString("cardTotals")]
        CardTotals,

        [JsonString("epurseCard")]
        EpurseCard
    }
}
