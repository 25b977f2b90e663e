/*
 * Transport object grouping an account item with its sale items and the results of its account
 * operations.
 */
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects;

namespace Ixdara.Vim.Internal.Protocol.Nexo.Json.TransportObjects
{
  internal class NexoAccountDetails
  {
    public AccountItem AccountItem;

    public SaleItem[] SaleItem;

    public NexoAccountOperationResult[] AccountOperationResult;
  }
}
