/*
 * Wraps one identification message, a request or a response, as the object that is serialized to
 * and from JSON. IsValid accepts a response as soon as one is present, but checks a request for a
 * non-blank terminal serial number and a non-blank protocol name and version.
 */
using Ixdara.Vim.Internal.TerminalIdentification.Protocol.Json.TransportObjects;

namespace Ixdara.Vim.Internal.TerminalIdentification.Protocol.Json
{
    internal class TIPMessageEnvelope
    {
        public POIIdentificationRequest POIIdentificationRequest;
        public POIIdentificationResponse POIIdentificationResponse;

        /// <summary>
        /// The parameterless constructor lets the JSON deserializer create the envelope and then
        /// fill whichever field the text holds.
        /// </summary>
        public TIPMessageEnvelope()
        {
        }

        public TIPMessageEnvelope(POIIdentificationRequest request)
        {
            POIIdentificationRequest = request;
        }

        public TIPMessageEnvelope(POIIdentificationResponse response)
        {
            POIIdentificationResponse = response;
        }

        public bool IsValid()
        {
            // && binds tighter than ||, so this reads (request present and valid) or (response
            // present). An invalid request paired with a response still counts as valid.
            return POIIdentificationRequest != null && IsValidRequest(POIIdentificationRequest)
                   || POIIdentificationResponse != null;
        }

        private bool IsValidRequest(POIIdentificationRequest request)
        {
            return HasTerminalSerialNumber(request)
                   && HasProtocolNameAndVersion(request);
        }

        private bool HasTerminalSerialNumber(POIIdentificationRequest request)
        {
            return !string.IsNullOrWhiteSpace(request.POITerminal?.POISerialNumber);
        }

        private bool HasProtocolNameAndVersion(POIIdentificationRequest request)
        {
            return !string.IsNullOrWhiteSpace(request.Protocol?.Name) &&
                   !string.IsNullOrWhiteSpace(request.Protocol?.Version);
        }

        /// <summary>
        /// If both fields are set, IsRequest and IsResponse both return true.
        /// </summary>
        public bool IsRequest()
        {
            return POIIdentificationRequest != null;
        }

        public bool IsResponse()
        {
            return POIIdentificationResponse != null;
        }
    }
}
