using System.Collections.Generic;
using Ixdara.Vim.Api.Common;
using Ixdara.Vim.Api.Common.Loyalty;
using Ixdara.Vim.Api.Common.Token;

namespace Ixdara.Vim.Api.Parameters
{
    /// <summary>
    /// This class describes parameter object for card info request.
    /// ICC applications queried by the card info request are governed by
    /// the VIM client-side settings.
    /// 
    /// Card info shall perform the following:
    /// 1. Display welcome prompt and indicate to the operator/customer
    ///     to insert payment card.
    /// 2. Read the card and select a payment application.
    /// 3. Query all payment accounts on the card.
    /// 4. Present the operator/customer with the payment options
    ///     to choose a payment account or manual entry, if any.
    /// 5. If manual entry option is chosen, prompt the operator to type in card pan,
    ///     exp date and CVV and optionally perform PAN verificaiton
    ///     to validate the supplied information against the other magnetic
    ///     or ICC account information, if any.
    /// 6. Perform additional processing as requested, e.g. tokenization (for payment card)
    ///     or a loyalty query (for loyalty card). 
    /// 
    /// When finished, the VIM client responds osCardInfo containing documents with account
    /// information for each such account, tokenization and other processing results).
    /// The particular set of results included in each of the response documents
    /// depends on the queried services. For example, an osTokenResponse will only be included
    /// if tokenization was requested.
    /// 
    /// When VIM Service client is in the test-mode the VIM Service Client shall handle all
    /// processing described above without physically interfacing with the card and shall
    /// return a random account values with sensible outcomes.
    /// </summary>
    public class CardInfoParameters
    {
        private readonly string ecrId;
        private readonly TransactionId ecrTransactionId;
        private readonly LoyaltyHandlingType loyaltyHandlingType;
        /// <summary>
        /// The builder list is shared rather than copied, so adding token requests after Build also
        /// changes this object.
        /// </summary>
        private readonly List<TokenRequest> tokenRequests;
        /// <summary>
        /// Null means no initial amount was given; Build guarantees that any value present is
        /// strictly positive.
        /// </summary>
        private readonly decimal? initialAmount;

        /// <summary>
        /// URI indicating the attached ECR to which this service shall be applied
        /// </summary>
        /// <returns> URI identifying the ECR </returns> 
        public string EcrId
        {
            get { return this.ecrId; }
        }

        /// <summary>
        /// Transaction identification to be applied to this VIM Service request.
        /// It is the responsibility of the attached ECR to ensure client-wide uniquiness 
        /// to all VIM Service clients. 
        /// 
        /// The parameter time shall be formatted to UTC time and formatted 
        /// according to ISO 8601 standard.
        /// </summary>
        /// <returns> Transaction ID </returns> 
        public TransactionId EcrTransactionId
        {
            get { return this.ecrTransactionId; }
        }

        /// <summary>
        /// Indicates loyalty handling type this card info request is configured with
        /// </summary>
        /// <returns> Type of loyalty handling for this card info request </returns> 
        public LoyaltyHandlingType LoyaltyHandlingType
        {
            get { return this.loyaltyHandlingType; }
        }

        /// <summary>
        /// Returns list of token request to be executed this card info request
        /// </summary>
        /// <returns> Token request list </returns> 
        public List<TokenRequest> TokenRequests
        {
            get { return this.tokenRequests; }
        }

        /// <summary>
        /// Returns initial amount configured with this card info request if specified.
        /// </summary>
        /// <returns> Initial amount or null if not configured </returns> 
        public decimal? InitialAmount
        {
            get { return this.initialAmount; }
        }

        /// <summary>
        /// Outputs all parameters in a readable format.
        /// </summary>
        public override string ToString()
        {
            // A null InitialAmount prints as nothing after "initialAmount=", since concatenating a
            // null nullable gives an empty string.
            return "CardInfoParameters{" +
                "ecrId='" + EcrId + '\'' +
                ", ecrTransactionId=" + (EcrTransactionId == null ? "" : EcrTransactionId.ToString()) +
                ", loyaltyHandlingType=" + LoyaltyHandlingType +
                ", tokenRequests=[" + string.Join(", ", TokenRequests) +
                "], initialAmount=" + InitialAmount +
                '}';
        }

        /// <summary>
        /// Convenience builder for class constructors.
        /// </summary>
        public class Builder
        {
            internal string ecrId;
            internal TransactionId ecrTransactionId;
            /// <summary>
            /// This is not nullable and not validated, so when it is never set it holds the enum's
            /// default value.
            /// </summary>
            internal LoyaltyHandlingType loyaltyHandlingType;
            internal List<TokenRequest> tokenRequests = new List<TokenRequest>();
            internal decimal? initialAmount = null;

            /// <summary>
            /// Initializes a new instance of CardInfoParameters
            /// </summary>
            public Builder() { }

            /// <summary>
            /// Sets an identifier against which client will issue requests (i.e. IP/ID address)
            /// </summary>
            /// <param name="ecrId">Unique ECR identifier</param>
            /// <returns>Current builder instance.</returns>
            /// <seealso cref="CardInfoParameters.EcrId"/>
            public Builder EcrId(string ecrId)
            {
                this.ecrId = ecrId;
                return this;
            }

            /// <summary>
            /// Sets a unique transaction identifier
            /// </summary>
            /// <param name="ecrTransactionId">Transaction ID</param>
            /// <returns>Current builder instance.</returns>
            /// <seealso cref="CardInfoParameters.EcrTransactionId"/>
            public Builder EcrTransactionId(TransactionId ecrTransactionId)
            {
                this.ecrTransactionId = ecrTransactionId;
                return this;
            }

            /// <summary>
            /// Sets a loyalty handling type for this card info request.
            /// </summary>
            /// <param name="loyaltyHandlingType">Type of loyalty handling for this card info request</param>
            /// <returns>Current builder instance.</returns>
            /// <seealso cref="CardInfoParameters.LoyaltyHandlingType"/>
            public Builder LoyaltyHandling(LoyaltyHandlingType loyaltyHandlingType)
            {
                this.loyaltyHandlingType = loyaltyHandlingType;
                return this;
            }

            /// <summary>
            /// Adds a new apply tokenRequest method request for payment account or loyalty account to be executed for this card info request
            /// </summary>
            /// <param name="tokenRequest">Token request containing parameters for account or role and type of the token</param>
            /// <returns>Current builder instance.</returns>
            /// <seealso cref="CardInfoParameters.TokenRequests"/>
            public Builder AddTokenRequest(TokenRequest tokenRequest)
            {
                // Duplicates are judged by the equality of TokenRequest; null and repeated
                // requests are ignored without error.
                if (tokenRequest != null && !this.tokenRequests.Contains(tokenRequest))
                {
                    tokenRequests.Add(tokenRequest);
                }
                return this;
            }

            /// <summary>
            /// Sets an initial amount for this card info request
            /// </summary>
            /// <param name="initialAmount">Initial amount to be used as initial amount value for loyalty redeem, loyalty split query, or to be used as authorization amount when performing a pin-verify</param>
            /// <returns>Current builder instance.</returns>
            /// <seealso cref="CardInfoParameters.InitialAmount"/>
            public Builder InitialAmount(decimal? initialAmount)
            {
                this.initialAmount = initialAmount;
                return this;
            }

            /// <summary>
            /// Finalize the current state of the builder and creates a
            /// new CardInfoParameters-object.
            /// </summary>
            /// <returns>The resulting CardInfoParameters-object.</returns>
            public CardInfoParameters Build()
            {
                ValidateParameters();
                return new CardInfoParameters(this);
            }

            private void ValidateParameters()
            {
                ValidateEcrId();
                // The transaction identifier is checked before the amount, so when both are bad
                // the transaction error is the one reported.
                ValidateEcrTransactionId();
                ValidateInitialAmount();
            }

            private void ValidateEcrId()
            {
                if (string.IsNullOrWhiteSpace(ecrId))
                {
                    throw new System.ArgumentException("EcrId is required.");
                }
            }

            private void ValidateEcrTransactionId()
            {
                if (IsTransactionIdInvalid(ecrTransactionId))
                {
                    throw new System.ArgumentException("A valid EcrTransactionId is required. (Make sure DateTime.Kind is specified).");
                }
            }

            private bool IsTransactionIdInvalid(TransactionId transId)
            {
                // A timestamp whose Kind is Unspecified is rejected because it cannot be converted
                // to UTC unambiguously; for example, new DateTime(2020,1,1) fails while
                // DateTime.UtcNow passes.
                return transId == null ||
                        string.IsNullOrWhiteSpace(transId.Id) ||
                        transId.Timestamp == System.DateTime.MinValue ||
                        transId.Timestamp.Kind == System.DateTimeKind.Unspecified;
            }

            private void ValidateInitialAmount()
            {
                if (initialAmount != null)
                {
                    // Zero and negative amounts are rejected separately so that each gets its own
                    // message; 0.01 passes, while 0 and -5 fail.
                    if (initialAmount == 0)
                    {
                        throw new System.ArgumentException("InitialAmount may not be zero.");
                    }

                    if (initialAmount < 0)
                    {
                        throw new System.ArgumentException("InitialAmount cannot be less than zero.");
                    }
                }
            }
        }

        private CardInfoParameters(Builder builder)
        {
            this.ecrId = builder.ecrId;
            this.ecrTransactionId = builder.ecrTransactionId;
            this.loyaltyHandlingType = builder.loyaltyHandlingType;
            this.tokenRequests = builder.tokenRequests ?? new List<TokenRequest>(0);
            this.initialAmount = builder.initialAmount;
        }
    }
}
