/*
 * Holds a user ID and a password as plain strings, with no masking applied here.
 */
namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Common.Credentials
{
    internal class PlaintextUserPass
    {
        public string UserID;
        public string PlaintextPassword;
    }
}
