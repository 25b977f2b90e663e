/*
 * Turns outgoing GPA requests and responses into compact JSON and parses incoming text into a
 * GpaMessageEnvelope, all through one shared settings object. With those settings nulls are
 * omitted, unknown JSON members are ignored, enums are written as names, dates carry milliseconds
 * and an offset, and decimals use invariant culture. Each Convert method returns null for null
 * input. Parsing also returns null on failure, unless the converter was built in debug mode, in
 * which case the exception propagates.
 */
using System;
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using NLog;
using Ixdara.Vim.Internal.Protocol.Gpa.Json.TransportObjects;
using Ixdara.Vim.Internal.Util;

namespace Ixdara.Vim.Internal.Protocol.Gpa.Json
{
    internal class GpaMessageEnvelopeConverter
    {    
        /// <summary>
        /// Writes a decimal as raw number text in invariant culture, so 12.50m becomes 12.50 with
        /// its trailing zero and a dot separator on any machine culture.
        /// </summary>
        public class DecimalFormatConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType)
            {
                return objectType == typeof(Decimal) || objectType == typeof(Decimal?);
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                if (value != null)
                {
                    writer.WriteRawValue(((Decimal) value).ToString(CultureInfo.InvariantCulture));
                }
            }

            /// <summary>
            /// With CanRead false, Json.NET reads decimals its default way and never calls
            /// ReadJson.
            /// </summary>
            public override bool CanRead
            {
                get { return false; }
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                throw new NotSupportedException("Reading is not supported by this converter.");
            }
        }

        private readonly bool forceCrashOnParsingErrors;
        private readonly JsonSerializerSettings jsonConvertDefaultSettings;
        private static readonly Logger logger = LogManager.GetLogger(typeof(GpaMessageEnvelopeConverter).ToString());

        public GpaMessageEnvelopeConverter(bool debugMode)
        {
            forceCrashOnParsingErrors = debugMode;
            // In the date format, K writes the offset, or Z for UTC values, and nothing for values
            // of unspecified kind.
            jsonConvertDefaultSettings = new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore,
                MissingMemberHandling = MissingMemberHandling.Ignore,
                DateFormatString = "yyyy'-'MM'-'dd'T'HH':'mm':'ss.fffK"
            };
            // Enums are written and read by name rather than by numeric value.
            jsonConvertDefaultSettings.Converters.Add(new StringEnumConverter());
            jsonConvertDefaultSettings.Converters.Add(new DecimalFormatConverter());
        }

        public string ConvertRequestToJson(GpaSaleToPOIRequest request)
        {
            if (request == null)
            {
                return null;
            }

            // Wrapping gives the JSON a top-level SaleToPOIRequest property; the envelope's empty
            // response field is left out because of NullValueHandling.Ignore.
            GpaMessageEnvelope gpaMessageEnvelope = new GpaMessageEnvelope(request);
            return JsonConvert.SerializeObject(gpaMessageEnvelope, Formatting.None, jsonConvertDefaultSettings);
        }

        public string ConvertResponseToJson(GpaSaleToPOIResponse response)
        {
            if (response == null)
            {
                return null;
            }

            GpaMessageEnvelope gpaMessageEnvelope = new GpaMessageEnvelope(response);
            return JsonConvert.SerializeObject(gpaMessageEnvelope, Formatting.None, jsonConvertDefaultSettings);
        }

        public string ConvertEnvelopeToJson(GpaMessageEnvelope envelope)
        {
            if (envelope == null)
            {
                return null;
            }

            return JsonConvert.SerializeObject(envelope, Formatting.None, jsonConvertDefaultSettings);
        }

        public GpaMessageEnvelope ConvertJsonToEnvelope(string text)
        {
            if (text == null)
            {
                return null;
            }

            GpaMessageEnvelope gpaMessageEnvelope = null;
            try
            {
                gpaMessageEnvelope = JsonConvert.DeserializeObject<GpaMessageEnvelope>(text, jsonConvertDefaultSettings);
            }
            catch (Exception e)
            {
                logger.Error(e, "Failed to parse received message: {0}", BytesUtil.ConvertToLogString(text));
                if (forceCrashOnParsingErrors)
                {
                   // A bare throw keeps the original stack trace.
                   throw; 
                }
                logger.Warn("Discarding message");
            }

            // Stays null after a swallowed failure, so callers must check for null.
            return gpaMessageEnvelope;
        }
    }
}
