/*
 * Starts or stops an array of enabled services, with optional output to display; TransactionAction
 * defaults to Start.
 */
namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Request
{
    using Common;
    internal class EnableServiceRequest
    {
        public TransactionAction TransactionAction;
        public ServicesEnabled[] ServicesEnabled;
        public DisplayOutput DisplayOutput;
    }
}
