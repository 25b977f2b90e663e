/*
 * Applies logging settings once per process. The first call creates a configurator through
 * LoggerConfiguratorFactory and applies it. Later calls only log a warning, and their arguments
 * are ignored.
 */
using Ixdara.Vim.Api.Configuration;

namespace Ixdara.Vim.Internal.Logging
{
	internal static class LogConfiguration
	{
		private static readonly NLog.Logger logger = NLog.LogManager.GetLogger(typeof(LogConfiguration).ToString());

		private static ILoggerConfigurator instance = null;

		public static void Configure(string logLocation, VimLogLevel logLevel, int maxLogHistory, bool logAdditivity)
		{
			if (instance == null)
			{
				instance = LoggerConfiguratorFactory.CreateLoggerConfigurator();
				instance.Configure(logLocation, logLevel, maxLogHistory, logAdditivity);
			}
			else
			{
				logger.Warn("Logging already configured");
			}
		}
	}
}
