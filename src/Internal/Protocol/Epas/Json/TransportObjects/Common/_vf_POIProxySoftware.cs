/*
 * Names the proxy software application and version, with an optional UpdateFlag that stays null
 * unless set.
 */
namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Common
{
    internal class _vf_POIProxySoftware
    {
        public string ApplicationName;
        public string SoftwareVersion;
        public bool? UpdateFlag;
    }
}
