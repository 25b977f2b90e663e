/*
 * Compile-time identity of the library and the integration protocols it supports. Each protocol is
 * built through IntegrationProtocol.Builder when the class is initialized, so a blank name or
 * version would fail the first access to this class.
 */
using System.Reflection;

namespace Ixdara.Vim.Internal.Global
{
    internal static class BuildGeneratedConfig
    {
        public const string VimType = "vim-net";
        public static readonly string VimVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString(3);
        public static readonly IntegrationProtocol EpasRetailerProtocol = new IntegrationProtocol.Builder().ProtocolName("EPAS").ProtocolVersion("2.0").Build();
        public static readonly IntegrationProtocol VfNexoRetailerProtocol = new IntegrationProtocol.Builder().ProtocolName("VF-NEXO-RETAILER").ProtocolVersion("1.0").Build();
        public static readonly IntegrationProtocol VfNexoRetailerProtocolGpa = new IntegrationProtocol.Builder().ProtocolName("VF-NEXO-RETAILER-GPA").ProtocolVersion("1.0").Build();

        /// <summary>
        /// Lists the supported protocols in the order VF-NEXO-RETAILER, EPAS, VF-NEXO-RETAILER-GPA.
        /// </summary>
        public static readonly IntegrationProtocol[] VimSupportedProtocols = { VfNexoRetailerProtocol, EpasRetailerProtocol, VfNexoRetailerProtocolGpa };
    }
}
