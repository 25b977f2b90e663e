using System;

namespace Ixdara.Vim.Api.Common
{

    /// <summary>
    ///     Object containing software information for the POI.
    /// </summary>
    public class ProxySoftwareInformation
    {
        private readonly string applicationName;
        private readonly string softwareVersion;
        private readonly bool updateFlag;

        /// <summary>
        ///     Name of the application.
        /// </summary>
        public string ApplicationName => applicationName;

        /// <summary>
        ///     Software Version i.e. 1.23.81.
        /// </summary>
        public string SoftwareVersion => softwareVersion;

        /// <summary>
        ///     Indicates whether this software update must be immediately applied.
        ///     If true, a reinit will be required.
        ///     If false, this software update can be queued and applied in a batch update later.
        /// </summary>
        public bool UpdateFlag => updateFlag;

        /// <inheritdoc/>
        public override string ToString()
        {
            return $"ProxySoftwareInformation{{applicationName='{applicationName}', softwareVersion='{softwareVersion}', updateFlag={updateFlag}}}";
        }

        /// <summary>
        /// Copies builder state once; later changes to the builder do not affect this instance.
        /// </summary>
        private ProxySoftwareInformation(Builder builder)
        {
            applicationName = builder.applicationName;
            softwareVersion = builder.softwareVersion;
            updateFlag = builder.updateFlag;
        }

        /// <summary>
        ///     Builder for the software information of the POI.
        /// </summary>
        public class Builder
        {
            internal string applicationName;
            internal string softwareVersion;
            /// <summary>
            /// Defaults to false when UpdateFlag is never called, which reads as an update that can
            /// be queued.
            /// </summary>
            internal bool updateFlag;

            /// <summary>
            ///     Set application name.
            /// </summary>
            /// <param name="val">application name.</param>
            /// <returns>Builder</returns>
            public Builder ApplicationName(string val)
            {
                applicationName = val;
                return this;
            }

            /// <summary>
            ///     Set software version.
            /// </summary>
            /// <param name="val">software version.</param>
            /// <returns>Builder</returns>
            public Builder SoftwareVersion(string val)
            {
                softwareVersion = val;
                return this;
            }

            /// <summary>
            ///     Set software update flag.
            /// </summary>
            /// <param name="val">update flag.</param>
            /// <returns>Builder</returns>
            public Builder UpdateFlag(bool val)
            {
                updateFlag = val;
                return this;
            }

            /// <summary>
            ///     Build the ProxySoftwareInformation.
            /// </summary>
            /// <returns>ProxySoftwareInformation.</returns>
            public ProxySoftwareInformation Build()
            {
                // Validation runs before the constructor, so an invalid builder never produces an
                // instance and the same builder can be corrected and built again.
                ValidateParameters();

                return new ProxySoftwareInformation(this);
            }

            /// <summary>
            /// Application name is checked before software version, so when both are missing the
            /// exception names ApplicationName.
            /// </summary>
            private void ValidateParameters()
            {
                ValidateApplicationName();
                ValidateSoftwareVersion();
            }

            private void ValidateApplicationName()
            {
                // Null, empty and whitespace-only names are all rejected the same way.
                if (string.IsNullOrWhiteSpace(applicationName))
                {
                    throw new ArgumentException("ApplicationName is required.");
                }
            }

            private void ValidateSoftwareVersion()
            {
                // A version of only spaces counts as missing; the text itself is never parsed, so
                // any non-blank form is accepted.
                if (string.IsNullOrWhiteSpace(softwareVersion))
                {
                    throw new ArgumentException("SoftwareVersion is required.");
                }
            }
        }
    }
}
