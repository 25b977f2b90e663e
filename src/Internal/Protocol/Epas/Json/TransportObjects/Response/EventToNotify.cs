/*
 * Lists the events a response in this namespace can notify. As no number is given, each member
 * takes its declaration position, counted from zero.
 */
namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Response
{
    #region Usings

    using System.Diagnostics.CodeAnalysis;

    #endregion

    // Ignore Spelling: Epas

    /// <summary>
    /// The EventToNotify enum.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1028:EnumStorageShouldBeInt32", Justification = "Reviewed. Suppression is OK here.")]
    internal enum EventToNotify
    {
        /// <summary>
        /// BeginMaintenance is 0 and doubles as the default value, and SaleWakeUp is 15.
        /// </summary>
        BeginMaintenance,
        EndMaintenance,
        Shutdown,
        Initialised,
        OutOfOrder,
        Completed,
        Abort,
        SecurityAlarm,
        StopAssistance,
        CardInserted,
        CardRemoved,
        Reject,
        BarcodeScanned,
        BeginSleep,
        EndSleep,
        SaleWakeUp,
    }
}
