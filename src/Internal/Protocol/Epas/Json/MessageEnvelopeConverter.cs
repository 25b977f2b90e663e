/*
 * Turns MessageEnvelope objects into JSON text and back with Newtonsoft.Json, using one settings
 * object built in the constructor for both directions. ToText writes compact JSON. ToMessage logs
 * any parse failure. In debug mode it then rethrows the exception, and otherwise it returns null.
 * The nested DecimalFormatConverter handles how decimals are written, and reading decimals is left
 * to the library.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using NLog;
using System;
using System.Globalization;
using Ixdara.Vim.Internal.Global;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects;
using Ixdara.Vim.Internal.Util;

namespace Ixdara.Vim.Internal.Protocol.Epas.Json
{
    internal class MessageEnvelopeConverter
    {

        private static readonly Logger logger = LogManager.GetLogger(typeof(MessageEnvelopeConverter).ToString());

        private readonly JsonSerializerSettings jsonConvertDefaultSettings;
        /// <summary>
        /// Read once, when the converter is built. It is false when there is no VimGlobal instance.
        /// </summary>
        private readonly bool forceCrashOnParsingErrors = VimGlobal.GetInstance()?.Config.DebugMode ?? false;

        public MessageEnvelopeConverter()
        {
            // Null fields are left out of the output, so unset bodies and optional values are not
            // sent. Incoming JSON may carry properties that have no matching field.
            jsonConvertDefaultSettings = new JsonSerializerSettings()
            {
                NullValueHandling = NullValueHandling.Ignore,
                MissingMemberHandling = MissingMemberHandling.Ignore,
                DateFormatString = "yyyy'-'MM'-'dd'T'HH':'mm':'ss.fffK",
            };
            // Enums are written and read as their names instead of their numbers.
            jsonConvertDefaultSettings.Converters.Add(new StringEnumConverter());
            jsonConvertDefaultSettings.Converters.Add(new DecimalFormatConverter());
        }

        public string ToText(MessageEnvelope message)
        {
            return JsonConvert.SerializeObject(message, Formatting.None, jsonConvertDefaultSettings);
        }

        public MessageEnvelope ToMessage(string text)
        {
            // Stays null when parsing fails, so callers must check for null before using the
            // result.
            MessageEnvelope message = null;
            try
            {
                message = JsonConvert.DeserializeObject<MessageEnvelope>(text, jsonConvertDefaultSettings);
            }
            catch (Exception e) 
			{
                logger.Error(e, "Failed to parse received message: {0}", BytesUtil.ConvertToLogString(text));
                if (forceCrashOnParsingErrors)
                {
                    throw e;
                }
                else
                {
                    logger.Warn("Discarding message");
                }
            }

            return message;
        }

        public class DecimalFormatConverter : JsonConverter
        {
            public override Boolean CanConvert(Type objectType)
            {
                // Covers both decimal and nullable decimal fields.
                return objectType == typeof(decimal) || objectType == typeof(decimal?);
            }

            public override void WriteJson(JsonWriter writer, Object value, JsonSerializer serializer)
            {
                if (value != null)
                    writer.WriteRawValue(((decimal)value).ToString(CultureInfo.InvariantCulture));
            }

            /// <summary>
            /// Returning false here makes Newtonsoft parse decimals itself, so ReadJson is never
            /// called.
            /// </summary>
            public override bool CanRead
            {
                get { return false; }
            }

            public override Object ReadJson(JsonReader reader, Type objectType, Object existingValue, JsonSerializer serializer)
            {
                throw new NotSupportedException();
            }
        }
    }
}
