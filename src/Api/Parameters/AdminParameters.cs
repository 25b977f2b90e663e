using Ixdara.Vim.Api.Common;

namespace Ixdara.Vim.Api.Parameters
{
    /// <summary>
    /// This class describes parameter object for admin request.
    /// It contains the requested service identification type for admin request.
    /// </summary>
    public class AdminParameters
    {

        private readonly string ecrId;
        /// <summary>
        /// This field is stored as a plain enum, while the builder holds a nullable one so that it
        /// can tell an unset value apart from the enum's default.
        /// </summary>
        private readonly ServiceIdentificationType serviceIdentification;

        /// <summary>
        /// Indicates device identifier against which client will issue requests (i.e. IP/IMEI address) 
        /// </summary>
        /// <returns> Unique ECR identifier </returns> 
        public string EcrId
        {
            get { return this.ecrId; }
        }

        /// <summary>
        /// Returns service call identification for admin request 
        /// </summary>
        /// <returns> Service identification type (SCI)</returns>        
        public ServiceIdentificationType ServiceIdentification
        {
            get { return this.serviceIdentification; }
        }

        /// <summary>
        /// Outputs all parameters in a readable format.
        /// </summary>
        public override string ToString()
        {
            return "AdminParameters{" +
                "ecrId='" + EcrId + '\'' +
                ", serviceIdentification=" + ServiceIdentification +
                '}';
        }

        /// <summary>
        /// Convenience builder for class constructors.
        /// </summary>
        public class Builder
        {
            internal string ecrId;
            /// <summary>
            /// Kept nullable so that a missing setter call fails in Build instead of silently
            /// sending the enum's default value.
            /// </summary>
            internal ServiceIdentificationType? serviceIdentification;

            /// <summary>
            /// Initializes a new instance of AdminParameters
            /// </summary>
            public Builder() { }

            /// <summary>
            /// Sets an identifier against which client will issue requests (i.e. IP/ID address)
            /// </summary>
            /// <param name="ecrId">Unique ECR identifier</param>
            /// <returns>Current builder instance.</returns>
            /// <seealso cref="AdminParameters.EcrId"/>
            public Builder EcrId(string ecrId)
            {
                this.ecrId = ecrId;
                return this;
            }

            /// <summary>
            /// Sets a service identification type for requested admin request.
            /// </summary>
            /// <param name="serviceIdentification">Service identification type (SCI)</param>
            /// <returns>Current builder instance.</returns>
            /// <seealso cref="AdminParameters.ServiceIdentification"/>
            public Builder ServiceIdentification(ServiceIdentificationType serviceIdentification)
            {
                this.serviceIdentification = serviceIdentification;
                return this;
            }

            /// <summary>
            /// Finalize the current state of the builder and creates a
            /// new AdminParameters-object.
            /// </summary>
            /// <returns>The resulting AdminParameters-object.</returns>
            public AdminParameters Build()
            {
                ValidateEcrId();
                // This check must run before the constructor, because the constructor reads
                // .Value, which throws InvalidOperationException when no value is set.
                ValidateServiceIdentification();
                return new AdminParameters(this);
            }

            private void ValidateEcrId()
            {
                if (string.IsNullOrWhiteSpace(ecrId))
                {
                    throw new System.ArgumentException("EcrId is required.");
                }
            }

            private void ValidateServiceIdentification()
            {
                if (!serviceIdentification.HasValue)
                {
                    throw new System.ArgumentException("ServiceIdentification is required.");
                }
            }
        }

        private AdminParameters(Builder builder)
        {
            this.ecrId = builder.ecrId;
            // This is safe only because Build has already checked HasValue; calling this
            // constructor another way would throw.
            this.serviceIdentification = builder.serviceIdentification.Value;
        }
    }
}
