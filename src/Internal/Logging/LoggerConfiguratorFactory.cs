/*
 * Chooses and instantiates the logging configurator by reflection. It inspects the text of an NLog
 * logger. If the text contains "NLog.Logger", the assembly-qualified NLogConfigurator type is
 * created; otherwise configuration fails. Every failure reaches the caller as VimConfigException.
 */
using System;
using Ixdara.Vim.Api.Configuration;

namespace Ixdara.Vim.Internal.Logging
{
	internal static class LoggerConfiguratorFactory
	{
		/// <summary>
		/// Assembly-qualified so Type.GetType can resolve it outside the calling assembly.
		/// </summary>
		private const string NlogConfiguratorClass = "Ixdara.Vim.Internal.Logging.NLogConfigurator, Ixdara.Vim";
		private const string NlogLoggerFactoryClassStringPrefix = "NLog.Logger";

		public static ILoggerConfigurator CreateLoggerConfigurator()
		{
			try
			{
				return CreateLoggerConfiguratorWithClass(GetLoggerConfiguratorClassName());
			}
			catch (Exception e)
			{
				throw new VimConfigException("Failed to configure logging", e);
			}
		}

		private static ILoggerConfigurator CreateLoggerConfiguratorWithClass(string className)
		{
			return (ILoggerConfigurator) Activator.CreateInstance(Type.GetType(className));
		}

		private static string GetLoggerConfiguratorClassName()
		{
			// Detection depends on the logger's ToString text containing the prefix below.
			string loggerClassName = NLog.LogManager.GetLogger(typeof(LoggerConfiguratorFactory).ToString()).ToString();

			string name;
			if (loggerClassName.Contains(NlogLoggerFactoryClassStringPrefix))
			{
				name = NlogConfiguratorClass;
			}
			else
			{
				throw new VimConfigException("Unknown logging framework detected: " + loggerClassName);
			}

			return name;
		}
	}
}
