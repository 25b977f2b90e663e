/*
 * Input response body. It pairs the OutputResult of the prompt with an InputResult giving the
 * device, the qualifier, the result and the Input collected. Input holds the command plus
 * whichever value that command produced, such as a confirmation, function key, text, digits,
 * password, menu entry, signature or barcode.
 */
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Common;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Common.Barcode;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Request;

namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Response
{
    internal class Input
    {
        public InputCommand InputCommand;
        public bool? ConfirmedFlag;
        public string FunctionKey;
        public string TextInput;
        public string DigitInput;
        public string Password;
        /// <summary>
        /// Null when no menu entry was chosen, since the field is nullable and absent values stay
        /// unset.
        /// </summary>
        public int? MenuEntryNumber;
        public _vf_Signature _vf_Signature;
        public OutputBarcode OutputBarcode;
    }

    internal class InputResponse
    {
        public OutputResult OutputResult;
        public InputResult InputResult;
    }

    internal class InputResult
    {
        public Device Device;
        public InfoQualify InfoQualify;
        public Response Response;
        public Input Input;
    }
}
