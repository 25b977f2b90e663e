/*
 * Print content formats: plain text or predefined.
 */
namespace Ixdara.Vim.Api.DeviceRequests.Print
{
    public enum PrintFormatType
    {
        Text,
        Predefined
    }
}
