/*
 * Immutable snapshot of device and environment details, filled through the nested Builder. The
 * private constructor copies every builder field once, so later builder calls do not alter a
 * snapshot that is already built. All values are strings or a nullable flag, so a field that no
 * collector sets stays null.
 */
using System;
using Ixdara.Vim.Internal.SystemInformationCollector;

namespace Ixdara.Vim.Internal.SystemInformationCollector
{
    internal class SystemInformation
    {
        private readonly String deviceManufacturer;
        private readonly String deviceModel;
        private readonly String osName;
        private readonly String osVersion;
        private readonly String screenSizeWidth;
        private readonly String screenSizeHeight;
        private readonly String totalMemory;
        private readonly String freeMemory;
        /// <summary>
        /// Nullable so that a null value, meaning not reported, differs from an explicit false.
        /// </summary>
        private readonly bool? bluetoothSupport;

        public String DeviceManufacturer { get { return deviceManufacturer; } }
        public String DeviceModel { get { return deviceModel; } }
        public String OsName { get { return osName; } }
        public String OsVersion { get { return osVersion; } }
        public String ScreenSizeWidth { get { return screenSizeWidth; } }
        public String ScreenSizeHeight { get { return screenSizeHeight; } }
        public String TotalMemory { get { return totalMemory; } }
        public String FreeMemory { get { return freeMemory; } }
        public bool? BluetoothSupport { get { return bluetoothSupport; } }

        /// <summary>
        /// Only Build calls this. It reads the builder's internal fields directly, so a new field
        /// has to be declared in both classes and copied here.
        /// </summary>
        private SystemInformation(Builder builder)
        {
            this.deviceManufacturer = builder.deviceManufacturer;
            this.deviceModel = builder.deviceModel;
            this.osName = builder.osName;
            this.osVersion = builder.osVersion;
            this.totalMemory = builder.totalMemory;
            this.freeMemory = builder.freeMemory;

            this.screenSizeWidth = builder.screenSizeWidth;
            this.screenSizeHeight = builder.screenSizeHeight;
            this.bluetoothSupport = builder.bluetoothSupport;
        }

        /// <summary>
        /// Each setter stores its value and returns the same builder for chaining. Calling a setter
        /// twice keeps the last value, and Build can be called repeatedly, each call producing a
        /// separate snapshot from the builder's current values.
        /// </summary>
        internal class Builder
        {
            internal String deviceManufacturer;
            internal String deviceModel;
            internal String osName;
            internal String osVersion;
            internal String screenSizeWidth;
            internal String screenSizeHeight;
            internal String totalMemory;
            internal String freeMemory;
            /// <summary>
            /// Stays null until BluetoothSupport is called.
            /// </summary>
            internal bool? bluetoothSupport;

            public Builder DeviceManufacturer(String deviceManufacturer)
            {
                this.deviceManufacturer = deviceManufacturer;
                return this;
            }

            public Builder DeviceModel(String deviceModel)
            {
                this.deviceModel = deviceModel;
                return this;
            }

            public Builder OsName(String osName)
            {
                this.osName = osName;
                return this;
            }

            public Builder OsVersion(String osVersion)
            {
                this.osVersion = osVersion;
                return this;
            }

            public Builder TotalMemory(String totalMemory)
            {
                this.totalMemory = totalMemory;
                return this;
            }

            public Builder FreeMemory(String freeMemory)
            {
                this.freeMemory = freeMemory;
                return this;
            }

            public Builder ScreenSizeWidth(String screenSizeWidth)
            {
                this.screenSizeWidth = screenSizeWidth;
                return this;
            }

            public Builder ScreenSizeHeight(String screenSizeHeight)
            {
                this.screenSizeHeight = screenSizeHeight;
                return this;
            }

            /// <summary>
            /// Takes a plain bool, so once this is called the flag cannot be set back to null
            /// through the builder.
            /// </summary>
            public Builder BluetoothSupport(bool hasBluetooth)
            {
                this.bluetoothSupport = hasBluetooth;
                return this;
            }

            public SystemInformation Build()
            {
                return new SystemInformation(this);
            }
        }
    }
}
