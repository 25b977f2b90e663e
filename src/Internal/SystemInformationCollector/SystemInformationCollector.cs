/*
 * Entry point for the snapshot: each call asks the factory for a fresh collector and returns its
 * newly built SystemInformation, with nothing cached between calls.
 */
using Ixdara.Vim.Internal.SystemInformationCollector;

namespace Ixdara.Vim.Internal.SystemInformationCollector
{
    internal static class SystemInformationCollector
    {
        internal static SystemInformation GetSystemInformation()
        {
            return InformationCollectorFactory.CreateInformationCollector().GetSystemInformation();
        }
    }
}
