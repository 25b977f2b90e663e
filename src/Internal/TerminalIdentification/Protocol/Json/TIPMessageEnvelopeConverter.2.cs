/*
 * Converts identification envelopes to and from JSON text with Newtonsoft.Json. Each static entry
 * point builds a fresh converter, whose constructor prepares the serializer settings, and then
 * runs one conversion. A parsing failure is logged and yields a null envelope. When the global
 * debug flag is set, the exception is rethrown instead.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using NLog;
using Ixdara.Vim.Internal.Global;
using Ixdara.Vim.Internal.TerminalIdentification.Protocol.Json.TransportObjects;

namespace Ixdara.Vim.Internal.TerminalIdentification.Protocol.Json
{
    internal class TIPMessageEnvelopeConverter
    {
        private static readonly Logger logger =
            LogManager.GetLogger(typeof(TIPMessageEnvelopeConverter).ToString());

        private readonly JsonSerializerSettings jsonConvertDefaultSettings;
        /// <summary>
        /// Read for each new instance; with no global instance, parse errors are never rethrown.
        /// </summary>
        private readonly bool forceCrashOnParsingErrors = VimGlobal.GetInstance()?.Config.DebugMode ?? false;

        public static string ConvertTIPResponseToJson(POIIdentificationResponse response)
        {
            var messageEnvelope = new TIPMessageEnvelope(response);
            return new TIPMessageEnvelopeConverter().ToText(messageEnvelope);
        }

        public static string ConvertTIPEnvelopeToJson(TIPMessageEnvelope envelope)
        {
            return new TIPMessageEnvelopeConverter().ToText(envelope);
        }

        public static TIPMessageEnvelope ConvertJsonToTIPEnvelope(string message)
        {
            return new TIPMessageEnvelopeConverter().ToEnvelope(message);
        }

        private TIPMessageEnvelopeConverter()
        {
            // Null fields are left out of the output and unknown JSON members are ignored on
            // input. Dates carry milliseconds and a time-zone designator, and the added converter
            // writes enums as their names.
            jsonConvertDefaultSettings = new JsonSerializerSettings
                                             {
                                                 NullValueHandling = NullValueHandling.Ignore,
                                                 MissingMemberHandling = MissingMemberHandling.Ignore,
                                                 DateFormatString = "yyyy'-'MM'-'dd'T'HH':'mm':'ss.fffK",
                                             };
            jsonConvertDefaultSettings.Converters.Add(new StringEnumConverter());
        }

        private TIPMessageEnvelope ToEnvelope(string text)
        {
            TIPMessageEnvelope envelope = null;

            try
            {
                // The text "null" also yields a null envelope without any exception, so callers
                // must check the result in both cases.
                envelope = JsonConvert.DeserializeObject<TIPMessageEnvelope>(text, jsonConvertDefaultSettings);
            }
            catch (System.Exception e)
            {
                logger.Error(e, "Failed to parse received message: {0}", text);

                if (forceCrashOnParsingErrors)
                {
                    // A bare throw keeps the original stack trace.
                    throw;
                }

                logger.Warn("Discarding message");
            }

            return envelope;
        }

        private string ToText(TIPMessageEnvelope envelope)
        {
            return JsonConvert.SerializeObject(envelope, Formatting.None, jsonConvertDefaultSettings);
        }
    }
}
