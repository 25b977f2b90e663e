/*
 * Which side opens the connection: the terminal or the ECR.
 */
namespace Ixdara.Vim.Api.TerminalInformation
{
    public enum ConnectionInitiationType
    {
        TerminalInitiated,
        EcrInitiated
    }
}
