/*
 * Signature image formats; PNG is the sole member.
 */
namespace Ixdara.Vim.Api.Common.SignatureCapture
{
    public enum ImageFormatType
    {
        PNG
    }
}
