/*
 * Chooses and creates the collector: it resolves the computer-specific class by name and
 * instantiates it, falling back to CommonInformationCollector on any failure.
 */
using System;
using Ixdara.Vim.Internal.SystemInformationCollector;
using NLog;

namespace Ixdara.Vim.Internal.SystemInformationCollector
{
    internal static class InformationCollectorFactory
    {
        private static readonly Logger logger = LogManager.GetLogger(typeof(InformationCollectorFactory).ToString());
        /// <summary>
        /// The name is namespace-qualified with no assembly name, so Type.GetType searches only the
        /// calling assembly and the core library.
        /// </summary>
        private const string ComputerInformationCollectorClass = "Ixdara.Vim.Internal.SystemInformationCollector.ComputerInformationCollector";

        /// <summary>
        /// A new collector is created on every call. If Type.GetType cannot resolve the name it
        /// returns null and Activator.CreateInstance throws; the catch logs a warning and returns
        /// the common collector, and a failed cast ends up in the same catch.
        /// </summary>
        internal static InformationCollector CreateInformationCollector()
        {
            try
            {
                return CreateInformationCollectorWithClass(GetSystemInformationCollectorClassName());
            }
            catch (Exception e)
            {
                logger.Warn(e, "Failed to create system specific information collector: ");
                return new CommonInformationCollector();
            }
        }

        private static InformationCollector CreateInformationCollectorWithClass(String className)
        {
            return (InformationCollector)Activator.CreateInstance(Type.GetType(className));
        }

        private static String GetSystemInformationCollectorClassName()
        {
            return ComputerInformationCollectorClass;
        }
    }
}
