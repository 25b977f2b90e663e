/*
 * Names the two transport kinds: TCP networking and RS232 serial.
 */
namespace Ixdara.Vim.Internal.Transport
{
    enum VimTransportType
    {
        TCP, 
        RS232
    }
}
