/*
 * Selects which of the three independent counters VimIdGenerator advances.
 */
namespace Ixdara.Vim.Internal.Id
{
    internal enum VimIdType
    {
        Transaction,
        Service,
        Device
    }
}
