/*
 * Text weight, Normal or Bold; Normal is the default.
 */
namespace Ixdara.Vim.Api.Common.TextFormatting
{
    public enum TextStyle
    {
        Normal,
        Bold
    }
}
