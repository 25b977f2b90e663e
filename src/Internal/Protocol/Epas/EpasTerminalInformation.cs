/*
 * Holds one terminal's capability list and its information record, both assigned through
 * write-only setters, and answers queries against them. The capability check scans the list, the
 * terminal id is the record's serial number, and the two connection getters read settings from the
 * record's connection. Those getters need TerminalInformation to be set first and its
 * TerminalConnection to be a TcpTerminalConnection, or the cast throws.
 */
using System.Collections.Generic;
using Ixdara.Vim.Api.Common;
using Ixdara.Vim.Api.TerminalInformation;
using Ixdara.Vim.Api.TerminalInformation.TerminalConnection;

namespace Ixdara.Vim.Internal.Protocol.Epas
{
    internal class EpasTerminalInformation
    {
        /// <summary>
        /// Starts as an empty list, so IsCapabilitySupported returns false for every value until a
        /// list is assigned.
        /// </summary>
        private List<TerminalCapabilitiesType> terminalCapabilities = new List<TerminalCapabilitiesType>();
        private TerminalInformation terminalInformation;

        public List<TerminalCapabilitiesType> TerminalCapabilities
        {
            set { this.terminalCapabilities = value; }
        }

        public TerminalInformation TerminalInformation
        {
            set { this.terminalInformation = value; }
        }

        public bool IsCapabilitySupported(TerminalCapabilitiesType capabilityToCheck)
        {
            // A linear scan that stops at the first equal entry, so duplicate entries change
            // nothing.
            foreach (TerminalCapabilitiesType capability in terminalCapabilities)
            {
                if (capability == capabilityToCheck)
                {
                    return true;
                }
            }

            return false;
        }

        public string GetTerminalId()
        {
            return terminalInformation.SerialNumber;
        }

        public ConnectionInitiationType GetConnectionInitiationType()
        {
            // A connection of any other type makes this cast throw InvalidCastException.
            return ((TcpTerminalConnection)terminalInformation.TerminalConnection).ConnectionInitiationType;
        }

        public ConnectionManagementType GetConnectionManagementType()
        {
            return ((TcpTerminalConnection)terminalInformation.TerminalConnection).ConnectionManagementType;
        }
    }
}
