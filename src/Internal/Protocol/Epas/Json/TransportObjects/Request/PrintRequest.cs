/*
 * Asks for a document to be printed; PrintOutput names the document kind, response timing, print
 * and signature flags and the content.
 */
namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Request
{
    using Common;
    internal class PrintRequest
    {
        public PrintOutput PrintOutput;
    }

    internal class PrintOutput
    {
        public DocumentQualifier DocumentQualifier;
        /// <summary>
        /// Defaults to PrintEnd when unset.
        /// </summary>
        public ResponseMode ResponseMode;
        public bool? IntegratedPrintFlag;
        public bool? RequiredSignatureFlag;
        public OutputContent OutputContent;
        public string OutputSignature;
    }
}
