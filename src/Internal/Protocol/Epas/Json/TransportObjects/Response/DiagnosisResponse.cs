/*
 * Diagnosis body that reports the result, logged sale ids, terminal status and, for each acquirer,
 * whether it is reachable.
 */
namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Response
{
    internal class DiagnosisResponse
    {
        public Response Response;
        public string[] LoggedSaleID;

        public POIStatus POIStatus;
        public HostStatus[] HostStatus;
    }

    internal class HostStatus
    {
        public string AcquirerID;
        /// <summary>
        /// Null when the flag is absent from the JSON.
        /// </summary>
        public bool? IsReachableFlag;
    }
}
