/*
 * A single-call hook that TerminalIdentificationProtocol uses to end its identification process.
 */
namespace Ixdara.Vim.Internal.TerminalIdentification
{
    interface IProcessTerminator
    {
        void Terminate();
    }
}
