namespace Ixdara.Vim.Api.DeviceRequests.Input
{
    using Ixdara.Vim.Api.Common;
    using Ixdara.Vim.Api.DeviceRequests.Display;

    /// <summary>
    /// Default data for requesting for input, such as PIN.
    /// </summary>
    public class InputRequestData 
    {
        private readonly string ecrId;
        /// <summary>
        /// Gets POS id.
        /// </summary>
        public string EcrId 
        {
            get { return this.ecrId; }
        }

        private readonly string terminalId;
        /// <summary>
        /// Gets terminal id.
        /// </summary>
        public string TerminalId
        {
            get { return this.terminalId; }
        }

        private readonly InputRequestType inputType;
        /// <summary>
        /// Gets a type of the input request.
        /// </summary>
        public InputRequestType InputType
        {
            get { return this.inputType; }
        }

        private readonly DeviceType deviceType;
        /// <summary>
        /// Gets a device type to query input for.
        /// </summary>
        public DeviceType DeviceType
        {
            get { return this.deviceType; }
        }

        private readonly DisplayOutput displayOutput;
        /// <summary>
        /// Gets additional output to show in conjunction with input request.
        /// </summary>
        public DisplayOutput DisplayOutput
        {
            get { return this.displayOutput; }
        }

        /// <summary>
        /// Null leaves the timeout unspecified, while 0 means no timeout; the two are not
        /// interchangeable.
        /// </summary>
        private readonly int? timeoutInSeconds;
        /// <summary>
        /// Gets time-out in seconds. Query will return with time-out data
        /// if user doesn't response within the time-out. Setting to 0 means
        /// no time-out.
        /// </summary>
        public int? TimeoutInSeconds
        {
            get { return this.timeoutInSeconds; }
        }

        /// <summary>
        /// Nothing checks that minimum does not exceed maximum or that either is non-negative.
        /// </summary>
        private readonly int? minLength;
        /// <summary>
        /// Gets minimum length of the input. Input can't be accepted before some
        /// minimum length is reached.
        /// </summary>
        public int? MinLength
        {
            get { return this.minLength; }
        }

        private readonly int? maxLength;
        /// <summary>
        /// Gets maximum length of the input.
        /// </summary>
        public int? MaxLength
        {
            get { return this.maxLength; }
        }

        /// <summary>
        /// Quoted in ToString, so a null value prints as two quotes with nothing between them.
        /// </summary>
        private readonly string defaultInputString;
        /// <summary>
        /// Gets default input string if applicable.
        /// </summary>
        public string DefaultInputString
        {
            get { return this.defaultInputString; }
        }

        public override string ToString()
        {
            return "InputRequestData{" +
                "ecrId='" + this.ecrId + '\'' +
                ", terminalId='" + this.terminalId + '\'' +
                ", inputType=" + this.inputType +
                ", deviceType=" + this.deviceType +
                ", timeoutInSeconds=" + this.timeoutInSeconds +
                ", minLength=" + this.minLength +
                ", maxLength=" + this.maxLength +
                ", defaultInputString='" + this.defaultInputString + '\'' +
                ", displayOutput=" + this.displayOutput?.ToString() +
                '}';
        }

        /// <param name="builder">with parameters for this object.</param>
        private InputRequestData(Builder builder)
        {
            this.ecrId = builder.ecrId;
            this.terminalId = builder.terminalId;
            this.inputType = builder.inputType;
            this.deviceType = builder.deviceType;
            this.displayOutput = builder.displayOutput;
            this.timeoutInSeconds = builder.timeoutInSeconds;
            this.minLength = builder.minLength;
            this.maxLength = builder.maxLength;
            this.defaultInputString = builder.defaultInputString;
        }

        /// <summary>
        /// Builder to construct <see cref="InputRequestData"/> object.
        /// </summary>
        internal class Builder
        {
            internal string ecrId;
            internal string terminalId;
            /// <summary>
            /// Input and device types are non-nullable enums that default to their zero value when
            /// not set.
            /// </summary>
            internal InputRequestType inputType;
            internal DeviceType deviceType;
            internal DisplayOutput displayOutput;
            internal int? timeoutInSeconds;
            internal int? minLength;
            internal int? maxLength;
            internal string defaultInputString;

            /// <param name="val">POS id.</param>
            public Builder EcrId(string val)
            {
                this.ecrId = val;
                return this;
            }

            /// <param name="val">terminal id.</param>
            public Builder TerminalId(string val)
            {
                this.terminalId = val;
                return this;
            }

            /// <param name="val">input to query from.
            /// <see cref="InputRequestType"/></param>
            public Builder InputType(InputRequestType val)
            {
                this.inputType = val;
                return this;
            }

            /// <param name="val">device to query input from.
            /// <see cref="DeviceType"/></param>
            public Builder DeviceType(DeviceType val)
            {
                this.deviceType = val;
                return this;
            }

            /// <param name="val">additional output to show in conjunction with input request.
            /// <see cref="DisplayOutput"/></param>
            public Builder DisplayOutput(DisplayOutput val)
            {
                this.displayOutput = val;
                return this;
            }

            /// <param name="val">time-out in seconds.</param>
            public Builder TimeoutInSeconds(int? val)
            {
                this.timeoutInSeconds = val;
                return this;
            }

            /// <param name="val">minimum length of the input.</param>
            public Builder MinLength(int? val)
            {
                this.minLength = val;
                return this;
            }

            /// <param name="val">maximum length of the input.</param>
            public Builder MaxLength(int? val)
            {
                this.maxLength = val;
                return this;
            }

            /// <param name="val">default input string.</param>
            public Builder DefaultInputString(string val)
            {
                this.defaultInputString = val;
                return this;
            }

            /// <returns> created <see cref="InputRequestData"/> object.</returns>
            public InputRequestData Build()
            {
                // No validation runs, so range and length values go through unchecked.
                return new InputRequestData(this);
            }
        }
    }
}
