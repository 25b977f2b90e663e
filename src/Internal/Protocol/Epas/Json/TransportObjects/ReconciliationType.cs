/*
 * Reconciliation kinds paired with JsonString strings; SaleReconciliation is 0, so an unset field
 * holds it, and PreviousReconciliation is 3.
 */
using System;

namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects
{
    [Serializable]
    internal enum ReconciliationType
    {
        [JsonString("saleReconciliation")]
        SaleReconciliation,
        
        [JsonString("acquirerSynchronisation")]
        AcquirerSynchronisation,

        [JsonString("acquirerReconciliation")]
        AcquirerReconciliation,

        [JsonString("previousReconciliation")]
        PreviousReconciliation
    }
}
