/*
 * Records an account operation together with the payment or reversal response it produced, taking
 * those response types from the Response namespaces.
 */
namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Request.Account
{
    using TransportObjects.Common.Account;
    using Response.Payment;
    using TransportObjects.Response;
    internal class AccountOperationResult
    {
        public AccountOperation AccountOperation;
        public PaymentResponse PaymentResponse;
        public ReversalResponse ReversalResponse;
    }
}
