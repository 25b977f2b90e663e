/*
 * Horizontal text alignment; Left is the default value.
 */
namespace Ixdara.Vim.Api.Common.TextFormatting
{
    public enum TextAlignment
    {
        Left,
        Right,
        Centered
    }
}
