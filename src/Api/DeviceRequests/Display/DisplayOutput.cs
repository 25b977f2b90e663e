using Ixdara.Vim.Api.Common;

namespace Ixdara.Vim.Api.DeviceRequests.Display
{
    /// <summary>
    /// Content for one device. May contain only one content type/format.
    /// </summary>
    public class DisplayOutput 
    {
        private readonly DeviceType deviceType;
        /// <summary>
        /// Gets a device type on which display output should be targeted.
        /// </summary>
        public DeviceType DeviceType
        {
            get { return this.deviceType; }
        }

        private readonly DisplayContent content;
        /// <summary>
        /// Gets display content for one device type.
        /// </summary>
        public DisplayContent Content
        {
            get { return this.content; }
        }

        public override string ToString()
        {
            return "DisplayOutput{" +
                    "deviceType=" + this.deviceType +
                    ", content=" + this.content?.ToString() +
                    '}';
        }

        /// <param name="builder">with parameters for this object.</param>
        private DisplayOutput(Builder builder)
        {
            this.deviceType = builder.deviceType;
            this.content = builder.content;
        }

        /// <summary>
        /// Builder to construct <see cref="DisplayOutput"/> object.
        /// </summary>
        internal class Builder
        {
            internal DeviceType deviceType;
            internal DisplayContent content;

            /// <param name="val">device type to display data on.
            /// <see cref="Common.DeviceType"/></param>
            public Builder DeviceType(DeviceType val)
            {
                this.deviceType = val;
                return this;
            }

            /// <param name="val">display data that should be provided
            /// as a payload. <see cref="DisplayContent"/></param>
            public Builder Content(DisplayContent val)
            {
                this.content = val;
                return this;
            }

            /// <returns> created <see cref="DisplayOutput"/> object.</returns>
            public DisplayOutput Build()
            {
                // Content may stay null; ToString handles it and prints an empty value.
                return new DisplayOutput(this);
            }
        }
    }
}
