/*
 * Builds a new GpaSession, which starts logged out and idle.
 */
namespace Ixdara.Vim.Internal.Protocol.Gpa
{
    
    internal class GpaSessionFactory : ISessionFactory<GpaSession>
    {

        public GpaSession CreateSession()
        {
            return new GpaSession();
        }
    }
}
