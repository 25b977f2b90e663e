/*
 * References predefined content by ID and language, both stored as strings rather than the
 * matching enums.
 */
namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Common
{
    internal class PredefinedContent
    {
        public string ReferenceID;
        public string Language;
    }
}
