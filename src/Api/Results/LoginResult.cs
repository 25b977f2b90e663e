/*
 * Stores what a terminal reported on a successful login: identifiers, timestamp, software details,
 * environment, capability set, global status, printer line length and optional proxy software
 * information. The internal Builder collects these through chained setters, with capabilities
 * added one at a time and deduplicated, and Build passes the builder to the private constructor,
 * which copies every value into readonly fields. The object has no setters, but the capability
 * list it exposes is the same List instance the builder filled, so the readonly fields fix only
 * the references.
 */
using System;
using System.Collections.Generic;
using Ixdara.Vim.Api.Common;

namespace Ixdara.Vim.Api.Results {
    public class LoginResult {

        private readonly String ecrId;
        private readonly String terminalId;
        private readonly String terminalSerialNumber;
        /// <summary>
        /// Left unset on the builder it stays default(DateTime), which is DateTime.MinValue.
        /// </summary>
        private readonly DateTime timestamp;
        private readonly String terminalSoftwareManufacturer;
        private readonly String terminalSoftwareName;
        private readonly String terminalSoftwareVersion;
        private readonly String terminalSoftwareCertificationCode;
        private readonly TerminalEnvironmentType terminalEnvironment;
        /// <summary>
        /// Never null after construction; it is the builder's own list, so results built from one
        /// builder share it and see capabilities added later.
        /// </summary>
        private readonly List<TerminalCapabilitiesType> terminalCapabilities;
        private readonly TerminalGlobalStatusType terminalGlobalStatus;

        /// <summary>
        /// Zero when the builder's setter was never called; no range check is applied.
        /// </summary>
        private readonly Int32 terminalPrinterLineLength;

        /// <summary>
        /// May be null; ToString leaves the whole proxy section out in that case.
        /// </summary>
        private readonly ProxySoftwareInformation proxySoftwareInformation;

        public String EcrId {
            get { return ecrId; }
        }

        public String TerminalId {
            get { return terminalId; }
        }

        public String TerminalSerialNumber {
            get { return terminalSerialNumber; }
        }

        public DateTime Timestamp {
            get { return timestamp; }
        }

        public String TerminalSoftwareManufacturer {
            get { return terminalSoftwareManufacturer; }
        }

        public String TerminalSoftwareName {
            get { return terminalSoftwareName; }
        }

        public String TerminalSoftwareVersion {
            get { return terminalSoftwareVersion; }
        }

        public String TerminalSoftwareCertificationCode {
            get { return terminalSoftwareCertificationCode; }
        }

        public TerminalEnvironmentType TerminalEnvironment {
            get { return terminalEnvironment; }
        }

        /// <summary>
        /// Returns the stored list itself, so a caller that adds or removes items changes this
        /// result and any other built from the same builder.
        /// </summary>
        public List<TerminalCapabilitiesType> TerminalCapabilities {
            get { return terminalCapabilities; }
        }

        public TerminalGlobalStatusType TerminalGlobalStatus {
            get { return terminalGlobalStatus; }
        }

        public Int32 TerminalPrinterLineLength {
            get { return terminalPrinterLineLength; }
        }

        public ProxySoftwareInformation ProxySoftwareInformation {
            get { return proxySoftwareInformation; }
        }

        /// <summary>
        /// Capabilities print comma-separated inside brackets, e.g. [A, B], or [] when none were
        /// added; the timestamp uses DateTime's default formatting for the current culture, and the
        /// printer line length is followed directly by the proxy section or the closing brace.
        /// </summary>
        public override String ToString() {
            return "LoginResult{" +
                    "ecrId='" + ecrId + "'" +
                    ", terminalId='" + terminalId + "'" +
                    ", terminalSerialNumber='" + terminalSerialNumber + "'" +
                    ", timestamp=" + timestamp +
                    ", terminalSoftwareManufacturer='" + terminalSoftwareManufacturer + "'" +
                    ", terminalSoftwareName='" + terminalSoftwareName + "'" +
                    ", terminalSoftwareVersion='" + terminalSoftwareVersion + "'" +
                    ", terminalSoftwareCertificationCode='" + terminalSoftwareCertificationCode + "'" +
                    ", terminalEnvironment=" + terminalEnvironment +
                    ", terminalCapabilities=[" + String.Join(", ", terminalCapabilities) + "]" +
                    ", terminalGlobalStatus=" + terminalGlobalStatus +
                    ", terminalPrinterLineLength=" + terminalPrinterLineLength + 
                    ( proxySoftwareInformation == null ? "" : ", proxySoftwareInformation='" + proxySoftwareInformation + "'") +
                    "}";
        }

        private LoginResult(Builder builder) {
            ecrId = builder.ecrId;
            terminalId = builder.terminalId;
            terminalSerialNumber = builder.terminalSerialNumber;
            timestamp = builder.timestamp;
            terminalSoftwareManufacturer = builder.terminalSoftwareManufacturer;
            terminalSoftwareName = builder.terminalSoftwareName;
            terminalSoftwareVersion = builder.terminalSoftwareVersion;
            terminalSoftwareCertificationCode = builder.terminalSoftwareCertificationCode;
            terminalEnvironment = builder.terminalEnvironment;
            // The ?? supplies an empty zero-capacity list for the null case; otherwise the
            // builder's list is kept by reference, not copied.
            terminalCapabilities = builder.terminalCapabilities ?? new List<TerminalCapabilitiesType>(0);
            terminalGlobalStatus = builder.terminalGlobalStatus;
            terminalPrinterLineLength = builder.terminalPrinterLineLength;

            proxySoftwareInformation = builder.proxySoftwareInformation;
        }

        internal class Builder {
            /// <summary>
            /// Created once per builder and never replaced; AddTerminalCapabilities is the only way
            /// capabilities enter a LoginResult.
            /// </summary>
            readonly internal List<TerminalCapabilitiesType> terminalCapabilities = new List<TerminalCapabilitiesType>();

            internal String ecrId;
            internal String terminalId;
            internal String terminalSerialNumber;
            internal DateTime timestamp;
            internal String terminalSoftwareManufacturer;
            internal String terminalSoftwareName;
            internal String terminalSoftwareVersion;
            internal String terminalSoftwareCertificationCode;
            internal TerminalEnvironmentType terminalEnvironment;
            internal TerminalGlobalStatusType terminalGlobalStatus;
            internal Int32 terminalPrinterLineLength;
            internal ProxySoftwareInformation proxySoftwareInformation;


            /// <summary>
            /// Scalar fields start at their type defaults: null strings, zero enum values, a
            /// MinValue timestamp and a zero line length.
            /// </summary>
            public Builder() {
            }

            public Builder EcrId(String val) {
                ecrId = val;
                return this;
            }
            public Builder TerminalId(String val) {
                terminalId = val;
                return this;
            }

            public Builder Timestamp(DateTime val) {
                timestamp = val;
                return this;
            }
            public Builder TerminalSoftwareManufacturer(String val) {
                terminalSoftwareManufacturer = val;
                return this;
            }
            public Builder TerminalSoftwareName(String val) {
                terminalSoftwareName = val;
                return this;
            }
            public Builder TerminalSoftwareVersion(String val) {
                terminalSoftwareVersion = val;
                return this;
            }
            public Builder TerminalSoftwareCertificationCode(String val) {
                terminalSoftwareCertificationCode = val;
                return this;
            }
            public Builder TerminalEnvironment(TerminalEnvironmentType val) {
                terminalEnvironment = val;
                return this;
            }
            /// <summary>
            /// Appends only values not already present, using List.Contains with default equality,
            /// so order follows first insertion: adding A, B, A yields [A, B]. Each check is a
            /// linear scan of the list.
            /// </summary>
            public Builder AddTerminalCapabilities(TerminalCapabilitiesType val) {
                if (!terminalCapabilities.Contains(val)) {
                    terminalCapabilities.Add(val);
                }
                return this;
            }
            public Builder TerminalSerialNumber(String val) {
                terminalSerialNumber = val;
                return this;
            }

            public Builder TerminalGlobalStatus(TerminalGlobalStatusType val) {
                terminalGlobalStatus = val;
                return this;
            }
            public Builder TerminalPrinterLineLength(Int32 val) {
                terminalPrinterLineLength = val;
                return this;
            }
            public Builder ProxySoftwareInformation(ProxySoftwareInformation val) {
                proxySoftwareInformation = val;
                return this;
            }

            /// <summary>
            /// Can be called more than once; each call makes a new result with the scalar values
            /// current at that moment, but all of them share the single capability list.
            /// </summary>
            public LoginResult Build() {
                return new LoginResult(this);
            }
        }
    }
}
