using System;
using System.Collections.Generic;
using Ixdara.Vim.Api.Common;
using Ixdara.Vim.Api.Common.Credentials;
using Ixdara.Vim.Internal.Global;

namespace Ixdara.Vim.Api.Parameters
{
    /// <summary>
    /// This class describes the parameter object for login request.
    /// It contains the credential/system information that is used to identify the ECR to the payment application,
    /// and that is registered and authenticated in VIM client. Without successfully executing the login request,
    /// no further VIM Service client interaction is possible from the ECR.
    /// </summary>
    public class LoginParameters
    {
        private readonly string ecrId;
        private readonly string ecrSerial;
        private readonly LanguageType ecrLanguage;
        /// <summary>
        /// The builder's list is shared rather than copied, so capabilities added after Build also
        /// appear here.
        /// </summary>
        private readonly List<EcrCapabilitiesType> ecrCapabilities;
        private readonly string softwareName;
        private readonly string softwareVersion;
        private readonly string softwareManufacturer;
        private readonly string softwareCertification;
        private readonly int ecrPrinterLineLength;
        private readonly bool printMerchantInformationFlag;
        private readonly ProxySoftwareInformation proxySoftwareInformation;
        private readonly Credentials gatewayLoginCredentials;

        /// <summary>
        /// Indicates device identifier against which client will issue requests (i.e. IP/IMEI address) 
        /// </summary>
        /// <returns> Unique ECR identifier </returns> 
        public string EcrId
        {
            get { return this.ecrId; }
        }

        /// <summary>
        /// Returns device serial number
        /// </summary>
        /// <returns> Device serial number </returns> 
        public string EcrSerial
        {
            get { return this.ecrSerial; }
        }

        /// <summary>
        /// Returns current language for this ECR 
        /// </summary>
        /// <returns> Current device language </returns> 
        public LanguageType EcrLanguage
        {
            get { return this.ecrLanguage; }
        }

        /// <summary>
        /// Returns ECR supported capabilities list  
        /// </summary>
        /// <returns> List of ECR supported capabilities </returns> 
        public List<EcrCapabilitiesType> EcrCapabilities
        {
            get { return this.ecrCapabilities; }
        }

        /// <summary>
        /// Returns unique VIM Service client software product name 
        /// </summary>
        /// <returns> Software product name </returns> 
        public string SoftwareName
        {
            get { return this.softwareName; }
        }

        /// <summary>
        /// Returns VIM Service client software product version number
        /// </summary>
        /// <returns> Software product version number</returns> 
        public string SoftwareVersion
        {
            get { return this.softwareVersion; }
        }

        /// <summary>
        /// Returns VIM Service client software product manufacturer
        /// </summary>
        /// <returns> Software product manufacturer </returns> 
        public string SoftwareManufacturer
        {
            get { return this.softwareManufacturer; }
        }

        /// <summary>
        /// Returns VIM Service client software product certification reference number if applicable
        /// </summary>
        /// <returns> Software product certification reference number </returns> 
        public string SoftwareCertification
        {
            get { return this.softwareCertification; }
        }

        /// <summary>
        /// Returns device printer maximum line length 
        /// </summary>
        /// <returns> Device printer maximum line length</returns> 
        public int EcrPrinterLineLength
        {
            get { return this.ecrPrinterLineLength; }
        }

        /// <summary>
        /// Returns print merchant information print flag 
        /// </summary>
        /// <returns> 
        ///  TRUE - print merchant information on the customer-facing display printer
        /// FALSE - do not print </returns> 
        public bool PrintMerchantInformationFlag
        {
            get { return this.printMerchantInformationFlag; }
        }

        /// <summary>
        /// Returns client environment software product version for each software component in the client environment
        /// </summary>
        /// <returns> Software product version for each software component in the client environment </returns> 
        public ProxySoftwareInformation ProxySoftwareInformation
        {
            get { return this.proxySoftwareInformation; }
        }
        /// <summary>
        /// Returns device login credentials
        /// </summary>
        /// <returns> Device login credentials object</returns> 
        public Credentials GatewayLoginCredentials
        {
            get { return this.gatewayLoginCredentials; }
        }

        /// <summary>
        /// Outputs all parameters in a readable format.
        /// </summary>
        public override string ToString()
        {
            // The proxy information and credentials are left out entirely when null, while every
            // other field is always printed.
            return "LoginParameters{" +
                "ecrId='" + EcrId + '\'' +
                ", ecrSerial='" + EcrSerial + '\'' +
                ", ecrLanguage=" + EcrLanguage +
                ", ecrCapabilities=[" + string.Join(", ", ecrCapabilities) +
                "], softwareName='" + SoftwareName + '\'' +
                ", softwareVersion='" + SoftwareVersion + '\'' +
                ", softwareManufacturer='" + SoftwareManufacturer + '\'' +
                ", softwareCertification='" + SoftwareCertification + '\'' +
                ", ecrPrinterLineLength=" + EcrPrinterLineLength +
                ", printMerchantInformationFlag=" + PrintMerchantInformationFlag +
                (proxySoftwareInformation == null ? "" : ", proxySoftwareInformation='" + proxySoftwareInformation + '\'') +
                (gatewayLoginCredentials == null ? "" : ", gatewayLoginCredentials='" + gatewayLoginCredentials + '\'') +
                '}';
        }

        /// <summary>
        /// Convenience builder for class constructors.
        /// </summary>
        public class Builder
        {
            internal string ecrId;
            internal string ecrSerial;
            /// <summary>
            /// The language starts out from the global default, so ValidateEcrLanguage fails only
            /// if that default is itself null.
            /// </summary>
            internal LanguageType? ecrLanguage = VimGlobal.DefaultEcrLanguage;
            internal readonly List<EcrCapabilitiesType> ecrCapabilities = new List<EcrCapabilitiesType>();

            internal string softwareName;
            internal string softwareVersion;
            internal string softwareManufacturer;
            /// <summary>
            /// The certification defaults to "NONE" so that it passes validation when it is
            /// unknown; setting it to null or whitespace makes Build throw.
            /// </summary>
            internal string softwareCertification = "NONE";
            /// <summary>
            /// The printer line length is never validated, so 0 is sent when the setter is not
            /// called.
            /// </summary>
            internal int ecrPrinterLineLength;
            /// <summary>
            /// Merchant information printing is on unless it is turned off explicitly.
            /// </summary>
            internal bool printMerchantInformationFlag = true;
            internal ProxySoftwareInformation proxySoftwareInformation;
            internal Credentials gatewayLoginCredentials;

            /// <summary>
            /// Initializes a new instance of LoginParameters
            /// </summary>
            public Builder() { }

            /// <summary>
            /// Sets an identifier against which client will issue requests (i.e. IP/ID address)
            /// </summary>
            /// <param name="ecrId">Unique ECR identifier</param>
            /// <returns>Current builder instance.</returns>
            /// <seealso cref="LoginParameters.EcrId"/>
            public Builder EcrId(string ecrId)
            {
                this.ecrId = ecrId;
                return this;
            }

            /// <summary>
            /// Sets a device serial number
            /// </summary>
            /// <param name="ecrSerial">Device serial number</param>
            /// <returns>Current builder instance.</returns>
            /// <seealso cref="LoginParameters.EcrSerial"/>
            public Builder EcrSerial(string ecrSerial)
            {
                this.ecrSerial = ecrSerial;
                return this;
            }

            /// <summary>
            /// Sets an ECR device language
            /// </summary>
            /// <param name="languageType">ECR device language</param>
            /// <returns>Current builder instance.</returns>
            /// <seealso cref="LoginParameters.EcrLanguage"/>
            public Builder EcrLanguage(LanguageType languageType)
            {
                this.ecrLanguage = languageType;
                return this;
            }

            /// <summary>
            /// Sets an ECR supported capabilities
            /// </summary>
            /// <param name="ecrCapability">ECR device supported capability</param>
            /// <returns>Current builder instance.</returns>
            /// <seealso cref="LoginParameters.EcrCapabilities"/>
            public Builder AddEcrCapability(EcrCapabilitiesType ecrCapability)
            {
                // Capabilities are value types, so there is no null check; a repeated capability
                // is not added again, and the first one keeps its place.
                if (!this.ecrCapabilities.Contains(ecrCapability))
                {
                    this.ecrCapabilities.Add(ecrCapability);
                }
                return this;
            }

            /// <summary>
            /// Sets a unique VIM Service client software product name
            /// </summary>
            /// <param name="softwareName">Software product name</param>
            /// <returns>Current builder instance.</returns>
            /// <seealso cref="LoginParameters.SoftwareName"/>
            public Builder SoftwareName(string softwareName)
            {
                this.softwareName = softwareName;
                return this;
            }

            /// <summary>
            /// Sets VIM Service client software product version number
            /// </summary>
            /// <param name="softwareVersion">Software product version number</param>
            /// <returns>Current builder instance.</returns>
            /// <seealso cref="LoginParameters.SoftwareVersion"/>
            public Builder SoftwareVersion(string softwareVersion)
            {
                this.softwareVersion = softwareVersion;
                return this;
            }

            /// <summary>
            /// Sets a VIM Service client software product manufacturer
            /// </summary>
            /// <param name="softwareManufacturer">Software product manufacturer</param>
            /// <returns>Current builder instance.</returns>
            /// <seealso cref="LoginParameters.SoftwareManufacturer"/>
            public Builder SoftwareManufacturer(string softwareManufacturer)
            {
                this.softwareManufacturer = softwareManufacturer;
                return this;
            }

            /// <summary>
            /// Sets a VIM Service client software product name certification reference number, e.g. acquirer certified list of payment application software product used by the POI; NONE if unknown
            /// </summary>
            /// <param name="softwareCertification">Software product certification reference number</param>
            /// <returns>Current builder instance.</returns>
            /// <seealso cref="LoginParameters.SoftwareCertification"/>
            public Builder SoftwareCertification(string softwareCertification)
            {
                this.softwareCertification = softwareCertification;
                return this;
            }

            /// <summary>
            /// Sets a device printer column count for line length
            /// </summary>
            /// <param name="ecrPrinterLineLength">Device printer maximum line length</param>
            /// <returns>Current builder instance.</returns>
            /// <seealso cref="LoginParameters.EcrPrinterLineLength"/>
            public Builder EcrPrinterLineLength(int ecrPrinterLineLength)
            {
                this.ecrPrinterLineLength = ecrPrinterLineLength;
                return this;
            }

            /// <summary>
            /// Sets client flag for whether to print merchant information
            /// </summary>
            /// <param name="printMerchantInformationFlag">Print merchant information flag</param>
            /// <returns>Current builder instance.</returns>
            /// <seealso cref="LoginParameters.PrintMerchantInformationFlag"/>
            public Builder PrintMerchantInformationFlag(bool printMerchantInformationFlag)
            {
                this.printMerchantInformationFlag = printMerchantInformationFlag;
                return this;
            }

            /// <summary>
            /// Sets a client environment software product version for each software component in the client environment
            /// </summary>
            /// <param name="proxySoftwareInformation">Proxy environment software version information</param>
            /// <returns>Current builder instance.</returns>
            /// <seealso cref="LoginParameters.ProxySoftwareInformation"/>
            public Builder ProxySoftwareInformation(ProxySoftwareInformation proxySoftwareInformation)
            {
                this.proxySoftwareInformation = proxySoftwareInformation;
                return this;
            }

            /// <summary>
            /// Sets the optional login credentials, used in situations where the ECR act as Gateway proxy
            /// </summary>
            /// <param name="credentials">Login credentials object</param>
            /// <returns>Current builder instance.</returns>
            /// <seealso cref="LoginParameters.GatewayLoginCredentials"/>
            public Builder GatewayLoginCredentials(Credentials credentials)
            {
                this.gatewayLoginCredentials = credentials;
                return this;
            }

            /// <summary>
            /// Finalize the current state of the builder and creates a
            /// new LoginParameters-object.
            /// </summary>
            /// <returns>The resulting LoginParameters-object.</returns>
            public LoginParameters Build()
            {
                ValidateParameters();
                return new LoginParameters(this);
            }

            /// <summary>
            /// The checks run in this order and stop at the first failure, so only one missing
            /// field is reported per Build call.
            /// </summary>
            private void ValidateParameters()
            {
                ValidateEcrId();
                ValidateEcrSerial();
                ValidateEcrLanguage();
                ValidateEcrCapabilities();
                ValidateSoftwareName();
                ValidateSoftwareVersion();
                ValidateSoftwareManufacturer();
                ValidateSoftwareCertification();
            }

            private void ValidateEcrId()
            {
                if (string.IsNullOrWhiteSpace(ecrId))
                {
                    throw new System.ArgumentException("EcrId is required.");
                }
            }

            private void ValidateEcrSerial()
            {
                if (string.IsNullOrWhiteSpace(ecrSerial))
                {
                    throw new System.ArgumentException("EcrSerial is required.");
                }
            }

            private void ValidateEcrLanguage()
            {
                if (!ecrLanguage.HasValue)
                {
                    throw new System.ArgumentException("EcrLanguage is required.");
                }
            }

            private void ValidateEcrCapabilities()
            {
                // At least one capability must be added; an empty list is not allowed at login.
                if (ecrCapabilities.Count == 0)
                {
                    throw new System.ArgumentException("EcrCapabilities is required.");
                }
            }

            private void ValidateSoftwareName()
            {
                if (string.IsNullOrWhiteSpace(softwareName))
                {
                    throw new System.ArgumentException("SoftwareName is required.");
                }
            }

            private void ValidateSoftwareVersion()
            {
                if (string.IsNullOrWhiteSpace(softwareVersion))
                {
                    throw new System.ArgumentException("SoftwareVersion is required.");
                }
            }

            private void ValidateSoftwareManufacturer()
            {
                if (string.IsNullOrWhiteSpace(softwareManufacturer))
                {
                    throw new System.ArgumentException("SoftwareManufacturer is required.");
                }
            }

            private void ValidateSoftwareCertification()
            {
                if (string.IsNullOrWhiteSpace(softwareCertification))
                {
                    throw new System.ArgumentException("SoftwareCertification is required.");
                }
            }
        }

        private LoginParameters(Builder builder)
        {
            this.ecrId = builder.ecrId;
            this.ecrSerial = builder.ecrSerial;
            // .Value is read without a check because ValidateEcrLanguage has already confirmed
            // that a language is set.
            this.ecrLanguage = builder.ecrLanguage.Value;
            this.ecrCapabilities = builder.ecrCapabilities ?? new List<EcrCapabilitiesType>(0);
            this.softwareName = builder.softwareName;
            this.softwareVersion = builder.softwareVersion;
            this.softwareManufacturer = builder.softwareManufacturer;
            this.softwareCertification = builder.softwareCertification;
            this.ecrPrinterLineLength = builder.ecrPrinterLineLength;
            this.printMerchantInformationFlag = builder.printMerchantInformationFlag;
            this.proxySoftwareInformation = builder.proxySoftwareInformation;
            this.gatewayLoginCredentials = builder.gatewayLoginCredentials;
        }
    }
}
