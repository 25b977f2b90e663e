/*
 * Ten service kinds: printing or emailing the last receipt and the X and Z reports, plus four
 * terminal tasks.
 */
namespace Ixdara.Vim.Api.Common
{
    public enum ServiceIdentificationType
    {
        PrintLastReceipt,
        PrintXReport,
        PrintZReport,
        EmailLastReceipt,
        EmailXReport,
        EmailZReport,
        GatewayConnectionTest,
        AcquirerReconciliation,
        SendOfflineTransactions,
        RebootTerminal
    }
}
