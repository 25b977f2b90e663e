/*
 * Kinds of screen addition: text or image.
 */
namespace Ixdara.Vim.Api.Common.TerminalScreen
{
    public enum ScreenAdditionType
    {
        Text,
        Image
    }
}
