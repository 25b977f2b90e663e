/*
 * Request body carrying account details and the current account operation result for an operation
 * selection.
 */
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects;

namespace Ixdara.Vim.Internal.Protocol.Nexo.Json.TransportObjects
{
  internal class NexoAccountOperationSelectionRequest
  {
    public NexoAccountDetails AccountDetails;

    public CurrentAccountOperationResult CurrentAccountOperationResult;
  }
}
