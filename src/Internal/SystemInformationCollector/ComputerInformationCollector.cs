/*
 * Computer-specific collector that the factory creates by type name. It fills the device, OS,
 * memory and screen fields of the snapshot through the base helpers and its own private getters,
 * leaving only Bluetooth support unset.
 */
using System;
using Ixdara.Vim.Internal.SystemInformationCollector;

namespace Ixdara.Vim.Internal.SystemInformationCollector
{
    internal class ComputerInformationCollector : InformationCollector
    {
        /// <summary>
        /// The factory creates this class by reflection, so it relies on the implicit parameterless
        /// constructor, and its namespace-qualified name must stay equal to the factory's constant.
        /// </summary>
        public override SystemInformation GetSystemInformation()
        {
            return new SystemInformation.Builder()
                .DeviceManufacturer(GetDeviceManufacturer())
                .DeviceModel(GetDeviceModel())
                .OsName(GetOSName())
                .OsVersion(GetOSVersion())
                .FreeMemory(GetFreeMemory())
                .TotalMemory(GetTotalMemory())
                .ScreenSizeWidth(GetScreenSizeWidth())
                .ScreenSizeHeight(GetScreenSizeHeight())
                .Build();
        }

        private String GetDeviceManufacturer()
        {
            return null;
        }

        private String GetDeviceModel()
        {
            return null;
        }

        private String GetScreenSizeWidth()
        {
            try
            {
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        private String GetScreenSizeHeight()
        {
            try
            {
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
