/*
 * Describes one output for a device, with its content, qualifier, optional signature bytes and
 * display-time and response settings.
 */
namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Common
{
    internal class DisplayOutput
    {
        public bool? ResponseRequiredFlag;
        public int? MinimumDisplayTime;

        public Device Device;
        public InfoQualify InfoQualify;
        public OutputContent OutputContent;
        public byte[] OutputSignature;
    }
}
