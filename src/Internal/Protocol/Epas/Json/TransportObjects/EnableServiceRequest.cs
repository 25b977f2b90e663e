/*
 * Enable service request body: the transaction action, the services to enable and optional display
 * output.
 */
namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects {
    class EnableServiceRequest {
        public TransactionAction TransactionAction;
        public ServicesEnabled[] ServicesEnabled;
        public DisplayOutput DisplayOutput;//Optional
    }
}
