/*
 * Holds one identification message, request or response, as the object that is serialized to and
 * parsed from JSON, and checks that the part it carries has the required fields. IsValid accepts
 * the envelope when either part passes its own checks. IsRequest and IsResponse only test which
 * field is set, not whether it is valid.
 */
using System;
using Ixdara.Vim.Internal.TerminalIdentification.Protocol.Json.TransportObjects;
using Newtonsoft.Json;
using NLog;

namespace Ixdara.Vim.Internal.TerminalIdentification.Protocol.Json {
	internal class TipMessageEnvelope {
		public POIIdentificationRequest POIIdentificationRequest;
		public POIIdentificationResponse POIIdentificationResponse;

		public TipMessageEnvelope() {
			// Default constructor
		}
		
		public TipMessageEnvelope(POIIdentificationRequest request) {
			POIIdentificationRequest = request;
		}
		
		public TipMessageEnvelope(POIIdentificationResponse response) {
			POIIdentificationResponse = response;
		}

		/// <summary>
		/// If both fields are set, passing either check is enough; with neither set the result is
		/// false.
		/// </summary>
		public bool IsValid() {
			return (POIIdentificationRequest != null && IsValidRequestMessage(POIIdentificationRequest))
				|| (POIIdentificationResponse != null && IsValidResponseMessage(POIIdentificationResponse));
		}

		private bool IsValidRequestMessage(POIIdentificationRequest request) {
			return HasTerminalSerialNumber(request)
				&& HasProtocolNameAndVersion(request);
		}

		private bool HasTerminalSerialNumber(POIIdentificationRequest request) {
			return !string.IsNullOrWhiteSpace(request.POITerminal?.POISerialNumber);
		}

		private bool HasProtocolNameAndVersion(POIIdentificationRequest request) {
			return !string.IsNullOrWhiteSpace(request.Protocol?.Name)
				&& !string.IsNullOrWhiteSpace(request.Protocol?.Version);
		}

		private bool IsValidResponseMessage(POIIdentificationResponse response) {
			return HasValidResponse(response.Response)
				&& HasValidChosenProtocol(response.ChosenProtocol);
		}

		/// <summary>
		/// A Failure result counts only when an ErrorCondition is set, Success counts as it is, and
		/// any other result value is rejected.
		/// </summary>
		private bool HasValidResponse(TIPResponse response) {
			if (response == null)
				return false;

			if (response.Result == TIPResult.Failure)
				return response.ErrorCondition.HasValue;

			if (response.Result == TIPResult.Success)
				return true;
			
			return false;
		}

		/// <summary>
		/// A missing chosen protocol is accepted, but one that is present needs both a name and a
		/// version.
		/// </summary>
		private bool HasValidChosenProtocol(TIPProtocol chosenProtocol) {
			return chosenProtocol == null
				   || (!string.IsNullOrWhiteSpace(chosenProtocol.Name)
					   && !string.IsNullOrWhiteSpace(chosenProtocol.Version));
		}

		public bool IsRequest() {
			return POIIdentificationRequest != null;
		}

		public bool IsResponse() {
			return POIIdentificationResponse != null;
		}
	}
}
