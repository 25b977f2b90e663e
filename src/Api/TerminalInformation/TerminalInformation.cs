/*
 * Holds the immutable identity and connection details of a terminal. The nested Builder collects
 * values through chained setters. Build then checks the mandatory fields and passes the builder to
 * the private constructor, which copies the values and fills in defaults. Protocol name and
 * version start out as the EPAS constants from BuildGeneratedConfig, so callers only need to set
 * them for another protocol. Serial number and connection have no default and must be set before
 * Build.
 */
using System;
using System.Collections.Generic;
using Ixdara.Vim.Api.TerminalInformation.TerminalConnection;
using Ixdara.Vim.Internal.Global;

namespace Ixdara.Vim.Api.TerminalInformation
{
    /// <summary>
    /// Terminal information.
    /// Model to contain terminal specific information set by terminal.
    /// </summary>
    public class TerminalInformation
    {
        /// <summary>
        /// Fields are set once in the constructor from the builder. The sub-device list is the same
        /// list instance the builder held, not a copy.
        /// </summary>
        private readonly string serialNumber;
        private readonly string terminalId;
        private readonly string protocolName;
        private readonly string protocolVersion;
        private readonly List<TerminalSubDevice> subDevices;
        private readonly TerminalConnection.TerminalConnection terminalConnection;

        /// <summary>
        /// Builder.
        /// Builds terminal information.
        /// </summary>
        public class Builder
        {
            /// <summary>
            /// Internal so the private TerminalInformation constructor can read the builder state
            /// directly.
            /// </summary>
            internal string serialNumber;
            internal string terminalId;
            /// <summary>
            /// Default protocol values. Passing null or whitespace to ProtocolName or
            /// ProtocolVersion later makes Build throw instead of falling back to these.
            /// </summary>
            internal string protocolName = BuildGeneratedConfig.EpasRetailerProtocol.ProtocolName;
            internal string protocolVersion = BuildGeneratedConfig.EpasRetailerProtocol.ProtocolVersion;
            internal List<TerminalSubDevice> subDevices;
            internal TerminalConnection.TerminalConnection terminalConnection;

            public Builder()
            {
            }

            /// <summary>
            /// Sets terminal's serial number.
            /// </summary>
            /// <param name="serialNumber">The serial number.</param>
            /// <returns>Builder.</returns>
            public Builder SerialNumber(string serialNumber)
            {
                this.serialNumber = serialNumber;
                return this;
            }

            /// <summary>
            /// Sets terminal id.
            /// </summary>
            /// <param name="terminalId">The terminal id.</param>
            /// <returns>Terminal information builder.</returns>
            public Builder TerminalId(string terminalId)
            {
                // Optional. A null or whitespace id is replaced by the serial number when the
                // instance is built.
                this.terminalId = terminalId;
                return this;
            }

            /// <summary>
            /// Sets terminal's protocol name.
            /// </summary>
            /// <param name="protocolName">The protocol name.</param>
            /// <returns>Builder.</returns>
            public Builder ProtocolName(string protocolName)
            {
                this.protocolName = protocolName;
                return this;
            }



            /// <summary>
            /// Sets terminal's protocol version.
            /// </summary>
            /// <param name="protocolVersion">The protocol version.</param>
            /// <returns>Builder.</returns>
            public Builder ProtocolVersion(string protocolVersion)
            {
                this.protocolVersion = protocolVersion;
                return this;
            }

            /// <summary>
            /// Sets terminal sub devices.
            /// </summary>
            /// <param name="subDevices">The sub devices.</param>
            /// <returns>Builder.</returns>
            public Builder SubDevices(List<TerminalSubDevice> subDevices)
            {
                // Stored by reference, so later changes to the caller's list show through
                // SubDevices. Null is allowed and becomes an empty list.
                this.subDevices = subDevices;
                return this;
            }

            /// <summary>
            /// Sets the <see cref="TerminalConnection  "/> information.
            /// Mandatory.
            /// </summary>
            /// <returns>Builder.</returns>
            public Builder TerminalConnection(TerminalConnection.TerminalConnection terminalConnection)
            {
                this.terminalConnection = terminalConnection;
                return this;
            }

            /// <summary>
            /// Builds terminal information.
            /// </summary>
            /// <returns>Terminal information.</returns>
            public TerminalInformation Build()
            {
                // Validation runs before construction, so no instance exists with a missing
                // mandatory field. The first failing check throws ArgumentException, checked in
                // the order serial number, protocol name, protocol version, connection.
                ValidateParameters();
                return new TerminalInformation(this);
            }

            private void ValidateParameters()
            {
                ValidateSerialNumber();
                ValidateProtocolName();
                ValidateProtocolVersion();
                ValidateTerminalConnection();
            }

            /// <summary>
            /// Whitespace-only text counts as missing, so a serial number of "   " is rejected like
            /// null or an empty string.
            /// </summary>
            private void ValidateSerialNumber()
            {
                if (string.IsNullOrWhiteSpace(serialNumber))
                {
                    throw new ArgumentException("SerialNumber is mandatory");
                }
            }

            private void ValidateProtocolName()
            {
                if (string.IsNullOrWhiteSpace(protocolName))
                {
                    throw new ArgumentException("ProtocolName is mandatory");
                }
            }

            private void ValidateProtocolVersion()
            {
                if (string.IsNullOrWhiteSpace(protocolVersion))
                {
                    throw new ArgumentException("ProtocolVersion is mandatory");
                }
            }

            /// <summary>
            /// Only null is rejected here; the connection object's own contents are not inspected.
            /// </summary>
            private void ValidateTerminalConnection()
            {
                if (terminalConnection == null)
                {
                    throw new ArgumentException("TerminalConnection is mandatory");
                }
            }
        }

        /// <summary>
        /// Reachable only through Builder.Build, which has already validated the builder.
        /// </summary>
        private TerminalInformation(Builder builder)
        {
            this.serialNumber = builder.serialNumber;
            // Fallback example: with serial number "SN1" and no terminal id set, TerminalId reads
            // "SN1".
            this.terminalId = string.IsNullOrWhiteSpace(builder.terminalId) ? builder.serialNumber : builder.terminalId;
            this.protocolName = builder.protocolName;
            this.protocolVersion = builder.protocolVersion;
            // Replacing null with an empty list means SubDevices never returns null and ToString
            // can join it safely.
            this.subDevices = builder.subDevices ?? new List<TerminalSubDevice>(0);
            this.terminalConnection = builder.terminalConnection;
        }

        /// <summary>
        /// Terminal's serial number.
        /// </summary>
        public string SerialNumber
        {
            get { return serialNumber; }
        }

        /// <summary>
        /// Terminal id.
        /// </summary>
        public string TerminalId
        {
            get { return terminalId; }
        }

        /// <summary>
        /// Protocol name.
        /// </summary>
        public string ProtocolName
        {
            get { return protocolName; }
        }

        /// <summary>
        /// Protocol version.
        /// </summary>
        public string ProtocolVersion
        {
            get { return protocolVersion; }
        }

        /// <summary>
        /// List of sub devices. e.g. airport-gates, self-services, etc.
        /// Not mandatory.
        /// </summary>
        public List<TerminalSubDevice> SubDevices
        {
            // Returns the stored list itself, so callers can modify the sub-devices of an already
            // built instance.
            get { return subDevices; }
        }

        /// <summary>
        /// <see cref="TerminalConnection"/> information, e.g. bluetooth.
        /// Mandatory.
        /// </summary>
        public TerminalConnection.TerminalConnection TerminalConnection
        {
            get { return terminalConnection; }
        }

        public override string ToString()
        {
            // Sub-devices are joined with ", " using their own ToString inside brackets, so an
            // empty list prints as "subDevices=[]".
            return "TerminalInformation{" +
                "serialNumber='" + serialNumber + '\'' +
                ", terminalId='" + terminalId + '\'' +
                ", protocolName='" + protocolName + '\'' +
                ", protocolVersion='" + protocolVersion + '\'' +
                ", subDevices=[" + String.Join(", ", subDevices) + "]" +
                ", terminalConnection=" + (terminalConnection != null ? terminalConnection.ToString() : null) +
                '}';
        }
    }
}
