/*
 * Input carries what the user entered on the terminal. It holds a required input command code and
 * optional values: a confirmation, a function key, text, digits, a menu choice, a signature or a
 * barcode. Each optional value is left out when null.
 */
using Newtonsoft.Json;
using System;

namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects
{
    [JsonObject(MemberSerialization.OptIn)]
    internal class Input
    {
        /// <summary>
        /// Required code that tells which kind of input this is.
        /// </summary>
        [JsonProperty(PropertyName = "InputCommand", Required = Required.Always, ItemConverterType = typeof(EpasCodeTransportConverter<InputCommand>))]
        public InputCommand InputCommand;

        /// <summary>
        /// Nullable, so an unanswered confirmation is distinct from false.
        /// </summary>
        [JsonProperty(PropertyName = "ConfirmedFlag", NullValueHandling = NullValueHandling.Ignore)]
        public Boolean? ConfirmedFlag;

        [JsonProperty(PropertyName = "FunctionKey", NullValueHandling = NullValueHandling.Ignore)]
        public string FunctionKey;

        [JsonProperty(PropertyName = "TextInput", NullValueHandling = NullValueHandling.Ignore)]
        public string TextInput;

        /// <summary>
        /// Digits are kept as a string, so leading zeros survive.
        /// </summary>
        [JsonProperty(PropertyName = "DigitInput", NullValueHandling = NullValueHandling.Ignore)]
        public string DigitInput;

        /// <summary>
        /// Nullable menu index, left out when no menu entry was chosen.
        /// </summary>
        [JsonProperty(PropertyName = "MenuEntryNumber", NullValueHandling = NullValueHandling.Ignore)]
        public int? MenuEntryNumber;

        /// <summary>
        /// The JSON name Signature is mapped to the _vf_Signature field.
        /// </summary>
        [JsonProperty(PropertyName = "Signature", NullValueHandling = NullValueHandling.Ignore)]
        public _vf_Signature _vf_Signature;

        [JsonProperty(PropertyName = "OutputBarcode", NullValueHandling = NullValueHandling.Ignore)]
        public OutputBarcode OutputBarcode;
    }
}
