/*
 * Holds a terminal's list of supported capabilities and its information record, both given through
 * write-only setters, and answers lookups against them. It checks whether a capability is in the
 * list and reads the terminal id and the TCP connection's initiation and management types.
 */
using Ixdara.Vim.Api.TerminalInformation;
using Ixdara.Vim.Api.Common;
using Ixdara.Vim.Api.TerminalInformation.TerminalConnection;
using System.Collections.Generic;

namespace Ixdara.Vim.Internal.Protocol
{
    internal class InternalTerminalInformation
    {
        List<TerminalCapabilitiesType> terminalCapabilities = new List<TerminalCapabilitiesType>();
        Api.TerminalInformation.TerminalInformation terminalInformation;

        public List<TerminalCapabilitiesType> TerminalCapabilities
        { set => terminalCapabilities = value; }
        public Api.TerminalInformation.TerminalInformation TerminalInformation
        { set => terminalInformation = value; }

        /// <summary>
        /// Scans the list linearly and returns true at the first equal entry. An empty list gives
        /// false, and duplicate entries do not change the answer.
        /// </summary>
        public bool IsCapabilitySupported(TerminalCapabilitiesType capabilityToCheck)
        {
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
            return terminalInformation.TerminalId;
        }

        public ConnectionInitiationType GetConnectionInitiationType()
        {
            // Both connection getters cast to TcpTerminalConnection, so any other connection type
            // throws InvalidCastException. Reading before TerminalInformation is set throws
            // NullReferenceException here and in GetTerminalId.
            return ((TcpTerminalConnection)(terminalInformation.TerminalConnection)).ConnectionInitiationType;
        }

        public ConnectionManagementType GetConnectionManagementType()
        {
            return ((TcpTerminalConnection)(terminalInformation.TerminalConnection)).ConnectionManagementType;
        }
    }
}
