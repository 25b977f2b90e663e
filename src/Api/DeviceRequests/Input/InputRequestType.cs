/*
 * Kinds of input requested: text, password, email, signature or confirmation.
 */
namespace Ixdara.Vim.Api.DeviceRequests.Input
{
    public enum InputRequestType
    {
        Text,
        Password,
        Email,
        SignatureCapture,
        Confirmation
    }
}
