/*
 * Fallback collector used when the computer-specific one cannot be created; it fills only the OS
 * name, OS version and memory fields, leaving device, screen and Bluetooth fields unset.
 */
using Ixdara.Vim.Internal.SystemInformationCollector;

namespace Ixdara.Vim.Internal.SystemInformationCollector
{
    internal class CommonInformationCollector : InformationCollector
    {
        public override SystemInformation GetSystemInformation()
        {
            return new SystemInformation.Builder()
                .OsName(GetOSName())
                .OsVersion(GetOSVersion())
                .FreeMemory(GetFreeMemory())
                .TotalMemory(GetTotalMemory())
                .Build();
        }
    }
}
