/*
 * Returns a new EpasSession on every call, so no session is shared.
 */
using Ixdara.Vim.Internal.Protocol.Epas;

namespace Ixdara.Vim.Internal.Protocol
{
    internal class EpasSessionFactory : ISessionFactory<EpasSession>
    {
        public EpasSession CreateSession()
        {
            return new EpasSession();
        }
    }
}
