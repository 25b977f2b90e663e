/*
 * Immutable pairing of a loyalty account id with a brand string, built through a chained Builder.
 * Build performs no checks, so either field may be null.
 */
namespace Ixdara.Vim.Api.Common.Loyalty
{
    /// <summary>
    /// Loyalty account.
    /// </summary>
    public class LoyaltyAccount
    {
        private readonly LoyaltyAccountId loyaltyAccountId;
        private readonly string loyaltyBrand;

        public LoyaltyAccountId LoyaltyAccountId
        {
            get { return loyaltyAccountId; }
        }

        public string LoyaltyBrand
        {
            get { return loyaltyBrand; }
        }

        private LoyaltyAccount(Builder builder)
        {
            loyaltyAccountId = builder.loyaltyAccountId;
            loyaltyBrand = builder.loyaltyBrand;
        }

        public override string ToString()
        {
            // The id is printed through LoyaltyAccountId.ToString, and the brand is printed in
            // quotes.
            return "LoyaltyAccount{" +
                "loyaltyAccountId=" + loyaltyAccountId +
                ", loyaltyBrand='" + loyaltyBrand + '\'' +
                '}';
        }

        public class Builder
        {
            internal LoyaltyAccountId loyaltyAccountId;
            internal string loyaltyBrand;

            public Builder()
            {
            }

            public Builder LoyaltyAccountId(LoyaltyAccountId val)
            {
                loyaltyAccountId = val;
                return this;
            }

             public Builder LoyaltyBrand(string val)
            {
                loyaltyBrand = val;
                return this;
            }

            public LoyaltyAccount Build()
            {
                return new LoyaltyAccount(this);
            }
        }
    }
}
