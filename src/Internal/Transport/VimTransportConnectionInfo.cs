/*
 * Immutable description of a transport connection, holding its type and socket address, built
 * through the nested Builder. The builder's setters return the builder for chaining. Build copies
 * the builder's current fields, so later builder changes do not affect an info already built, and
 * unset fields keep their defaults.
 */
using System.Net;

namespace Ixdara.Vim.Internal.Transport
{
    class VimTransportConnectionInfo
    {
        private readonly VimTransportType type;
        private readonly IPEndPoint socketAddress;

        internal VimTransportType Type
        {
            get { return type; }
        }

        public IPEndPoint SocketAddress
        {
            get { return socketAddress; }
        }

        private VimTransportConnectionInfo(Builder builder)
        {
            type = builder.type;
            socketAddress = builder.socketAddress;
        }

        public class Builder
        {
            /// <summary>
            /// Internal so the private constructor can copy them.
            /// </summary>
            internal VimTransportType type;
            internal IPEndPoint socketAddress;

            public Builder() {}

            public Builder Type(VimTransportType type)
            {
                this.type = type;
                return this;
            }

            public Builder SocketAddress(IPEndPoint socketAddress)
            {
                this.socketAddress = socketAddress;
                return this;
            }

            public VimTransportConnectionInfo Build()
            {
                return new VimTransportConnectionInfo(this);
            }
        }
    }

}
