/*
 * Diagnosis request body: POIID, a nullable host diagnosis flag and acquirer IDs.
 */
namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects {
    class DiagnosisRequest {
        public string POIID;
        public bool? HostDiagnosisFlag;
        public string[] AcquirerID;
    }
}
