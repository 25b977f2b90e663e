/*
 * Adds the library's file logging to NLog without replacing the existing setup. It builds a file
 * target and a rule that matches only the library's loggers, then puts the rule ahead of the
 * existing rules and reassigns the configuration so NLog applies it.
 */
using System;
using System.IO;
using System.Text;
using NLog;
using NLog.Config;
using NLog.Layouts;
using NLog.Targets;
using VimLogLevel = Ixdara.Vim.Api.Configuration.VimLogLevel;

namespace Ixdara.Vim.Internal.Logging
{
	internal class NLogConfigurator : ILoggerConfigurator
	{
		/// <summary>
		/// ${shortdate} puts the date in the file name, so each day writes to a new file.
		/// </summary>
		private const string LogFilePattern = "vim_${shortdate}.log";
		private const string LogStatementPattern = "${longdate} ${pad:padding=-5:inner=${level:uppercase=true}} ${threadid} ${logger} - ${message} ${exception:format=tostring}";

		public void Configure(string logLocation, VimLogLevel logLevel, int maxLogHistory, bool logAdditivity)
		{
			try
			{
				// Reuses the application's existing NLog configuration when there is one, so its
				// targets and rules stay in place.
				LoggingConfiguration config = LogManager.Configuration ?? new LoggingConfiguration();

				var target = new FileTarget
				{
					FileName = Path.Combine(logLocation, LogFilePattern),
					Layout = LogStatementPattern,
					MaxArchiveFiles = maxLogHistory,
					Encoding = Encoding.UTF8
				};
				// The rule covers only loggers whose names start with "Ixdara.Vim".
				var rule = new LoggingRule("Ixdara.Vim*", MapToNLogLevel(logLevel), target);
				// With additivity off the rule is final, so matching events stop here and do not
				// also reach rules that come after it.
				rule.Final = !logAdditivity;
				// Inserted at index 0 so the rule is evaluated first, which the final flag needs
				// in order to hold back later rules.
				config.LoggingRules.Insert(0, rule);

				LogManager.Configuration = config;
			}
			catch (Exception e)
			{
				throw new InvalidOperationException("Failed to configure Vim logging.", e);
			}
		}

		private LogLevel MapToNLogLevel(VimLogLevel logLevel)
		{
			switch (logLevel)
			{
				case VimLogLevel.ERROR:
					return LogLevel.Error;

				case VimLogLevel.WARN:
					return LogLevel.Warn;

				case VimLogLevel.INFO:
					return LogLevel.Info;

				case VimLogLevel.DEBUG:
					return LogLevel.Debug;

				case VimLogLevel.TRACE:
					return LogLevel.Trace;

				// NLog has no level below Trace, so ALL maps to Trace, the same as TRACE.
				case VimLogLevel.ALL:
					return LogLevel.Trace;
			}

			// Any value not listed in the switch falls back to Info.
			return LogLevel.Info;
		}
	}
}
