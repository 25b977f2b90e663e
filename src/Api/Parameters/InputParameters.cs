using System;
using Ixdara.Vim.Api.Common;

namespace Ixdara.Vim.Api.Parameters
{
    /// <summary>
    /// This class describes the parameter object for input request.
    /// It contains the input type and timeout information for the input request.
    /// </summary>
    public class InputParameters
    {

        private readonly string ecrId;
        private readonly InputType inputType;
        /// <summary>
        /// When the timeout setter is never called this stays 0; Build does not check for negative
        /// or zero values.
        /// </summary>
        private readonly int timeoutInSeconds;

        /// <summary>
        /// Indicates device identifier against which client will issue requests (i.e. IP/IMEI address) 
        /// </summary>
        /// <returns> Unique ECR identifier </returns> 
        public string EcrId
        {
            get { return this.ecrId; }
        }

        /// <summary>
        /// Returns input type for this request
        /// </summary>
        /// <returns> InputType</returns>        
        public InputType InputType
        {
            get { return this.inputType; }
        }

        /// <summary>
        /// Returns timeout in seconds for this request
        /// </summary>
        /// <returns> Timeout seconds</returns>        
        public int TimeoutInSeconds
        {
            get { return this.timeoutInSeconds; }
        }

        /// <summary>
        /// Outputs all parameters in a readable format.
        /// </summary>
        public override string ToString()
        {
            return "InputParameters{" +
                "ecrId='" + EcrId + '\'' +
                ", inputType=" + InputType +
                ", timeoutInSeconds=" + TimeoutInSeconds +
                '}';
        }

        /// <summary>
        /// Convenience builder for class constructors.
        /// </summary>
        public class Builder
        {
            internal string ecrId;
            /// <summary>
            /// Kept nullable so that an unset input type is reported by Build rather than
            /// defaulting to the first enum value.
            /// </summary>
            internal InputType? inputType;
            internal int timeoutInSeconds;

            /// <summary>
            /// Initializes a new instance of InputParameters
            /// </summary>
            public Builder() { }

            /// <summary>
            /// Sets an identifier against which client will issue requests (i.e. IP/ID address)
            /// </summary>
            /// <param name="ecrId">Unique ECR identifier</param>
            /// <returns>Current builder instance.</returns>
            /// <seealso cref="InputParameters.EcrId"/>
            public Builder EcrId(string ecrId)
            {
                this.ecrId = ecrId;
                return this;
            }

            /// <summary>
            /// Sets the timeout (in seconds) after which the request automatically fails and upon response user input
            /// request is cancelled.
            /// Note: applications may apply maximum bounds for timeout value in an implementation defined manner.
            /// </summary>
            /// <param name="timeoutInSeconds">Timeout in seconds</param>
            /// <returns>Current builder instance.</returns>
            /// <seealso cref="InputParameters.TimeoutInSeconds"/>
            public Builder TimeoutInSeconds(int timeoutInSeconds)
            {
                this.timeoutInSeconds = timeoutInSeconds;
                return this;
            }

            /// <summary>
            /// Sets an input type for this request
            /// </summary>
            /// <param name="type">Input type</param>
            /// <returns>Current builder instance.</returns>
            /// <seealso cref="InputParameters.InputType"/>
            public Builder InputType(InputType type)
            {
                this.inputType = type;
                return this;
            }
            
            /// <summary>
            /// Finalize the current state of the builder and creates a
            /// new InputParameters-object.
            /// </summary>
            /// <returns>The resulting InputParameters-object.</returns>
            public InputParameters Build()
            {
                ValidateEcrId();
                // This check must come before the constructor, which reads inputType.Value and
                // would throw InvalidOperationException without it.
                ValidateInputType();
                return new InputParameters(this);
            }

            private void ValidateEcrId()
            {
                if (string.IsNullOrWhiteSpace(ecrId))
                {
                    throw new System.ArgumentException("EcrId is required.");
                }
            }

            private void ValidateInputType()
            {
                if (!this.inputType.HasValue)
                {
                    throw new System.ArgumentException("InputType is required.");
                }
            }
        }

        private InputParameters(Builder builder)
        {
            this.ecrId = builder.ecrId;
            this.inputType = builder.inputType.Value;
            // The timeout is copied as given; any bounds are left to the receiving side.
            this.timeoutInSeconds = builder.timeoutInSeconds;
        }
    }
}
