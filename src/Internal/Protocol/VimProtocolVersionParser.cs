/*
 * Maps a protocol name and version pair to a VimProtocolVersion. It returns EPAS_2_0 only for the
 * name EPAS with version 2.0, and UNKNOWN otherwise, including when either string is null.
 */
using System;
using NLog;

namespace Ixdara.Vim.Internal.Protocol
{
    internal class VimProtocolVersionParser
    {
        public static VimProtocolVersion GetProtocol(string name, string version)
        {
            if (!IsValid(name, version))
            {
                return VimProtocolVersion.UNKNOWN;
            }
            if (IsEpas2_0(name, version))
            {
                return VimProtocolVersion.EPAS_2_0;
            }
            return VimProtocolVersion.UNKNOWN;
        }

        private static bool IsValid(string name, string version)
        {
            return name != null && 
                   version != null;
        }

        /// <summary>
        /// Both comparisons ignore case under the current culture, so "epas" with "2.0" matches,
        /// while "2" or "2.00" does not.
        /// </summary>
        private static bool IsEpas2_0(string name, string version)
        {
            return String.Equals(name, "EPAS", StringComparison.CurrentCultureIgnoreCase) 
                && String.Equals(version, "2.0", StringComparison.CurrentCultureIgnoreCase);
        }
    }
}
