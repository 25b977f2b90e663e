/*
 * Name, version and a nullable update flag for the _vf_POIProxySoftware login section.
 */
namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects {
    internal class _vf_POIProxySoftware {
        public string ApplicationName;
        public string SoftwareVersion;
        public bool? UpdateFlag;
    }
}
