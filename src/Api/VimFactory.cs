/*
 * Creates the library's IVim implementation by reflection. CreateVim rejects a null config and
 * sets up logging from the config before anything is logged. It then writes a banner with library
 * type, version and the config, and instantiates the class named by a fixed type name, passing the
 * config to its constructor. Any failure after the null check is rethrown as
 * InvalidOperationException, with the original exception as the inner exception.
 */
using System;
using Ixdara.Vim.Api.Configuration;
using NLog;
using Ixdara.Vim.Internal.Logging;

namespace Ixdara.Vim.Api
{
    public static class VimFactory
    {
        private static readonly Logger logger = LogManager.GetLogger(typeof(VimFactory).ToString());

        private const string StockVimClassName = "Ixdara.Vim.Internal.VimImpl";

        public static IVim CreateVim(VimConfig config)
        {
            if (config == null)
            {
                throw new ArgumentNullException("config", "config is null");
            }

            try
            {
                // Must run before LogBasicInfo so the banner reaches the configured target.
                // LogConfiguration applies only the first call's settings, so later factory calls
                // keep the first logging setup.
                LogConfiguration.Configure(config.LogLocation, config.LogLevel, config.MaxLogHistory, config.LogAdditivity);
                LogBasicInfo(config);

                return CreateVimWithClass(GetImplementationClassName(), config);
            }
            catch (Exception e)
            {
                // An InvalidOperationException from CreateVimWithClass is wrapped a second time
                // here, so the root cause sits two inner exceptions deep.
                throw new InvalidOperationException(
                    "Failed to construct Vim instance using " + GetImplementationClassName(), e);
            }
        }

        private static void LogBasicInfo(VimConfig config)
        {
            logger.Info("========== {0} {1} ==========", Api.VimInfo.VimType, Api.VimInfo.VimVersion);
            logger.Info("Logger: {0}", ((Logger)logger).GetType());
            logger.Info(config);
        }

        private static string GetImplementationClassName()
        {
            return StockVimClassName;
        }

        private static IVim CreateVimWithClass(string className, VimConfig config)
        {
            try
            {                
                // The name has no assembly part, so it resolves only against the calling assembly
                // or the core library. If it is not found the result is null and the Activator
                // call fails.
                var classType = Type.GetType(className);

                IVim impl = null;
                // Always true when reached from CreateVim, so the implementation class needs a
                // constructor taking a VimConfig.
                if (config != null)
                {
                    impl = (IVim)Activator.CreateInstance(classType, new object[] { config });
                }
                else
                {
                    impl = (IVim)Activator.CreateInstance(classType);
                }

                return impl;
            }
            catch (Exception e)
            {
                throw new InvalidOperationException("Failed to construct Vim instance using " + GetImplementationClassName(), e);
            }
        }
    }
}
