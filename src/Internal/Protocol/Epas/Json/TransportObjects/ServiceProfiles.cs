/*
 * Service profiles paired with JsonString strings; PIN alone has an upper-case attribute string,
 * "PIN", while the others start in lower case, such as "oneTimeRes".
 */
using System;

namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects
{
    [Serializable]
    internal enum ServiceProfiles
    {
        [JsonString("synchro")]
        Synchro,

        [JsonString("oneTimeRes")]
        OneTimeRes,

        [JsonString("reservation")]
        Reservation,

        [JsonString("loyalty")]
        Loyalty,

        [JsonString("storedValue")]
        StoredValue,

        [JsonString("PIN")]
        PIN,

        [JsonString("cardReader")]
        CardReader
    }
}
