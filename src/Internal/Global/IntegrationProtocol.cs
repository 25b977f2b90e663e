/*
 * Immutable name and version pair that identifies an integration protocol. The builder rejects
 * null or whitespace values, so both parts are always set on a built instance. Equals and
 * GetHashCode compare by value, so separately built instances with the same name and version are
 * interchangeable in lookups and hash-based collections.
 */
using System;
using Newtonsoft.Json;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects;

namespace Ixdara.Vim.Internal.Global
{
    /// <summary>
    /// Integration protocol implementation identifier.
    /// </summary>
    internal class IntegrationProtocol
    {
        internal class Builder
        {
            internal string protocolName;
            internal string protocolVersion;

            public Builder()
            {
            }

            public Builder ProtocolName(string val)
            {
                protocolName = val;
                return this;
            }

            public Builder ProtocolVersion(string val)
            {
                protocolVersion = val;
                return this;
            }

            /// <summary>
            /// Validates before constructing, so an invalid instance is never returned; the name is
            /// checked before the version.
            /// </summary>
            public IntegrationProtocol Build()
            {
                ValidateParameters();
                return new IntegrationProtocol(this);
            }

            private void ValidateParameters()
            {
                ValidateProtocolName();
                ValidateProtocolVersion();
            }

            private void ValidateProtocolName()
            {
                // Null, empty and whitespace-only names are all rejected with ArgumentException.
                if (string.IsNullOrWhiteSpace(protocolName))
                {
                    throw new ArgumentException("A valid protocolName is mandatory.");
                }
            }

            private void ValidateProtocolVersion()
            {
                if (string.IsNullOrWhiteSpace(protocolVersion))
                {
                    throw new ArgumentException("A valid protocolVersion is mandatory.");
                }
            }
        }


        private readonly string protocolName;
        private readonly string protocolVersion;

        /// <summary>
        /// Private, so instances come only from Builder.Build.
        /// </summary>
        private IntegrationProtocol(Builder builder)
        {
            this.protocolName = builder.protocolName;
            this.protocolVersion = builder.protocolVersion;
        }

        /// <summary>
        /// Integration Protocol name e.g "EPAS".
        /// </summary>
        public string ProtocolName
        {
            get
            {
                return protocolName;
            }
        }

        /// <summary>
        /// Integration Protocol version e.g "1.0"
        /// </summary>
        public string ProtocolVersion
        {
            get
            {
                return protocolVersion;
            }
        }

        public override string ToString()
        {
            return "IntegrationProtocol{protocolName='" + protocolName + "', protocolVersion='" + protocolVersion + "'}";
        }

		public override bool Equals(object obj)
		{
			// Requires the exact same runtime type, so an instance of a derived type never equals
			// a base instance.
			if (obj == null || !GetType().Equals(obj.GetType()))
			{
				return false;
			}

			IntegrationProtocol protocol = (IntegrationProtocol)obj;

			// Ordinal, case-sensitive comparison, so "EPAS" and "epas" are different protocols.
			return protocolName.Equals(protocol.protocolName) && protocolVersion.Equals(protocol.protocolVersion);
		}

		public override int GetHashCode()
		{
			// Hashes the same two fields that Equals compares, so equal instances always produce
			// equal hash codes.
			return Tuple.Create(protocolName, protocolVersion).GetHashCode();
		}
	}
}
