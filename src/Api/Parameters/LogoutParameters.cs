namespace Ixdara.Vim.Api.Parameters
{
    /// <summary>
    /// This class describes the parameter object for logout request.
    /// It contains the request logout request to the VIM Service client;
    /// this request returns a response to confirm it completed the logout processing.
    /// </summary>
    public class LogoutParameters
    {
        /// <summary>
        /// The identifier is the only value; a logout carries nothing else.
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
            return "LogoutParameters{" +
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
            /// Initializes a new instance of LogoutParameters
            /// </summary>
            public Builder() { }

            /// <summary>
            /// Sets an identifier against which client will issue requests (i.e. IP/ID address)
            /// </summary>
            /// <param name="ecrId">Unique ECR identifier</param>
            /// <returns>Current builder instance.</returns>
            /// <seealso cref="LogoutParameters.EcrId"/>
            public Builder EcrId(string ecrId)
            {
                this.ecrId = ecrId;
                return this;
            }
            
            /// <summary>
            /// Finalize the current state of the builder and creates a
            /// new LogoutParameters-object.
            /// </summary>
            /// <returns>The resulting LogoutParameters-object.</returns>
            public LogoutParameters Build()
            {
                // A whitespace-only identifier fails here just like a null or empty one.
                ValidateEcrId();
                return new LogoutParameters(this);
            }

            private void ValidateEcrId()
            {
                // The same rule applies to every request type, so all requests for one ECR must
                // use the same identifier that passes this check.
                if (string.IsNullOrWhiteSpace(ecrId))
                {
                    throw new System.ArgumentException("EcrId is required.");
                }
            }
        }

        private LogoutParameters(Builder builder)
        {
            // The identifier is stored exactly as given, without trimming.
            this.ecrId = builder.ecrId;
        }
    }
}
