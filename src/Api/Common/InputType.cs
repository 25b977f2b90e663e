/*
 * Input kinds; Barcode is the only member, so it is also the default.
 */
namespace Ixdara.Vim.Api.Common
{
    public enum InputType
    {
        Barcode
    }
}
