/*
 * Declares what an EPAS protocol sender offers: sending SaleToPOI requests and responses,
 * starting, stopping and resetting timers per message type that report to an ITimeoutListener,
 * closing the transport connection, and switching transport keep-alive on or off.
 */
using System;
using Ixdara.Vim.Api.Listeners;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Request;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Response;

namespace Ixdara.Vim.Internal.Protocol.Epas
{
    interface IVimEpasProtocolSender
    {
        void SendRequest(SaleToPOIRequest request, VimProtocolMessageType type, int timeoutInSeconds, ITimeoutListener listener);
        void SendResponse(SaleToPOIResponse response);

        void StartTimer(VimProtocolMessageType type, int timeoutInSeconds, ITimeoutListener listener, String ecrId);
        void StopTimer(VimProtocolMessageType type);
        void ResetTimer(VimProtocolMessageType service, int timeoutInSeconds);

        void CloseTransportConnection();

        void StartTransportKeepAlive();
        void StopTransportKeepAlive();
    }
}
