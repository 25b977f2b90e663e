/*
 * Factory contract; out T makes it covariant, so an ISessionFactory<Derived> converts to an
 * ISessionFactory<Base>.
 */
namespace Ixdara.Vim.Internal.Protocol {
    internal interface ISessionFactory<out T> {

        T CreateSession();
    }

}
