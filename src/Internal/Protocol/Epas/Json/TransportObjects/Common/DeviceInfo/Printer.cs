/*
 * Holds a printer's line length, nullable so an unreported length stays distinct from zero.
 */
namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Common.DeviceInfo
{
    internal class Printer
    {
        public int? LineLength;
    }
}
