/*
 * PrintRequest wraps one PrintOutput that describes a document for the terminal to print. The
 * output carries a document qualifier, a response mode, optional print and signature flags, the
 * content and an optional signature.
 */
using Newtonsoft.Json;
using System;

namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects
{
    [JsonObject(MemberSerialization.OptIn)]
    internal class PrintOutput
    {
        /// <summary>
        /// Non-nullable enums with no Required setting. If missing on read they keep the enum's
        /// default value, and they are always written.
        /// </summary>
        [JsonProperty(PropertyName = "DocumentQualifier", ItemConverterType = typeof(EpasCodeTransportConverter<DocumentQualifier>))]
        public DocumentQualifier DocumentQualifier;

        [JsonProperty(PropertyName = "ResponseMode", ItemConverterType = typeof(EpasCodeTransportConverter<ResponseMode>))]
        public ResponseMode ResponseMode;

        /// <summary>
        /// Nullable flags, left out when not set.
        /// </summary>
        [JsonProperty(PropertyName = "IntegratedPrintFlag", NullValueHandling = NullValueHandling.Ignore)]
        public Boolean? IntegratedPrintFlag;

        [JsonProperty(PropertyName = "RequiredSignatureFlag", NullValueHandling = NullValueHandling.Ignore)]
        public Boolean? RequiredSignatureFlag;

        /// <summary>
        /// Content has no null setting, so a null value follows the serializer's default.
        /// </summary>
        [JsonProperty(PropertyName = "OutputContent")]
        public OutputContent OutputContent;

        /// <summary>
        /// Optional signature text, left out when null.
        /// </summary>
        [JsonProperty(PropertyName = "OutputSignature", NullValueHandling = NullValueHandling.Ignore)]
        public string OutputSignature;
    }


    [JsonObject(MemberSerialization.OptIn)]
    internal class PrintRequest
    {
        /// <summary>
        /// The single output block of the request.
        /// </summary>
        [JsonProperty(PropertyName = "PrintOutput")]
        public PrintOutput PrintOutput;
    }
}
