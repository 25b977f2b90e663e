/*
 * Declares a single operation, Terminate, with no arguments and no result.
 */
namespace Ixdara.Vim.Internal.TerminalIdentification
{
    interface IVimProcessTerminator
    {
        void Terminate();
    }
}
