/*
 * Dispatches EventNotification messages from a terminal by their EventToNotify value. Most kinds
 * are turned into an API event object built from the header's SaleID and POIID plus the
 * notification's timestamp and details. Each such event is logged and then handed to the
 * IVimApiListener on a newly started thread, so Handle returns without waiting for the listener.
 * Abort is forwarded to InputRequestHandler, and BeginSleep and EndSleep pause and resume the
 * sender's transport keep-alive. StopAssistance and Completed are only logged, and unlisted kinds
 * are ignored. Any exception from building or logging an event is thrown on the caller's thread
 * before the listener is reached.
 */
namespace Ixdara.Vim.Internal.Protocol.Handlers.Request
{
    using System;
    using System.Threading;
    using Api.Common;
    using Api.Common.Account;
    using Api.Events;
    using Api.Listeners;
    using Epas.Json.TransportObjects;
    using NLog;
    using Util;
    using AccountSearchCriteria = Api.Common.Account.AccountSearchCriteria;

    internal static class EventNotificationHandler
    {
        /// <summary>
        /// Shared NLog logger named by the class's full type name, used by every static method
        /// here.
        /// </summary>
        private static readonly Logger logger = LogManager.GetLogger(typeof(EventNotificationHandler).ToString());

        /// <summary>
        /// Routes one notification: session is used only for Abort and sender only for the sleep
        /// events. Kinds not listed fall to default and are dropped without logging. For example,
        /// CardInserted goes to HandleCardEvent, which builds a CardEvent of type CardInserted and
        /// calls OnCardEvent on a new thread.
        /// </summary>
        public static void Handle(
            ISession session,
            MessageHeader header,
            EventNotification eventNotification,
            IVimApiListener apiListener,
            IProtocolSender sender)
        {
            switch (eventNotification.EventToNotify)
            {
                // These six kinds are exactly the ones ToMaintenanceEventType maps, so its
                // throwing default cannot be reached through Handle.
                case EventToNotify.BeginMaintenance:
                case EventToNotify.EndMaintenance:
                case EventToNotify.Shutdown:
                case EventToNotify.Initialised:
                case EventToNotify.OutOfOrder:
                case EventToNotify.SecurityAlarm:
                    HandleMaintenanceEvent(header, eventNotification, apiListener);
                    break;
                case EventToNotify.Abort:
                    HandleReceivedAbortEvent(session, header);
                    break;
                case EventToNotify.CardInserted:
                case EventToNotify.CardRemoved:
                    HandleCardEvent(header, eventNotification, apiListener);
                    break;
                case EventToNotify.Reject:
                    HandleRejectEvent(header, eventNotification, apiListener);
                    break;
                case EventToNotify.BarcodeScanned:
                    HandleBarcodeScanEvent(header, eventNotification, apiListener);
                    break;
                // BeginSleep stops the transport keep-alive and EndSleep starts it again, so
                // keep-alive traffic is paused for the period between the two events.
                case EventToNotify.BeginSleep:
                    HandleBeginSleepEvent(header, sender);
                    break;
                case EventToNotify.EndSleep:
                    HandleEndSleepEvent(header, sender);
                    break;
                // Only logged; no listener is told about StopAssistance or Completed.
                case EventToNotify.StopAssistance:
                    logger.Info("TerminalId: {0}, EcrId: {1}, Received StopAssistance event, but it's not necessary to handle", header.POIID, header.SaleID);
                    break;
                case EventToNotify.Completed:
                    logger.Info("TerminalId: {0}, EcrId: {1}, Received Completed event. Message processing was complete before the terminal received AbortRequest", header.POIID, header.SaleID);
                    break;
                case EventToNotify.SaleWakeUp:
                    HandleAccountSearchEvent(header, eventNotification, apiListener);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Build, log, then notify; card, reject, barcode and account-search events follow the same
        /// three-step shape.
        /// </summary>
        private static void HandleMaintenanceEvent(
            MessageHeader messageHeader,
            EventNotification evnt,
            IVimApiListener listener)
        {
            var maintenanceEvent = BuildMaintenanceEvent(messageHeader, evnt);
            LogMaintenanceEvent(maintenanceEvent);
            NotifyMaintenanceEventOnNewThread(listener, maintenanceEvent);
        }

        /// <summary>
        /// Details are copied straight from EventDetails and may be null; the type comes from the
        /// EventToNotify value.
        /// </summary>
        private static MaintenanceEvent BuildMaintenanceEvent(MessageHeader messageHeader, EventNotification evnt)
        {
            return new MaintenanceEvent.Builder()
                .EcrId(messageHeader.SaleID)
                .TerminalId(messageHeader.POIID)
                .Timestamp(evnt.TimeStamp)
                .Details(evnt.EventDetails)
                .Type(ToMaintenanceEventType(evnt.EventToNotify))
                .Build();
        }

        private static MaintenanceEventType ToMaintenanceEventType(EventToNotify eventType)
        {
            switch (eventType)
            {
                case EventToNotify.BeginMaintenance:
                    return MaintenanceEventType.BeginMaintenance;
                case EventToNotify.EndMaintenance:
                    return MaintenanceEventType.EndMaintenance;
                case EventToNotify.Shutdown:
                    return MaintenanceEventType.Shutdown;
                case EventToNotify.Initialised:
                    return MaintenanceEventType.Initialised;
                case EventToNotify.OutOfOrder:
                    return MaintenanceEventType.OutOfOrder;
                case EventToNotify.SecurityAlarm:
                    return MaintenanceEventType.SecurityAlarm;
                default:
                    var message = string.Format("Unknown maintenance event type: '{0}'", eventType);
                    logger.Error(message);
                    throw new ArgumentOutOfRangeException(message);
            }
        }

        /// <summary>
        /// The event object itself is the third log argument, so its text is whatever the event's
        /// string form produces.
        /// </summary>
        private static void LogMaintenanceEvent(MaintenanceEvent evnt)
        {
            logger.Info(
                "TerminalId: {0}, EcrId: {1}, Maintenance event: {2}",
                evnt.TerminalId,
                evnt.EcrId,
                evnt);
        }

        /// <summary>
        /// Starts a dedicated foreground Thread per event rather than using the thread pool; the
        /// thread is neither tracked nor joined, so separate events can reach the listener
        /// concurrently and in any order.
        /// </summary>
        private static void NotifyMaintenanceEventOnNewThread(
            IVimApiListener listener,
            MaintenanceEvent maintenanceEvent)
        {
            new Thread(
                () => listener.OnTerminalMaintenanceEvent(maintenanceEvent))
                .Start();
        }

        /// <summary>
        /// Only the header's SaleID and POIID are passed on; the notification body is not read for
        /// Abort.
        /// </summary>
        private static void HandleReceivedAbortEvent(
            ISession session,
            MessageHeader messageHeader)
        {
            logger.Info("TerminalId: {0}, EcrId: {1}, Terminal Abort event", messageHeader.POIID, messageHeader.SaleID);

            InputRequestHandler.HandleEventNotificationAbort(
                session,
                messageHeader.SaleID,
                messageHeader.POIID);
        }

        private static void HandleCardEvent(
            MessageHeader messageHeader,
            EventNotification evnt,
            IVimApiListener listener)
        {
            var cardEvent = BuildCardEvent(messageHeader, evnt);
            LogCardEvent(cardEvent);
            NotifyCardEventOnNewThread(listener, cardEvent);
        }

        private static CardEvent BuildCardEvent(MessageHeader messageHeader, EventNotification evnt)
        {
            return new CardEvent.Builder()
                .EcrId(messageHeader.SaleID)
                .TerminalId(messageHeader.POIID)
                .Timestamp(evnt.TimeStamp)
                .Type(ToCardEventType(evnt.EventToNotify))
                .Build();
        }

        /// <summary>
        /// Anything other than CardInserted maps to CardRemoved; Handle only ever passes
        /// CardInserted or CardRemoved here.
        /// </summary>
        private static CardEventType ToCardEventType(EventToNotify eventType)
        {
            return eventType == EventToNotify.CardInserted
                ? CardEventType.CardInserted
                : CardEventType.CardRemoved;
        }

        private static void LogCardEvent(CardEvent evnt)
        {
            logger.Info(
                "TerminalId: {0}, EcrId: {1}, Card event: {2}",
                evnt.TerminalId,
                evnt.EcrId,
                evnt);
        }

        private static void NotifyCardEventOnNewThread(
            IVimApiListener listener,
            CardEvent cardEvent)
        {
            new Thread(
                () => listener.OnCardEvent(cardEvent))
                .Start();
        }

        /// <summary>
        /// A Reject notification reaches the listener as a CommunicationErrorEvent of type
        /// MessageRejectedByTerminal, not as an event kind of its own.
        /// </summary>
        private static void HandleRejectEvent(
            MessageHeader messageHeader,
            EventNotification evnt,
            IVimApiListener listener)
        {
            var communicationErrorEvent = BuildRejectEvent(messageHeader, evnt);
            LogRejectEvent(communicationErrorEvent, messageHeader, evnt);
            NotifyCommunicationErrorOnNewThread(listener, communicationErrorEvent);
        }

        private static CommunicationErrorEvent BuildRejectEvent(MessageHeader messageHeader, EventNotification evnt)
        {
            return new CommunicationErrorEvent.Builder()
                .EcrId(messageHeader.SaleID)
                .TerminalId(messageHeader.POIID)
                .Timestamp(evnt.TimeStamp)
                .Details(evnt.EventDetails)
                .Type(CommunicationErrorType.MessageRejectedByTerminal)
                .Build();
        }

        private static void LogRejectEvent(
            CommunicationErrorEvent communicationErrorEvent,
            MessageHeader messageHeader,
            EventNotification evnt)
        {
            // RejectedMessage holds the rejected message as Base64-encoded UTF-8, decoded here
            // only for the log; null gives an empty string. A malformed Base64 string makes
            // FromBase64String throw FormatException, and because logging runs before notification
            // the listener is then never called.
            var rejectedMessage = evnt.RejectedMessage != null
                ? BytesUtil.ConvertUTF8BytesToString(Convert.FromBase64String(evnt.RejectedMessage))
                : string.Empty;

            // Logged at Error level, whereas maintenance, card, barcode and account search events
            // are logged at Info.
            logger.Error(
                "TerminalId: {0}, EcrId: {1}, Communication error event: {2}. Rejected message: '{3}'",
                messageHeader.POIID,
                messageHeader.SaleID,
                communicationErrorEvent,
                rejectedMessage);
        }

        private static void NotifyCommunicationErrorOnNewThread(
            IVimApiListener listener,
            CommunicationErrorEvent communicationErrorEvent)
        {
            new Thread(
                () => listener.OnCommunicationErrorEvent(communicationErrorEvent))
                .Start();
        }

        private static void HandleBarcodeScanEvent(
            MessageHeader messageHeader,
            EventNotification eventNotification,
            IVimApiListener listener)
        {
            var barcodeScanEvent = BuildBarcodeScanEvent(messageHeader, eventNotification);
            LogBarcodeScanEvent(barcodeScanEvent);
            NotifyBarcodeScanEventOnNewThread(listener, barcodeScanEvent);
        }

        /// <summary>
        /// Reads OutputBarcode through _vf_EventData, so a BarcodeScanned notification must carry
        /// _vf_EventData. Conversion to the API barcode is done by InputResultCreator.ToBarcode,
        /// which also receives the header.
        /// </summary>
        private static BarcodeScanEvent BuildBarcodeScanEvent(MessageHeader messageHeader, EventNotification eventNotification)
        {
            return new BarcodeScanEvent.Builder()
                .EcrId(messageHeader.SaleID)
                .TerminalId(messageHeader.POIID)
                .Timestamp(eventNotification.TimeStamp)
                .Barcode(Internal.ResultCreators.InputResultCreator.ToBarcode(
                    eventNotification._vf_EventData.OutputBarcode,
                    messageHeader))
                .Build();
        }

        private static void LogBarcodeScanEvent(BarcodeScanEvent evnt)
        {
            logger.Info(
                "TerminalId: {0}, EcrId: {1}, Barcode scan event: {2}",
                evnt.TerminalId,
                evnt.EcrId,
                evnt);
        }

        private static void NotifyBarcodeScanEventOnNewThread(
            IVimApiListener listener,
            BarcodeScanEvent barcodeScanEvent)
        {
            new Thread(
                () => listener.OnBarcodeScanEvent(barcodeScanEvent))
                .Start();
        }

        private static void HandleBeginSleepEvent(MessageHeader messageHeader, IProtocolSender sender)
        {
            logger.Info("TerminalId: {0}, EcrId: {1}, Terminal BeginSleep event", messageHeader.POIID, messageHeader.SaleID);
            sender.StopTransportKeepAlive();
        }

        private static void HandleEndSleepEvent(MessageHeader messageHeader, IProtocolSender sender)
        {
            logger.Info("TerminalId: {0}, EcrId: {1}, Terminal EndSleep event", messageHeader.POIID, messageHeader.SaleID);
            sender.StartTransportKeepAlive();
        }

        /// <summary>
        /// A SaleWakeUp notification is reported to the listener as an account search event.
        /// </summary>
        private static void HandleAccountSearchEvent(
            MessageHeader messageHeader,
            EventNotification eventNotification,
            IVimApiListener listener)
        {
            var accountSearchEvent = BuildAccountSearchEvent(messageHeader, eventNotification);
            LogAccountSearchEvent(accountSearchEvent);
            NotifyAccountSearchEventOnNewThread(listener, accountSearchEvent);
        }

        private static AccountSearchEvent BuildAccountSearchEvent(
            MessageHeader messageHeader,
            EventNotification eventNotification)
        {
            return new AccountSearchEvent.Builder()
                .EcrId(messageHeader.SaleID)
                .TerminalId(messageHeader.POIID)
                .Timestamp(eventNotification.TimeStamp)
                .AccountSearchCriteria(BuildAccountSearchCriteria(eventNotification))
                .Build();
        }

        /// <summary>
        /// Returns null when EventDetails is null, so the event builder then receives null
        /// criteria. Otherwise EventDetails becomes the account ID search string. Operator ID and
        /// statuses are added only when _vf_EventData and its AccountSearchCriteria are both
        /// present. For example, EventDetails "1234" with statuses [Open, Locked] gives search
        /// string "1234" with those two statuses added in that order.
        /// </summary>
        private static AccountSearchCriteria BuildAccountSearchCriteria(EventNotification evnt)
        {
            if (evnt.EventDetails == null)
            {
                return null;
            }

            var accountSearchCriteriaBuilder = new AccountSearchCriteria.Builder();
            accountSearchCriteriaBuilder.AccountIdSearchString(evnt.EventDetails);

            if (evnt._vf_EventData != null && evnt._vf_EventData.AccountSearchCriteria != null)
            {
                accountSearchCriteriaBuilder.OperatorId(evnt._vf_EventData.AccountSearchCriteria.OperatorID);
                if (evnt._vf_EventData.AccountSearchCriteria.AccountStatus != null)
                {
                    foreach (AccountStatus accountStatus in evnt._vf_EventData.AccountSearchCriteria.AccountStatus)
                    {
                        accountSearchCriteriaBuilder.AddAccountStatus(ToAccountStatusType(accountStatus));
                    }
                }
            }

            return accountSearchCriteriaBuilder.Build();
        }

        /// <summary>
        /// An unrecognised status throws during building, so the whole account search event is
        /// dropped before logging or notification. The exception then reaches Handle's caller.
        /// </summary>
        private static AccountStatusType ToAccountStatusType(AccountStatus accountStatus)
        {
            switch (accountStatus)
            {
                case AccountStatus.Open:
                    return AccountStatusType.Open;
                case AccountStatus.Locked:
                    return AccountStatusType.Locked;
                case AccountStatus.Closed:
                    return AccountStatusType.Closed;
                default:
                    var message = string.Format("Unknown account status: {0}", accountStatus);
                    logger.Error(message);
                    throw new ArgumentOutOfRangeException(message);
            }
        }

        private static void LogAccountSearchEvent(AccountSearchEvent evnt)
        {
            logger.Info(
                "TerminalId: {0}, EcrId: {1}, Account search event: {2}",
                evnt.TerminalId,
                evnt.EcrId,
                evnt);
        }

        private static void NotifyAccountSearchEventOnNewThread(
            IVimApiListener listener,
            AccountSearchEvent accountSearchEvent)
        {
            new Thread(
                () => listener.OnAccountSearchEvent(accountSearchEvent))
                .Start();
        }
    }
}
