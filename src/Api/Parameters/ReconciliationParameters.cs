using System;
using Ixdara.Vim.Api.Common;

namespace Ixdara.Vim.Api.Parameters
{
    /// <summary>
    /// This class describes the parameter object for Reconciliation request.
    /// It contains the requested type of reconciliation for reconcile request.
    /// </summary>
    public class ReconciliationParameters
    {

        private readonly string ecrId;
        /// <summary>
        /// This is a plain enum here; the builder uses a nullable one so that a missing type is
        /// reported instead of sending the default value.
        /// </summary>
        private readonly ReconciliationType reconciliationType;

        /// <summary>
        /// Indicates device identifier against which client will issue requests (i.e. IP/IMEI address) 
        /// </summary>
        /// <returns> Unique ECR identifier </returns> 
        public string EcrId
        {
            get { return this.ecrId; }
        }

        /// <summary>
        /// Returns reconciliation type for this request
        /// </summary>
        /// <returns> ReconciliationType</returns>        
        public ReconciliationType ReconciliationType
        {
            get { return this.reconciliationType; }
        }

        /// <summary>
        /// Outputs all parameters in a readable format.
        /// </summary>
        public override string ToString()
        {
            return "ReconciliationParameters{" +
                "ecrId='" + EcrId + '\'' +
                ", reconciliationType=" + ReconciliationType +
                '}';
        }

        /// <summary>
        /// Convenience builder for class constructors.
        /// </summary>
        public class Builder
        {
            internal string ecrId;
            /// <summary>
            /// This stays null until the setter is called, and Build rejects it while it is null.
            /// </summary>
            internal ReconciliationType? reconciliationType;

            /// <summary>
            /// Initializes a new instance of ReconciliationParameters
            /// </summary>
            public Builder() { }

            /// <summary>
            /// Sets an identifier against which client will issue requests (i.e. IP/ID address)
            /// </summary>
            /// <param name="ecrId">Unique ECR identifier</param>
            /// <returns>Current builder instance.</returns>
            /// <seealso cref="ReconciliationParameters.EcrId"/>
            public Builder EcrId(string ecrId)
            {
                this.ecrId = ecrId;
                return this;
            }

            /// <summary>
            /// Sets a reconciliation type for this request.
            /// </summary>
            /// <param name="reconciliationType">Reconciliation type for this request</param>
            /// <returns>Current builder instance.</returns>
            /// <seealso cref="ReconciliationParameters.ReconciliationType"/>
            public Builder ReconciliationType(ReconciliationType reconciliationType)
            {
                this.reconciliationType = reconciliationType;
                return this;
            }

            /// <summary>
            /// Finalize the current state of the builder and creates a
            /// new ReconciliationParameters-object.
            /// </summary>
            /// <returns>The resulting ReconciliationParameters-object.</returns>
            public ReconciliationParameters Build()
            {
                ValidateEcrId();
                // This must come before the constructor, whose read of .Value would throw
                // InvalidOperationException without it.
                ValidateReconciliationType();
                return new ReconciliationParameters(this);
            }

            private void ValidateEcrId()
            {
                if (string.IsNullOrWhiteSpace(ecrId))
                {
                    throw new System.ArgumentException("EcrId is required.");
                }
            }

            private void ValidateReconciliationType()
            {
                if (!reconciliationType.HasValue)
                {
                    throw new System.ArgumentException("ReconciliationType is required.");
                }
            }
        }

        private ReconciliationParameters(Builder builder)
        {
            this.ecrId = builder.ecrId;
            // This is valid only after ValidateReconciliationType has passed.
            this.reconciliationType = builder.reconciliationType.Value;
        }
    }
}
