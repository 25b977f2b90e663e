/*
 * Turns a display request from the terminal into a DisplayRequestData and passes it to the
 * session's display listener on a separate thread. Handle first checks that a listener is
 * registered; without one it logs an error and drops the request. Otherwise the data is built from
 * the header ids and the converted display outputs, logged, and then delivered. The listener call
 * runs on a newly started thread, so Handle returns without waiting for the listener.
 */
using System.Collections.Generic;
using System.Threading;
using NLog;
using Ixdara.Vim.Api.DeviceRequests.Display;
using Ixdara.Vim.Api.Listeners;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects;
using Ixdara.Vim.Internal.Util;
using DisplayOutput = Ixdara.Vim.Api.DeviceRequests.Display.DisplayOutput;

namespace Ixdara.Vim.Internal.Protocol.Handlers.Request
{
    internal static class DisplayRequestHandler
    {
        /// <summary>
        /// Logger named after this handler's type name and shared by every call, since the class is
        /// static.
        /// </summary>
        private static readonly Logger logger = LogManager.GetLogger(typeof(DisplayRequestHandler).ToString());

        /// <summary>
        /// With no listener the request is only logged with the header's POIID and SaleID and then
        /// discarded; nothing is retried or kept for a listener registered later.
        /// </summary>
        public static void Handle(ISession session, MessageHeader messageHeader, DisplayRequest request)
        {
            if (!HasDisplayRequestListener(session))
            {
                logger.Error("TerminalId: {0}, EcrId: {1}, Unable to notify ECR about received DisplayRequest. No DisplayRequestListener available", 
                    messageHeader.POIID, messageHeader.SaleID);
                return;
            }

            IDisplayRequestListener listener = GetDisplayRequestListener(session);
            
            HandleDisplay(messageHeader, request, listener);
        }
        
        private static bool HasDisplayRequestListener(ISession session)
        {
            return session.HasListener<IDisplayRequestListener>();
        }

        private static IDisplayRequestListener GetDisplayRequestListener(ISession session)
        {
            return session.GetListener<IDisplayRequestListener>();
        }
        
        private static void HandleDisplay(MessageHeader messageHeader, DisplayRequest request, IDisplayRequestListener listener)
        {
            // The data is built and logged before the listener thread starts, so the log entry is
            // written even if the listener later throws.
            DisplayRequestData displayData = CreateDisplayRequestData(messageHeader, request);
            LogDisplayRequestData(displayData);
            NotifyDisplayRequestOnNewThread(listener, displayData);
        }

        private static DisplayRequestData CreateDisplayRequestData(MessageHeader messageHeader, DisplayRequest request)
        {
            var builder = new DisplayRequestData.Builder();
            // SaleID becomes the EcrId and POIID becomes the TerminalId, the same pairing used in
            // the error log in Handle.
            builder.EcrId(messageHeader.SaleID);
            builder.TerminalId(messageHeader.POIID);
            builder.Display(ToDisplays(request.DisplayOutput));

            return builder.Build();
        }

        /// <summary>
        /// Each transport output is converted through TypeConversionUtil, and conversions that
        /// return null are skipped, so three outputs with one unconvertible give a list of two.
        /// Null or empty input logs an error and returns an empty list rather than null, so the
        /// builder always receives a list.
        /// </summary>
        private static List<DisplayOutput> ToDisplays(Internal.Protocol.Epas.Json.TransportObjects.DisplayOutput[] displayOutputs)
        {
            if (displayOutputs == null || displayOutputs.Length == 0)
            {
                logger.Error("Received DisplayRequest contain no DisplayOutput elements");
                return new List<DisplayOutput>(0);
            }

            var displays = new List<DisplayOutput>();
            foreach (var o in displayOutputs)
            {
                DisplayOutput d = TypeConversionUtil.ToDisplayOutput(o);

                if (d != null)
                {
                    displays.Add(d);
                }
            }

            return displays;
        }

        private static void LogDisplayRequestData(DisplayRequestData data)
        {
            logger.Info("TerminalId: {0}, EcrId: {1}, DisplayRequest: {2}", data.TerminalId, data.EcrId, data);
        }

        private static void NotifyDisplayRequestOnNewThread(IDisplayRequestListener listener, DisplayRequestData requestData)
        {
            // Each request gets its own thread, so callbacks for requests that arrive close
            // together can run concurrently and in any order. An exception from the listener is
            // raised on that thread, not in Handle.
            var t = new Thread(() => listener.OnDisplayRequest(requestData));
            t.Start();
        }
    }
}
