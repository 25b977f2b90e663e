/*
 * Event callbacks for connection changes, communication errors, card insertion and removal,
 * terminal maintenance, barcode scans and account searches, with one method per event type.
 */
using Ixdara.Vim.Api.Events;

namespace Ixdara.Vim.Api.Listeners
{
    public interface IVimApiListener
    {
        void OnConnectionChangedEvent(ConnectionChangedEvent connectionChangedEvent);

        void OnCommunicationErrorEvent(CommunicationErrorEvent communicationErrorEvent);

        void OnCardEvent(CardEvent cardEvent);

        void OnTerminalMaintenanceEvent(MaintenanceEvent maintenanceEvent);

        void OnBarcodeScanEvent(BarcodeScanEvent barcodeScanEvent);

        void OnAccountSearchEvent(AccountSearchEvent accountSearchEvent);
    }
}
