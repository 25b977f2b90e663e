/*
 * Dispatches an EventNotification from the terminal by its EventToNotify value. Maintenance, card,
 * reject, barcode-scan and SaleWakeUp events are each turned into an API event built from the
 * header IDs and the notification's timestamp and data. That event is logged and passed to the
 * matching IVimApiListener callback on its own new thread. Abort goes to a new InputRequestHandler
 * on the shared session, and BeginSleep and EndSleep stop and restart the sender's transport
 * keep-alive. StopAssistance and Completed are only logged, and any other value is ignored.
 */
using System;
using System.Threading;
using NLog;
using Ixdara.Vim.Api.Events;
using Ixdara.Vim.Api.Listeners;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Common;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Common.Account;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Response;
using Ixdara.Vim.Internal.ResultCreators;
using Ixdara.Vim.Internal.Util;

namespace Ixdara.Vim.Internal.Protocol.Epas.Handlers.Request
{
    internal class EventNotificationHandler
    {
        private static readonly Logger logger = LogManager.GetLogger(typeof(EventNotificationHandler).ToString());
        private readonly EpasSession session;
        /// <summary>
        /// Used only for the sleep events, to stop and restart the transport keep-alive.
        /// </summary>
        private readonly IEpasProtocolSender sender;
        /// <summary>
        /// Receives every event callback here; unlike the session listeners, it is not checked for
        /// presence before use.
        /// </summary>
        private readonly IVimApiListener apiListener;

        public EventNotificationHandler(EpasSession session, IEpasProtocolSender sender, IVimApiListener apiListener)
        {
            this.session = session;
            this.sender = sender;
            this.apiListener = apiListener;
        }

        public void Handle(EventNotification eventNotification, MessageHeader header)
        {
            // Logged before dispatch, so even ignored or unlisted events leave one Info entry.
            logger.Info("TerminalId:{0} EcrId:{1} Received event: {2}", header.POIID, header.SaleID, eventNotification.EventToNotify);
            // Each case fixes which builder runs; the maintenance and card mappers rely on
            // receiving only the values grouped under their case.
            switch (eventNotification.EventToNotify)
            {
                case (EventToNotify.BeginMaintenance):
                case (EventToNotify.EndMaintenance):
                case (EventToNotify.Shutdown):
                case (EventToNotify.Initialised):
                case (EventToNotify.OutOfOrder):
                case (EventToNotify.SecurityAlarm):
                    // All six maintenance values share one path and differ only in the type mapped
                    // by ToMaintenanceEventType.
                    HandleMaintenanceEvent(eventNotification, header);
                    break;
                case (EventToNotify.Abort):
                    // Only the header is needed; the notification's details are not used for an
                    // abort.
                    HandleReceivedAbortEvent(header);
                    break;
                case (EventToNotify.CardInserted):
                case (EventToNotify.CardRemoved):
                    HandleCardEvent(eventNotification, header);
                    break;
                case (EventToNotify.Reject):
                    HandleRejectEvent(eventNotification, header);
                    break;
                case (EventToNotify.BarcodeScanned):
                    HandleBarcodeScanEvent(eventNotification, header);
                    break;
                case (EventToNotify.BeginSleep):
                    // The sleep events are handled by the sender alone and produce no API event.
                    HandleBeginSleepEvent();
                    break;
                case (EventToNotify.EndSleep):
                    HandleEndSleepEvent();
                    break;
                case (EventToNotify.StopAssistance):
                    logger.Info("TerminalId:{0} EcrId:{1} Received StopAssistance event, but it's not necessary to handle", header.POIID, header.SaleID);
                    break;
                case (EventToNotify.Completed):
                    logger.Info("TerminalId:{0} EcrId:{1} Received Completed event. Message processing was complete before the terminal received AbortRequest", header.POIID, header.SaleID);
                    break;
                case (EventToNotify.SaleWakeUp):
                    // SaleWakeUp is reported to the ECR as an account search, with the criteria
                    // taken from EventDetails and _vf_EventData.
                    HandleAccountSearchEvent(eventNotification, header); 
                    break;
                // Values with no case are dropped without a listener call or any log beyond the
                // one above.
                default:
                    break;
            }
        }

        private void HandleAccountSearchEvent(EventNotification eventNotification, MessageHeader messageHeader)
        {
            AccountSearchEvent accountSearchEvent = BuildAccountSearchEvent(eventNotification, messageHeader);
            LogAccountSearchEvent(accountSearchEvent);
            NotifyAccountSearchEventOnNewThread(accountSearchEvent);
        }

        private AccountSearchEvent BuildAccountSearchEvent(EventNotification eventNotification, MessageHeader messageHeader)
        {
            // ECR and terminal IDs come from the header's SaleID and POIID and the timestamp from
            // the notification; every builder in this class follows the same pattern.
            return new AccountSearchEvent.Builder()
                .EcrId(messageHeader.SaleID)
                .TerminalId(messageHeader.POIID)
                .Timestamp(eventNotification.TimeStamp)
                .AccountSearchCriteria(BuildAccountSearchCriteria(eventNotification))
                .Build();
        }

        private void HandleBarcodeScanEvent(EventNotification eventNotification, MessageHeader messageHeader)
        {
            BarcodeScanEvent barcodeScanEvent = BuildBarcodeScanEvent(eventNotification, messageHeader);
            LogBarcodeScanEvent(barcodeScanEvent);

            NotifyBarcodeScanEventOnNewThread(barcodeScanEvent);
        }

        private BarcodeScanEvent BuildBarcodeScanEvent(EventNotification eventNotification, MessageHeader messageHeader)
        {
            // The barcode comes from _vf_EventData.OutputBarcode, converted by
            // InputResultCreator.ToBarcode, which also receives the header.
            return new BarcodeScanEvent.Builder()
                .EcrId(messageHeader.SaleID)
                .TerminalId(messageHeader.POIID)
                .Timestamp(eventNotification.TimeStamp)
                .Barcode(InputResultCreator.ToBarcode(eventNotification._vf_EventData.OutputBarcode, messageHeader))
                .Build();
        }

        private void HandleBeginSleepEvent()
        {
            // Only the keep-alive is affected; no listener is told that the terminal sleeps.
            sender.StopTransportKeepAlive();
        }

        private void HandleEndSleepEvent()
        {
            sender.StartTransportKeepAlive();
        }

        private void HandleMaintenanceEvent(EventNotification evnt, MessageHeader messageHeader)
        {
            // Details and the mapped type are taken from the notification, so a Shutdown event
            // arrives as MaintenanceEventType.Shutdown with EventDetails as its details.
            MaintenanceEvent maintenanceEvent = BuildMaintenanceEvent(evnt, messageHeader);
            LogMaintenanceEvent(maintenanceEvent);

            NotifyMaintenanceEventOnNewThread(maintenanceEvent);
        }

        /// <summary>
        /// Handles <code>AbortRequest</code> by cancelling the current operation.
        /// </summary>
        /// <param name="messageHeader">Received message header</param>
        private void HandleReceivedAbortEvent(MessageHeader messageHeader)
        {
            // A new InputRequestHandler is created for each abort on the shared session, with the
            // ECR ID passed before the terminal ID.
            new InputRequestHandler(session).HandleAbort(messageHeader.SaleID, messageHeader.POIID);
        }

        private void HandleRejectEvent(EventNotification evnt, MessageHeader messageHeader)
        {
            CommunicationErrorEvent communicationErrorEvent = BuildRejectEvent(evnt, messageHeader);

            // Logging runs before the notification, so if decoding the rejected message throws,
            // the listener is not called.
            LogRejectEvent(communicationErrorEvent, evnt, messageHeader);
            NotifyCommunicationErrorOnNewThread(communicationErrorEvent);
        }

        private void HandleCardEvent(EventNotification evnt, MessageHeader messageHeader)
        {
            // Card events carry no details, only the IDs, the timestamp and an inserted or removed
            // type.
            CardEvent cardEvent = BuildCardEvent(evnt, messageHeader);

            LogCardEvent(cardEvent);
            NotifyCardEventOnNewThread(cardEvent);
        }

        private MaintenanceEvent BuildMaintenanceEvent(EventNotification evnt, MessageHeader messageHeader)
        {
            return new MaintenanceEvent.Builder()
                .EcrId(messageHeader.SaleID)
                .TerminalId(messageHeader.POIID)
                .Timestamp(evnt.TimeStamp)
                .Details(evnt.EventDetails)
                .Type(ToMaintenanceEventType(evnt.EventToNotify))
                .Build();
        }

        private CardEvent BuildCardEvent(EventNotification evnt, MessageHeader messageHeader)
        {
            return new CardEvent.Builder()
                .EcrId(messageHeader.SaleID)
                .TerminalId(messageHeader.POIID)
                .Timestamp(evnt.TimeStamp)
                .Type(ToCardEventType(evnt.EventToNotify))
                .Build();
        }

        private CommunicationErrorEvent BuildRejectEvent(EventNotification evnt, MessageHeader messageHeader)
        {
            // Every reject is reported as MessageRejectedByTerminal with EventDetails as its
            // details; the rejected message itself is only logged.
            return new CommunicationErrorEvent.Builder()
                .EcrId(messageHeader.SaleID)
                .TerminalId(messageHeader.POIID)
                .Timestamp(evnt.TimeStamp)
                .Details(evnt.EventDetails)
                .Type(CommunicationErrorType.MessageRejectedByTerminal)
                .Build();
        }

        private void LogRejectEvent(CommunicationErrorEvent communicationErrorEvent, EventNotification evnt, MessageHeader messageHeader)
        {
            // RejectedMessage is Base64-encoded UTF-8 text, decoded to bytes and then to a string,
            // and a null value logs as an empty string; input that is not valid Base64 makes
            // Convert.FromBase64String throw FormatException.
            var rejectedMessage = evnt.RejectedMessage != null ? BytesUtil.ConvertUTF8BytesToString(Convert.FromBase64String(evnt.RejectedMessage)) : string.Empty;
            logger.Error("TerminalId:{0} EcrId:{1} Received message rejection event: {2}. Rejected message:'{3}'", messageHeader.POIID, messageHeader.SaleID, communicationErrorEvent, rejectedMessage);
        }

        private void NotifyMaintenanceEventOnNewThread(MaintenanceEvent maintenanceEvent)
        {
            // As with every Notify method here, the callback runs on a new thread, so two events
            // received in order may reach the listener in either order, and Handle returns before
            // any callback finishes.
            new Thread(() => { apiListener.OnTerminalMaintenanceEvent(maintenanceEvent); }).Start();
        }

        private void NotifyCardEventOnNewThread(CardEvent cardEvent)
        {
            new Thread(() => { apiListener.OnCardEvent(cardEvent); }).Start();
        }

        private void NotifyCommunicationErrorOnNewThread(CommunicationErrorEvent communicationErrorEvent)
        {
            new Thread(() => { apiListener.OnCommunicationErrorEvent(communicationErrorEvent); }).Start();
        }

        private void NotifyBarcodeScanEventOnNewThread(BarcodeScanEvent barcodeScanEvent)
        {
            new Thread(() => { apiListener.OnBarcodeScanEvent(barcodeScanEvent); }).Start();
        }

        private void NotifyAccountSearchEventOnNewThread(AccountSearchEvent accountSearchEvent)
        {
            new Thread(() => { apiListener.OnAccountSearchEvent(accountSearchEvent); }).Start();
        }

        private MaintenanceEventType ToMaintenanceEventType(EventToNotify eventType)
        {
            // Reached only for the six maintenance values dispatched above; any other value logs
            // and throws ArgumentOutOfRangeException.
            switch (eventType)
            {
                case EventToNotify.BeginMaintenance: return MaintenanceEventType.BeginMaintenance;
                case EventToNotify.EndMaintenance: return MaintenanceEventType.EndMaintenance;
                case EventToNotify.Shutdown: return MaintenanceEventType.Shutdown;
                case EventToNotify.Initialised: return MaintenanceEventType.Initialised;
                case EventToNotify.OutOfOrder: return MaintenanceEventType.OutOfOrder;
                case EventToNotify.SecurityAlarm: return MaintenanceEventType.SecurityAlarm;
                default:
                    string message = String.Format("Unknown maintenance event type: {0}", eventType);
                    logger.Error(message);
                    throw new ArgumentOutOfRangeException(message);
            }
        }

        private CardEventType ToCardEventType(EventToNotify eventType)
        {
            // Every value other than CardInserted maps to CardRemoved, which holds because Handle
            // sends only those two values here.
            return eventType == EventToNotify.CardInserted ? CardEventType.CardInserted : CardEventType.CardRemoved;
        }

        private Api.Common.Account.AccountSearchCriteria BuildAccountSearchCriteria(EventNotification evnt)
        {
            // Without EventDetails there is no search string, so the event carries null criteria
            // rather than an empty builder result.
            if (evnt.EventDetails == null)
            {
                return null;
            }
            Api.Common.Account.AccountSearchCriteria.Builder accountSearchCriteriaBuilder = new Api.Common.Account.AccountSearchCriteria.Builder();
            accountSearchCriteriaBuilder.AccountIdSearchString(evnt.EventDetails);
            
            // Operator ID and statuses are optional: they are added only when both _vf_EventData
            // and its AccountSearchCriteria are present, and otherwise the criteria hold just the
            // search string.
            if (evnt._vf_EventData != null && evnt._vf_EventData.AccountSearchCriteria != null)
            {
                accountSearchCriteriaBuilder.OperatorId(evnt._vf_EventData.AccountSearchCriteria.OperatorID);

                if (evnt._vf_EventData.AccountSearchCriteria.AccountStatus != null)
                {
                    // Statuses are added in received order, and one unknown status throws from
                    // ToAccountStatusType, which ends the whole event before logging or
                    // notification.
                    foreach (Json.TransportObjects.Common.Account.AccountStatus accountStatus in evnt._vf_EventData.AccountSearchCriteria.AccountStatus)
                    {
                        accountSearchCriteriaBuilder.AddAccountStatus(ToAccountStatusType(accountStatus));
                    }
                }
            }
            return accountSearchCriteriaBuilder.Build();
        }

        private Api.Common.Account.AccountStatusType ToAccountStatusType(AccountStatus accountStatus)
        {
            // The three known statuses map one to one; anything else is logged and throws.
            switch (accountStatus)
            {
                case AccountStatus.Open: return Api.Common.Account.AccountStatusType.Open;
                case AccountStatus.Locked: return Api.Common.Account.AccountStatusType.Locked;
                case AccountStatus.Closed: return Api.Common.Account.AccountStatusType.Closed;
                default:
                    string message = String.Format("Unknown account status: {0}", accountStatus);
                    logger.Error(message);
                    throw new ArgumentOutOfRangeException(message);
            }
        }

        private void LogAccountSearchEvent(AccountSearchEvent evnt)
        {
            // Like the other Log methods, this logs the event at Info with the terminal ID first
            // and the ECR ID second, the same order every header log in this class uses.
            logger.Info("TerminalId:{0} EcrId:{1} Account search event: {2}", evnt.TerminalId, evnt.EcrId, evnt);
        }

        private void LogBarcodeScanEvent(BarcodeScanEvent evnt)
        {
            logger.Info("TerminalId:{0} EcrId:{1} Barcode scan event: {2}", evnt.TerminalId, evnt.EcrId, evnt);
        }

        private void LogMaintenanceEvent(MaintenanceEvent evnt)
        {
            logger.Info("TerminalId:{0} EcrId:{1} Maintenance event: {2}", evnt.TerminalId, evnt.EcrId, evnt);
        }

        private void LogCardEvent(CardEvent evnt)
        {
            logger.Info("TerminalId:{0} EcrId:{1} Card event: {2}", evnt.TerminalId, evnt.EcrId, evnt);
        }
    }
}
