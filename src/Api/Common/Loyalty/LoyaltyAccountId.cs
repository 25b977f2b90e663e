/*
 * Immutable loyalty identifier that carries the id string plus how it was captured: entry mode,
 * identification type and identification support. It is built through a chained Builder with no
 * checks. Entry mode and identification support are nullable and may stay unset. The
 * identification type is non-nullable, so it falls back to its default value when never set.
 */
namespace Ixdara.Vim.Api.Common.Loyalty
{
    /// <summary>
    /// Id for a loyalty account. Can either be the number read from a loyalty card (including bar code and magnetic stripe)
    /// or a free format identification number. 
    /// </summary>
    public class LoyaltyAccountId
    {
        private readonly EntryModeType? entryMode;
        private readonly IdentificationType identificationType;
        private readonly IdentificationSupportType? identificationSupportType;
        private readonly string loyaltyId;

        /// <summary>
        /// The property is named EntryModeType, while the builder setter is named EntryMode.
        /// </summary>
        public EntryModeType? EntryModeType
        {
            get { return entryMode; }
        }

        public IdentificationType IdentificationType
        {
            get { return identificationType; }
        }

        /// <summary>
        /// The builder sets this value through its IdentificationSupport method.
        /// </summary>
        public IdentificationSupportType? IdentificationSupportType
        {
            get { return identificationSupportType; }
        }

        public string LoyaltyId
        {
            get { return loyaltyId; }
        }

        public override string ToString()
        {
            // Unset nullable values print as empty text after the equals sign.
            return "LoyaltyAccountId{" +
                "entryMode=" + entryMode +
                ", identificationType=" + identificationType +
                ", identificationSupportType=" + identificationSupportType +
                ", loyaltyId='" + loyaltyId + '\'' +
                '}';
        }

        private LoyaltyAccountId(Builder builder)
        {
            entryMode = builder.entryMode;
            identificationType = builder.identificationType;
            identificationSupportType = builder.identificationSupportType;
            loyaltyId = builder.loyaltyId;
        }

        public class Builder
        {
            internal EntryModeType? entryMode;
            internal IdentificationType identificationType;
            internal IdentificationSupportType? identificationSupportType;
            internal string loyaltyId;

            public Builder()
            {
            }

            /// <summary>
            /// This setter accepts null, so a previously set entry mode can be cleared.
            /// </summary>
            public Builder EntryMode(EntryModeType? val)
            {
                entryMode = val;
                return this;
            }

            public Builder IdentificationType(IdentificationType val)
            {
                identificationType = val;
                return this;
            }

            public Builder IdentificationSupport(IdentificationSupportType? val)
            {
                identificationSupportType = val;
                return this;
            }

            public Builder LoyaltyId(string val)
            {
                loyaltyId = val;
                return this;
            }

            public LoyaltyAccountId Build()
            {
                return new LoyaltyAccountId(this);
            }
        }
    }
}
