/*
 * Character height, single or double; single is the default.
 */
namespace Ixdara.Vim.Api.Common.TextFormatting
{
    public enum TextHeight
    {
        SingleHeight,
        DoubleHeight
    }
}
