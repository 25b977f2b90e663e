/*
 * Yes or No answer passed to IInputReceiver.InputConfirmation.
 */
namespace Ixdara.Vim.Api.DeviceRequests.Input
{
    public enum ConfirmType
    {
        Yes,
        No
    }
}
