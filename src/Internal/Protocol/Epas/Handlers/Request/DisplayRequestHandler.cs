/*
 * Turns a DisplayRequest received over the EPAS session into a DisplayRequestData and hands it to
 * the session's IDisplayRequestListener. Handle first checks that such a listener is registered,
 * and if none is, it only logs an error. Otherwise it builds the data from the header IDs and the
 * converted display outputs, logs it, and calls the listener on a new thread, so Handle returns
 * without waiting for the listener.
 */
using System.Collections.Generic;
using Ixdara.Vim.Api.Listeners;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Common;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Request;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Response;
using Creator = Ixdara.Vim.Internal.Protocol.Epas.Creators;
using System.Threading;
using NLog;
using Ixdara.Vim.Api.DeviceRequests.Display;

namespace Ixdara.Vim.Internal.Protocol.Epas.Handlers.Request
{
    internal class DisplayRequestHandler
    {
        private static readonly Logger logger = LogManager.GetLogger(typeof(DisplayRequestHandler).ToString());
        /// <summary>
        /// Source of the registered listeners; both the presence check and the lookup go through
        /// it.
        /// </summary>
        private readonly EpasSession session;

        public DisplayRequestHandler(EpasSession session)
        {
            this.session = session;
        }

        public void Handle(DisplayRequest request, MessageHeader messageHeader)
        {
            // With no listener the request is dropped after the error log, and no data is built.
            if (!HasDisplayRequestListener())
            {
                logger.Error("TerminalId:{0} EcrId:{1} Unable to notify ECR about received DisplayRequest. No DisplayRequestListener available", messageHeader.POIID, messageHeader.SaleID);
                return;
            }

            IDisplayRequestListener listener = GetDisplayRequestListener();
            HandleDisplay(listener, request, messageHeader);
        }

        private bool HasDisplayRequestListener()
        {
            return session.HasListener<IDisplayRequestListener>();
        }

        private IDisplayRequestListener GetDisplayRequestListener()
        {
            return session.GetListener<IDisplayRequestListener>();
        }

        /// <summary>
        /// Creates <code>DisplayRequestData</code> based on received <code>DisplayRequest</code> and notifies listener.
        /// If there comes no display outputs in the request, an error log is written.
        /// </summary>
        /// <param name="request">Received <code>DisplayRequest</code> to notify</param>
        /// <param name="messageHeader">Received message header</param>
        private void HandleDisplay(IDisplayRequestListener listener, DisplayRequest request, MessageHeader messageHeader)
        {
            // create DisplayRequestData based on received DisplayRequest
            DisplayRequestData data = CreateDisplayRequestData(request, messageHeader);
            LogDisplayRequestData(data);
            NotifyDisplayRequestOnNewThread(listener, data);
        }

        private void NotifyDisplayRequestOnNewThread(IDisplayRequestListener listener, DisplayRequestData requestData)
        {
            // Each request gets a fresh thread, so the caller is not blocked by the listener, and
            // any exception thrown by OnDisplayRequest is not caught here.
            new Thread(() => { listener.OnDisplayRequest(requestData); }).Start();
        }

        private DisplayRequestData CreateDisplayRequestData(DisplayRequest request, MessageHeader messageHeader)
        {
            var builder = new DisplayRequestData.Builder();
            builder.EcrId(messageHeader.SaleID);
            builder.TerminalId(messageHeader.POIID);
            // A null or empty DisplayOutput array still yields data with an empty list, so the
            // listener is notified even then.
            builder.Display(ToDisplays(request.DisplayOutput));

            return builder.Build();
        }

        /// <summary>
        /// Creates a list of display output elements in displayOutputs.
        /// </summary>
        /// <param name="displayOutputs"></param>
        /// <returns>empty, if displayOutputs null, otherwise a list of DisplayOutput elements</returns>
        private List<DisplayOutput> ToDisplays(Json.TransportObjects.Common.DisplayOutput[] displayOutputs)
        {
            // Null and zero-length arrays are treated the same way: an error log and an empty
            // list.
            if (displayOutputs == null || displayOutputs.Length == 0)
            {
                logger.Error("Received DisplayRequest contain no DisplayOutput elements");
                return new List<DisplayOutput>(0);
            }
            List<DisplayOutput> list = new List<DisplayOutput>();
            foreach (Json.TransportObjects.Common.DisplayOutput displayOutput in displayOutputs)
            {
                DisplayOutput created = Creator.DisplayCreator.Create(displayOutput);
                // Elements for which DisplayCreator returns null are skipped, so three inputs with
                // one unconvertible element give a list of two.
                if (created != null)
                {
                    list.Add(created);
                }
            }
            return list;
        }

        private void LogDisplayRequestData(DisplayRequestData data)
        {
            // The data object itself is formatted as the third value, so its string form decides
            // what appears in the log.
            logger.Info("TerminalId:{0} EcrId:{1} DisplayRequest: {2}", data.TerminalId, data.EcrId, data);
        }
    }
}
