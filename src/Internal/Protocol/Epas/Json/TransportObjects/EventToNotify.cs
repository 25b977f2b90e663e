/*
 * Events that can be notified, each paired with a JsonString string and numbered by position from
 * BeginMaintenance 0 to SaleWakeUp 15. Several come in pairs, such as begin and end maintenance,
 * begin and end sleep, and card inserted and removed; inserting a member anywhere shifts every
 * later number.
 */
using System;

namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects
{
    [Serializable]
    internal enum EventToNotify
    {
        [JsonString("beginMaintenance")]
        BeginMaintenance,

        [JsonString("endMaintenance")]
        EndMaintenance,

        [JsonString("shutdown")]
        Shutdown,

        [JsonString("initialised")]
        Initialised,

        [JsonString("outOfOrder")]
        OutOfOrder,

        [JsonString("completed")]
        Completed,

        /// <summary>
        /// The attribute string "abort" is the same text that MessageCategory.Abort carries, yet
        /// the two belong to separate types.
        /// </summary>
        [JsonString("abort")]
        Abort,

        [JsonString("securityAlarm")]
        SecurityAlarm,

        [JsonString("stopAssistance")]
        StopAssistance,

        [JsonString("cardInserted")]
        CardInserted,

        [JsonString("cardRemoved")]
        CardRemoved,

        [JsonString("reject")]
        Reject,

        [JsonString("barcodeScanned")]
        BarcodeScanned,

        [JsonString("beginSleep")]
        BeginSleep,

        [JsonString("endSleep")]
        EndSleep,

        [JsonString("saleWakeUp")]
        SaleWakeUp
    }
}
