/*
 * Declares a two-way decision, Accept or Reject; neither takes arguments nor returns anything.
 */
namespace Ixdara.Vim.Internal.TerminalIdentification
{
    interface IVimTerminalAcceptor
    {
        void Accept();
        void Reject();
    }
}
