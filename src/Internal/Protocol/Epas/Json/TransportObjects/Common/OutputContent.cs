/*
 * Carries output in one of several forms, such as a predefined reference, text lines, XHTML bytes,
 * menu entries, a barcode or a signature; OutputFormat defaults to Text.
 */
namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Common
{
    using Barcode;
    internal class OutputContent
    {
        public OutputFormat OutputFormat;
        public PredefinedContent PredefinedContent;
        public OutputText[] OutputText;
        public byte[] OutputXHTML;
        public MenuEntry[] MenuEntry;
        public OutputBarcode OutputBarcode;
        public _vf_OutputSignature _vf_OutputSignature;
    }
}
