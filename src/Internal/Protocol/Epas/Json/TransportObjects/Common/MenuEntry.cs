/*
 * One line of menu text with an optional tag such as EnterID or OKCancel.
 */
namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Common
{
    internal class MenuEntry
    {
        public string TextLine;
        public MenuEntryTag? MenuEntryTag;
    }
}
