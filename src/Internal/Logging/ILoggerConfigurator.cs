/*
 * Configures logging from a location, level, history limit and additivity flag.
 */
using Ixdara.Vim.Api.Configuration;

namespace Ixdara.Vim.Internal.Logging
{
    internal interface ILoggerConfigurator
    {
        void Configure(string logLocation, VimLogLevel logLevel, int maxLogHistory, bool logAdditivity);
    }
}
