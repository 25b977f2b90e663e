/*
 * Response body for terminal identification, made of a result block and the chosen protocol.
 * TIPResponse holds the result, an error condition that is nullable so it can be absent, and free
 * text.
 */
using System;
using Ixdara.Vim.Internal.TerminalIdentification.Protocol.Json.TransportObjects;

namespace Ixdara.Vim.Internal.TerminalIdentification.Protocol.Json.TransportObjects
{
    internal class POIIdentificationResponse
    {
        public TIPResponse Response;
        public TIPProtocol ChosenProtocol;

    }

    internal class TIPResponse
    {
        public TIPResult Result;
        public TIPErrorCondition? ErrorCondition;
        public String AdditionalResponse;
    }
}
