/*
 * Card acquisition request body: sale data plus the acquisition transaction parameters.
 */
namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects {
    class CardAcquisitionRequest {
        public SaleData SaleData;
        public CardAcquisitionTransaction CardAcquisitionTransaction;
    }
}
