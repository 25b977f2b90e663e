/*
 * Abstract base for collectors: each subclass decides which fields go into a SystemInformation
 * snapshot, while these shared helpers read values from the runtime environment.
 */
using System;
using Ixdara.Vim.Internal.SystemInformationCollector;
using NLog;

namespace Ixdara.Vim.Internal.SystemInformationCollector
{
    internal abstract class InformationCollector
    {
        protected InformationCollector()
        {
        }

        public abstract SystemInformation GetSystemInformation();

        internal string GetOSName()
        {
            // Returns the name of the platform enum value, for example Win32NT on Windows
            // NT-family systems.
            return Environment.OSVersion.Platform.ToString();
        }

        internal string GetOSVersion()
        {
            // Version string in major.minor.build.revision form, taken from Environment.OSVersion.
            return Environment.OSVersion.Version.ToString();
        }

        internal string GetTotalMemory()
        {
            return null;
        }

        internal string GetFreeMemory()
        {
            return null;
        }

        internal string GetAvailableProcessors()
        {
            return null;
        }

        internal string GetRuntimeVersion()
        {
            // Version of the common language runtime, taken from Environment.Version.
            return Environment.Version.ToString();
        }
    }
}
