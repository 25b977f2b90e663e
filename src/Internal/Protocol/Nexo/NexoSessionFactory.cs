/*
 * Creates a new NexoSession on each call, logged out and with no dialogue in progress.
 */
namespace Ixdara.Vim.Internal.Protocol.Nexo
{
  internal class NexoSessionFactory : ISessionFactory<NexoSession>
  {
    public NexoSession CreateSession()
    {
      return new NexoSession();
    }
  }
}
