/*
 * Input request body: optional display output and the input data. That data names the device, info
 * qualifier and command, with optional limits on time, length and decimals, a default string, a
 * mask and the entry direction.
 */
namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects {
    class InputRequest {
        public DisplayOutput DisplayOutput;//Optional
        public InputData InputData;
    }

    internal class InputData {
        public Device Device;
        public InfoQualify InfoQualify;
        public InputCommand InputCommand;
        /// <summary>
        /// Every optional setting here is nullable, so any left unset is omitted rather than sent
        /// as false or 0.
        /// </summary>
        public bool? NotifyCardInputFlag; //Optional
        public int? MaxInputTime; //Optional
        public bool? ImmediateResponseFlag;//Optional
        public int? MinLength; //Optional
        public int? MaxLength; //Optional
        public int? MaxDecimalLength; //Optional
        public bool? WaitUserValidationFlag; //Optional
        public string DefaultInputString; //Optional
        public string StringMask; //Optional
        public bool? FromRightToLeftFlag; //Optional
    }
}
