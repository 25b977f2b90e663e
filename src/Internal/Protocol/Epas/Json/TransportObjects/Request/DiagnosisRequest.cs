/*
 * Asks for diagnosis of a POI, optionally including the host and specific acquirers.
 */
namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Request
{
    internal class DiagnosisRequest
    {
        public string POIID;
        public bool? HostDiagnosisFlag;
        public string[] AcquirerID;
    }
}
