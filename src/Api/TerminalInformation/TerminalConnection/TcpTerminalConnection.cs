/*
 * Describes how to reach a terminal over TCP as a concrete TerminalConnection: an IP endpoint plus
 * the connection initiation type and the connection management type. The public nested Builder
 * gathers the three values, holding the two types as nullable so that an unset value can be
 * detected. Build validates first, requiring an endpoint with a nonzero port and both types, and
 * throws ArgumentException on the first missing or invalid value. Only then does the private
 * constructor copy the values, unwrapping the nullables.
 */
using System;
using System.Net;

namespace Ixdara.Vim.Api.TerminalInformation.TerminalConnection
{
    public class TcpTerminalConnection : TerminalConnection
    {
        private readonly IPEndPoint socketAddress;
        private readonly ConnectionInitiationType connectionInitiationType;
        private readonly ConnectionManagementType connectionManagementType;

        public IPEndPoint SocketAddress
        {
            get { return socketAddress; }
        }

        public ConnectionInitiationType ConnectionInitiationType
        {
            get { return connectionInitiationType; }
        }

        public ConnectionManagementType ConnectionManagementType
        {
            get { return connectionManagementType; }
        }

        public override string ToString()
        { 
            return "TcpTerminalConnection{" +
                    "socketAddress=" + socketAddress +
                    ", connectionInitiationType=" + connectionInitiationType +
                    ", connectionManagementType=" + connectionManagementType +
                    '}';
        }

        private TcpTerminalConnection(Builder builder)
        {
            socketAddress = builder.socketAddress;
            // .Value cannot fail here because Build has already rejected null types before calling
            // this constructor.
            connectionInitiationType = builder.connectionInitiationType.Value;
            connectionManagementType = builder.connectionManagementType.Value;
        }
        
        public class Builder
        {
            internal IPEndPoint socketAddress;
            /// <summary>
            /// Nullable so that never calling the setter can be told apart from setting the type's
            /// default value.
            /// </summary>
            internal ConnectionInitiationType? connectionInitiationType;
            internal ConnectionManagementType? connectionManagementType;

            public Builder SocketAddress(IPEndPoint socketAddress)
            {
                this.socketAddress = socketAddress;
                return this;
            }

            public Builder ConnectionInitiationType(ConnectionInitiationType connectionInitiationType)
            {
                this.connectionInitiationType = connectionInitiationType;
                return this;
            }

            public Builder ConnectionManagementType(ConnectionManagementType connectionManagementType)
            {
                this.connectionManagementType = connectionManagementType;
                return this;
            }

            public TcpTerminalConnection Build()
            {
                ValidateParameters();
                return new TcpTerminalConnection(this);
            }

            /// <summary>
            /// Checks run in the order endpoint, initiation type, management type, so when several
            /// values are wrong only the first is reported. For example, a builder with a null
            /// endpoint and no types fails with SocketAddress is mandatory.
            /// </summary>
            private void ValidateParameters()
            {
                ValidateSocketAddress();
                ValidateConnectionInitiationType();
                ValidateConnectionManagementType();
            }

            private void ValidateSocketAddress()
            {
                if (socketAddress == null)
                {
                    throw new ArgumentException("SocketAddress is mandatory");
                }
                // Port 0 is rejected, so new IPEndPoint(IPAddress.Loopback, 0) fails here while
                // any port from 1 to 65535 passes. The address itself is not checked.
                if (socketAddress.Port == 0)
                {
                    throw new ArgumentException("SocketAddress port cannot be 0");
                }
            }
            
            private void ValidateConnectionInitiationType()
            {
                if (connectionInitiationType == null)
                {
                    throw new ArgumentException("ConnectionInitiationType is mandatory");
                }
            }
            
            private void ValidateConnectionManagementType()
            {
                if (connectionManagementType == null)
                {
                    throw new ArgumentException("ConnectionManagementType is mandatory");
                }
            }
        }
    }
}
