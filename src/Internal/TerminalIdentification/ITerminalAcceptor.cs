/*
 * Accept or Reject decision contract; both methods take no arguments and return nothing.
 */
namespace Ixdara.Vim.Internal.TerminalIdentification {
    internal interface ITerminalAcceptor	{
        void Accept();

        void Reject();
    }
}
