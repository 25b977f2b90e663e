/*
 * Requests card acquisition, pairing sale data with the brand and entry-mode constraints for
 * reading the card.
 */
namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Request
{
    using Common;
    using TransportObjects.Request.CardAcquisition;

    internal class CardAcquisitionRequest
    {
        public SaleData SaleData;
        public CardAcquisitionTransaction CardAcquisitionTransaction;
    }
}
