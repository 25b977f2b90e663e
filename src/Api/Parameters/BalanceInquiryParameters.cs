namespace Ixdara.Vim.Api.Parameters
{
    /// <summary>
    /// This class describes parameter object for balance inquiry request.
    /// </summary>
    public class BalanceInquiryParameters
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
            return "BalanceInquiryParameters{" +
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
            /// Initializes a new instance of BalanceInquiryParameters
            /// </summary>
            public Builder() { }

            /// <summary>
            /// Sets an identifier against which client will issue requests (i.e. IP/ID address)
            /// </summary>
            /// <param name="ecrId">Unique ECR identifier</param>
            /// <returns>Current builder instance.</returns>
            /// <seealso cref="BalanceInquiryParameters.EcrId"/>
            public Builder EcrId(string ecrId)
            {
                this.ecrId = ecrId;
                return this;
            }            

            /// <summary>
            /// Finalize the current state of the builder and creates a
            /// new BalanceInquiryParameters-object.
            /// </summary>
            /// <returns>The resulting BalanceInquiryParameters-object.</returns>
            public BalanceInquiryParameters Build()
            {
                // The identifier is the only requirement, so a builder with no calls at all fails
                // here.
                ValidateEcrId();
                return new BalanceInquiryParameters(this);
            }

            private void ValidateEcrId()
            {
                // Null, empty and whitespace-only identifiers all fail with the same message.
                if (string.IsNullOrWhiteSpace(ecrId))
                {
                    throw new System.ArgumentException("EcrId is required.");
                }
            }
        }

        private BalanceInquiryParameters(Builder builder)
        {
            this.ecrId = builder.ecrId;
        }
    }
}
