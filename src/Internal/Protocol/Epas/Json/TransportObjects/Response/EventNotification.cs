/*
 * Body of an event notification. The envelope accepts it only inside a request whose header is
 * Event/Notification.
 */
using System;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Common;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Common.Account;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Common.Barcode;

namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Response
{
    internal class EventNotification
    {
        /// <summary>
        /// Not nullable, so a missing timestamp parses as default(DateTime). It is written with the
        /// converter's date format.
        /// </summary>
        public DateTime TimeStamp;
        public EventToNotify EventToNotify;
        public string EventDetails;
        public string RejectedMessage;
        public bool? MaintenanceRequiredFlag;
        public DisplayOutput[] DisplayOutput;
        /// <summary>
        /// Extension data that can carry a barcode and account search criteria along with the
        /// event.
        /// </summary>
        public _vf_EventData _vf_EventData;
    }

    internal class _vf_EventData
    {
        public OutputBarcode OutputBarcode;
        public AccountSearchCriteria AccountSearchCriteria;
    }
}
