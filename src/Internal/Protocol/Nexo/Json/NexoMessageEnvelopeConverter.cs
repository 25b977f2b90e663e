/*
 * Turns Nexo request and response envelopes into compact JSON and parses received text back into
 * an envelope, using one settings object built in the constructor. On write, null members are
 * dropped, enums are written as strings and decimals as raw numbers in the invariant culture. On
 * read, unknown JSON members are ignored. Null input gives null on every path. A parse failure is
 * logged and gives null, unless debug mode was requested, in which case the exception is rethrown
 * to the caller.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using NLog;
using Ixdara.Vim.Internal.Protocol.Nexo.Json.TransportObjects;
using Ixdara.Vim.Internal.Util;

namespace Ixdara.Vim.Internal.Protocol.Nexo.Json
{
  internal class NexoMessageEnvelopeConverter
  {
    private static readonly Logger logger = LogManager.GetLogger(typeof(NexoMessageEnvelopeConverter).ToString());

    /// <summary>
    /// Taken from debugMode: when true, parse exceptions reach the caller instead of being
    /// swallowed.
    /// </summary>
    private readonly bool forceCrashOnParsingErrors;

    private readonly JsonSerializerSettings jsonConvertDefaultSettings;

    public NexoMessageEnvelopeConverter(bool debugMode)
    {
      forceCrashOnParsingErrors = debugMode;

      // Dates are written with three fractional second digits followed by the offset that K
      // produces.
      jsonConvertDefaultSettings = new JsonSerializerSettings
      {
        NullValueHandling = NullValueHandling.Ignore,
        MissingMemberHandling = MissingMemberHandling.Ignore,
        DateFormatString = "yyyy'-'MM'-'dd'T'HH':'mm':'ss.fffK"
      };
      jsonConvertDefaultSettings.Converters.Add(new StringEnumConverter());
      jsonConvertDefaultSettings.Converters.Add(new DecimalFormatConverter());
    }

    /// <summary>
    /// Writes decimals as raw JSON numbers in the invariant culture, so 12.50m becomes 12.50 with
    /// its scale kept and a dot as separator whatever the machine's locale.
    /// </summary>
    public class DecimalFormatConverter : JsonConverter
    {
          public override bool CanConvert(Type objectType)
          {
              return objectType == typeof(decimal) || objectType == typeof(decimal?);
          }

          public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
          {
              if (value != null)
              {
                  writer.WriteRawValue(((decimal)value).ToString(System.Globalization.CultureInfo.InvariantCulture));
              }
          }

          /// <summary>
          /// Returning false makes Json.NET fall back to its default reading of decimals, so
          /// ReadJson is not called during parsing.
          /// </summary>
          public override bool CanRead
          {
              get { return false; }
          }

          public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
          {
              throw new NotSupportedException();
          }
    }

    public string ConvertRequestToJson(NexoSaleToPOIRequest request)
    {
      if (request == null)
      {
        return null;
      }
      // Wrapping the request in an envelope gives the output a top-level SaleToPOIRequest
      // property. The unset response side is left out because null values are ignored.
      return JsonConvert.SerializeObject(new NexoMessageEnvelope(request), Formatting.None,
        jsonConvertDefaultSettings);
    }

    public string ConvertResponseToJson(NexoSaleToPOIResponse response)
    {
      if (response == null)
      {
        return null;
      }
      return JsonConvert.SerializeObject(new NexoMessageEnvelope(response), Formatting.None,
        jsonConvertDefaultSettings);
    }

    public string ConvertEnvelopeToJson(NexoMessageEnvelope envelope)
    {
      if (envelope == null)
      {
        return null;
      }
      return JsonConvert.SerializeObject(envelope, Formatting.None, jsonConvertDefaultSettings);
    }

    public NexoMessageEnvelope ConvertJsonToEnvelope(string text)
    {
      if (text == null)
      {
        return null;
      }

      NexoMessageEnvelope messageEnvelope = null;

      try
      {
        messageEnvelope = JsonConvert.DeserializeObject<NexoMessageEnvelope>(text, jsonConvertDefaultSettings);
      }
      catch (Exception e)
      {
        var formattedMessage = BytesUtil.ConvertToLogString(text);
        logger.Error(e, "Failed to parse received message: {0}", formattedMessage);
        // In non-debug mode the exception is swallowed and null is returned, so callers get null
        // both for null input and for text that cannot be parsed.
        if (forceCrashOnParsingErrors)
        {
          throw;
        }
        logger.Warn("Discarding message");
      }

      return messageEnvelope;
    }
  }
}
