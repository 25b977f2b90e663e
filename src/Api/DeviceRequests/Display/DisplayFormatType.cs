/*
 * Display content formats: text, predefined content or signature.
 */
namespace Ixdara.Vim.Api.DeviceRequests.Display
{
    public enum DisplayFormatType
    {
        Text,
        Predefined,
        Signature
    }
}
