/*
 * Turns EPAS message envelopes into compact JSON and back, using one shared settings object. Those
 * settings omit nulls, ignore unknown members, write enums as strings, format dates with
 * milliseconds and offset, and write decimals raw in invariant culture. Each serialiser wraps a
 * request or response in a new envelope, and a null input gives null. Parsing logs any failure and
 * returns null, unless debug mode makes it rethrow.
 */
using System;
using System.Globalization;
using NLog;
using Ixdara.Vim.Internal.Util;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Ixdara.Vim.Internal.Protocol.Epas.Json {
    internal class EpasMessageEnvelopeConverter {
        private static readonly NLog.Logger logger = LogManager.GetLogger(typeof(EpasMessageEnvelopeConverter).ToString());

        /// <summary>
        /// When true, ConvertJsonToEnvelope rethrows parse errors instead of logging them and
        /// returning null.
        /// </summary>
        private readonly bool forceCrashOnParsingErrors;
        private readonly JsonSerializerSettings jsonConvertDefaultSettings;

        public EpasMessageEnvelopeConverter(bool debugMode) {
            forceCrashOnParsingErrors = debugMode;

            jsonConvertDefaultSettings = new JsonSerializerSettings {
                NullValueHandling = NullValueHandling.Ignore,
                MissingMemberHandling = MissingMemberHandling.Ignore,
                DateFormatString="yyyy'-'MM'-'dd'T'HH':'mm':'ss.fffK"
            };
            jsonConvertDefaultSettings.Converters.Add(new StringEnumConverter());
            jsonConvertDefaultSettings.Converters.Add(new DecimalFormatConverter());
        }

        public class DecimalFormatConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType) {
                return objectType == typeof(decimal) || objectType == typeof(decimal?);
            }

            /// <summary>
            /// Writes the number unquoted in invariant culture, so 12.50m becomes 12.50 whatever
            /// the thread culture; a comma-decimal culture would otherwise give "12,50". Nothing is
            /// written for null.
            /// </summary>
            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) {
                if (value != null) {
                    writer.WriteRawValue(((decimal)value).ToString(CultureInfo.InvariantCulture));
                }
            }

            /// <summary>
            /// With CanRead false, Json.NET reads decimals in its default way and never calls
            /// ReadJson.
            /// </summary>
            public override bool CanRead => false;

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) {
                throw new NotSupportedException();
            }
        }

        public string ConvertRequestToJson(EpasSaleToPOIRequest request) {
            return request == null ?
                null :
                JsonConvert.SerializeObject(new EpasMessageEnvelope(request), Formatting.None, jsonConvertDefaultSettings);
        }

        public string ConvertResponseToJson(EpasSaleToPOIResponse response) {
            return response == null ? null :
                JsonConvert.SerializeObject(new EpasMessageEnvelope(response), Formatting.None, jsonConvertDefaultSettings);
        }

        public string ConvertEnvelopeToJson(EpasMessageEnvelope envelope) {
            return envelope == null ? null : JsonConvert.SerializeObject(envelope, Formatting.None, jsonConvertDefaultSettings);
        }

        /// <summary>
        /// A successful parse does not mean the message is well formed: fields missing from the
        /// text stay null, so callers still need EpasMessageEnvelope.IsValid.
        /// </summary>
        public EpasMessageEnvelope ConvertJsonToEnvelope(string text) {
            if (text == null) {
                return null;
            }

            EpasMessageEnvelope envelope = null;
            try {
                envelope = JsonConvert.DeserializeObject<EpasMessageEnvelope>(text, jsonConvertDefaultSettings);
            } catch (Exception e) {
                logger.Error(e, "Failed to parse received message: {0}", BytesUtil.ConvertToLogString(text));
                if (forceCrashOnParsingErrors) {
                    // A bare throw keeps the original exception and its stack trace.
                    throw;
                } else {
                    logger.Warn("Discarding message");
                }
            }

            return envelope;
        }
    }
}
