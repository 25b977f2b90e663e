/*
 * Declares an empty logout payload that carries no fields of its own.
 */
namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Request
{
    internal class LogoutRequest
    {
    }
}
