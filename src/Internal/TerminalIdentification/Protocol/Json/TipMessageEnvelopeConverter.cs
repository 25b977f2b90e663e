using System;
using Ixdara.Vim.Internal.TerminalIdentification.Protocol.Json.TransportObjects;
using NLog;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Ixdara.Vim.Internal.TerminalIdentification.Protocol.Json {
	
	/// <summary>
	/// With debugMode on, parse errors are rethrown instead of being turned into null, so bad input
	/// shows up during development.
	/// </summary>
	internal class TipMessageEnvelopeConverter {
		private static readonly Logger logger = LogManager.GetLogger(typeof(TipMessageEnvelopeConverter).ToString());
		private readonly bool forceCrashOnParsingErrors;
		private readonly JsonSerializerSettings jsonConvertDefaultSettings;
		
		public TipMessageEnvelopeConverter(bool debugMode) {
			forceCrashOnParsingErrors = debugMode;
			// Null members are left out when writing, and unknown incoming members are ignored, so
			// extra fields from the terminal do not fail parsing.
			jsonConvertDefaultSettings = new JsonSerializerSettings() {
				NullValueHandling = NullValueHandling.Ignore,
				MissingMemberHandling = MissingMemberHandling.Ignore,
				DateFormatString = "yyyy'-'MM'-'dd'T'HH':'mm':'ss.fffK"
			};
			// Enums are written and read by name rather than number.
			jsonConvertDefaultSettings.Converters.Add(new StringEnumConverter());
		}

		/**
		 * Takes a POIIdentificationRequest and returns a serialized JSON string of the appropriate Envelope format. 
		 */
		public string ConvertRequestToJson(POIIdentificationRequest request) {
			if (request == null)
				return null;
			
			return JsonConvert.SerializeObject(new TipMessageEnvelope(request),
				Formatting.None, jsonConvertDefaultSettings);
		}

		/**
		 * Takes a POIIdentificationResponse and returns a serialized JSON string of the appropriate Envelope format. 
		 */
		public string ConvertResponseToJson(POIIdentificationResponse response) {
			if (response == null)
				return null;

			return JsonConvert.SerializeObject(new TipMessageEnvelope(response),
				Formatting.None, jsonConvertDefaultSettings);
		}

		/**
		 * Takes a TipMessageEnvelope and returns it as a serialized JSON string. 
		 */
		public string ConvertEnvelopeToJson(TipMessageEnvelope envelope) {
			if (envelope == null)
				return null;

			return JsonConvert.SerializeObject(envelope, Formatting.None, jsonConvertDefaultSettings);
		}

		/**
        * Pass the string as received from the terminal and convert it to an TipMessageEnvelope object
        */
		public TipMessageEnvelope ConvertJsonToEnvelope(string text) {
			if (text == null)
				return null;
			
			TipMessageEnvelope deserializedObject = null;

			try {
				deserializedObject = JsonConvert.DeserializeObject<TipMessageEnvelope>(text, jsonConvertDefaultSettings);
			} catch (Exception e) {
				logger.Error(e, "Failed to parse received message: {0}", text);

				// When this rethrows on the event thread, the handler's event loop ends.
				if (forceCrashOnParsingErrors)
					throw;
				else
					logger.Warn("Discarding message");
			}

			// Null means either null input or a parse failure in non-debug mode; callers treat
			// both as an invalid message.
			return deserializedObject;
		}
	}
}
