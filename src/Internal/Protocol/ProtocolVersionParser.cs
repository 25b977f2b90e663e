/*
 * Maps a protocol name and version pair to a ProtocolVersion value. Only EPAS 2.0 is recognised,
 * compared case-insensitively, so ("epas", "2.0") gives EPAS_2_0 while ("EPAS", "2.00") gives
 * UNKNOWN. A null name or version also gives UNKNOWN.
 */
using System;
using static System.StringComparison;
using static Ixdara.Vim.Internal.Protocol.ProtocolVersion;

namespace Ixdara.Vim.Internal.Protocol
{
    static class ProtocolVersionParser
    {
        public static ProtocolVersion GetProtocol(string name, string version)
        {
            if (!IsValid(name, version))
            {
                return UNKNOWN;
            }
            if (IsEpas2_0(name, version))
            {
                return EPAS_2_0;
            }
            return UNKNOWN;
        }

        private static bool IsValid(string name, string version)
        {
            return name != null && version != null;
        }

        private static bool IsEpas2_0(string name, string version)
        {
            return string.Equals(name, "EPAS", CurrentCultureIgnoreCase)
                   && string.Equals(version, "2.0", CurrentCultureIgnoreCase);
        }
    }
}
