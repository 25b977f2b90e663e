/*
 * Answers an input request received through IInputRequestListener.OnInputRequest with text, a
 * signature, a Yes/No confirmation or a cancel.
 */
using Ixdara.Vim.Api.Common.SignatureCapture;

namespace Ixdara.Vim.Api.DeviceRequests.Input
{
    public interface IInputReceiver
    {
        void InputText(string text);

        void InputSignature(Signature signature);

        void InputConfirmation(ConfirmType confirmType);

        void InputCancel();
    }
}
