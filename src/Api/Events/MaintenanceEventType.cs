/*
 * Seven terminal maintenance event kinds, from BeginMaintenance to SaleWakeUp.
 */
namespace Ixdara.Vim.Api.Events
{
    public enum MaintenanceEventType
    {
        BeginMaintenance,
        EndMaintenance,
        Shutdown,
        Initialised,
        OutOfOrder,
        SecurityAlarm,
        SaleWakeUp
    }
}
