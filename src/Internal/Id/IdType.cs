/*
 * Internal identifier categories: transaction, service and device.
 */
namespace Ixdara.Vim.Internal.Id
{
    internal enum IdType
    {
        Transaction,
        Service,
        Device
    }
}
