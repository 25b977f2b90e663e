namespace Ixdara.Vim.Api.Parameters
{
    /// <summary>
    /// This class describes the parameter object for reset context request.
    /// </summary>
    public class ResetContextParameters
    {
        /// <summary>
        /// The identifier is the only value this request carries.
        /// </summary>
        private readonly string ecrId;

        /// <summary>
        /// Indicates device identifier against which client will issue requests (i.e. IP/IMEI address) 
        /// </summary>
        /// <returns> Unique ECR identifier </returns> 
        public string EcrId
        {
            get { return this.ecrId; }
        }

        /// <summary>
        /// Outputs all parameters in a readable format.
        /// </summary>
        public override string ToString()
        {
            return "ResetContextParameters{" +
                "ecrId='" + EcrId + '\'' +
                '}';
        }

        /// <summary>
        /// Convenience builder for class constructors.
        /// </summary>
        public class Builder
        {
            internal string ecrId;

            /// <summary>
            /// Initializes a new instance of ResetContextParameters
            /// </summary>
            public Builder() { }

            /// <summary>
            /// Sets an identifier against which client will issue requests (i.e. IP/ID address)
            /// </summary>
            /// <param name="ecrId">Unique ECR identifier</param>
            /// <returns>Current builder instance.</returns>
            /// <seealso cref="ResetContextParameters.EcrId"/>
            public Builder EcrId(string ecrId)
            {
                this.ecrId = ecrId;
                return this;
            }
            
            /// <summary>
            /// Finalize the current state of the builder and creates a
            /// new ResetContextParameters-object.
            /// </summary>
            /// <returns>The resulting ResetContextParameters-object.</returns>
            public ResetContextParameters Build()
            {
                // Only the identifier is required; no other state is needed to reset a context.
                ValidateEcrId();
                return new ResetContextParameters(this);
            }

            private void ValidateEcrId()
            {
                // Null, empty and whitespace-only identifiers are rejected alike.
                if (string.IsNullOrWhiteSpace(ecrId))
                {
                    throw new System.ArgumentException("EcrId is required.");
                }
            }
        }

        private ResetContextParameters(Builder builder)
        {
            this.ecrId = builder.ecrId;
        }
    }
}
