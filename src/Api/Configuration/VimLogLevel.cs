/*
 * Log levels in declared order, ERROR=0 through ALL=5.
 */
namespace Ixdara.Vim.Api.Configuration
{
    public enum VimLogLevel
    {
        ERROR,
        WARN,
        INFO,
        DEBUG,
        TRACE,
        ALL
    }
}
