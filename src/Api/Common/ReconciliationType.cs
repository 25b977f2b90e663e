/*
 * Two reconciliation kinds: acquirer reconciliation or the previous reconciliation.
 */
namespace Ixdara.Vim.Api.Common
{
    public enum ReconciliationType
    {
        AcquirerReconciliation,
        PreviousReconciliation
    }
}
