/*
 * Requests user input. InputRequest pairs a prompt to display with InputData, which names the
 * device, qualifier and command and sets optional limits on time, length, decimals, mask and
 * direction.
 */
namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Request
{
    using Common;
    internal class InputRequest
    {
        public DisplayOutput DisplayOutput;
        public InputData InputData;
    }

    internal class InputData
    {

        /// <summary>
        /// These three are non-nullable, so when unset they read as CardReader, Subsequent and
        /// GetAlphanumericKeyed.
        /// </summary>
        public Device Device;
        public InfoQualify InfoQualify;
        public InputCommand InputCommand;
        public bool? NotifyCardInputFlag;
        public int? MaxInputTime;
        public bool? ImmediateResponseFlag;
        public int? MinLength;
        public int? MaxLength;
        public int? MaxDecimalLength;
        public bool? WaitUserValidationFlag;
        public string DefaultInputString;
        public string StringMask;
        public bool? FromRightToLeftFlag;
    }
}
