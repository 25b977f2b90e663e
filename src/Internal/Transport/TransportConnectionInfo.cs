/*
 * Immutable description of a transport connection, holding its type and socket address. It is
 * created only through the nested Builder, whose fields the private constructor copies.
 */
using System.Net;

namespace Ixdara.Vim.Internal.Transport
{
    internal class TransportConnectionInfo
    {
        private readonly TransportType type;
        private readonly IPEndPoint socketAddress;

        internal TransportType Type
        {
            get { return type; }
        }

        public IPEndPoint SocketAddress
        {
            get { return socketAddress; }
        }

        private TransportConnectionInfo(Builder builder)
        {
            type = builder.type;
            socketAddress = builder.socketAddress;
        }

        /// <summary>
        /// Setters return the builder for chaining. Fields not set keep their defaults: a null
        /// address and the default TransportType value. Build can be called repeatedly, each time
        /// yielding a new object from the current fields.
        /// </summary>
        public class Builder
        {
            internal TransportType type;
            internal IPEndPoint socketAddress;

            public Builder()
            {
            }

            public Builder Type(TransportType type)
            {
                this.type = type;
                return this;
            }

            public Builder SocketAddress(IPEndPoint socketAddress)
            {
                this.socketAddress = socketAddress;
                return this;
            }

            public TransportConnectionInfo Build()
            {
                return new TransportConnectionInfo(this);
            }
        }
    }
}
