/*
 * UNKNOWN comes first, so an unset ProtocolVersion defaults to it.
 */
namespace Ixdara.Vim.Internal.Protocol
{
    internal enum ProtocolVersion
    {
        UNKNOWN,
        EPAS_2_0
    }
}
