/*
 * Contract for the sending side of the EPAS protocol. It covers outgoing requests with a timeout
 * and listener, outgoing responses, timers identified by their ProtocolMessageType, and control of
 * the transport connection and its keep-alive.
 */
using Ixdara.Vim.Api.Listeners;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Request;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Response;

namespace Ixdara.Vim.Internal.Protocol.Epas
{
    internal interface IEpasProtocolSender
    {
        void SendRequest(SaleToPOIRequest request, ProtocolMessageType type, int timeoutInSeconds, ITimeoutListener listener);
        void SendResponse(SaleToPOIResponse response);

        void StartTimer(ProtocolMessageType type, int timeoutInSeconds, ITimeoutListener listener, string ecrId);
        void StopTimer(ProtocolMessageType type);
        void ResetTimer(ProtocolMessageType type, int timeoutInSeconds);

        void CloseTransportConnection();
        void StartTransportKeepAlive();
        void StopTransportKeepAlive();
    }
}
