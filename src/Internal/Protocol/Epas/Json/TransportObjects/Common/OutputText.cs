/*
 * Describes one text segment with its position, colour, character size and style, alignment and
 * line ending, each nullable so unset stays distinct from Black or Single.
 */
namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Common
{
    internal class OutputText
    {
        public string Text;
        public int? CharacterSet;
        public string Font;
        public int? StartRow;
        public int? StartColumn;
        public Color? Color;
        public CharacterWidth? CharacterWidth;
        public CharacterHeight? CharacterHeight;
        public CharacterStyle? CharacterStyle;
        public Alignment? Alignment;
        public bool? EndOfLineFlag;
    }
}
