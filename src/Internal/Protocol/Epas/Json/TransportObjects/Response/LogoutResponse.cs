namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Response
{
    /// <summary>
    /// The Logout category is valid once this body exists, even if Response is null.
    /// </summary>
    internal class LogoutResponse
    {
        public Response Response;
    }
}
