/*
 * Three connect modes: terminal, ECR or mixed.
 */
namespace Ixdara.Vim.Api.Configuration
{
    public enum VimConnectMode
    {
        TerminalConnectMode,
        EcrConnectMode,
        MixedConnectMode
    }
}
