/*
 * Carries an admin service identification as a plain string rather than as the
 * ServiceIdentification enum.
 */
namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Request
{
    internal class AdminRequest
    {
        public string ServiceIdentification;
    }
}
