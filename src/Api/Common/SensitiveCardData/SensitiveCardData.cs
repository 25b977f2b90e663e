using System.Collections.Generic;

namespace Ixdara.Vim.Api.Common.SensitiveCardData
{

    /// <summary>
    ///     Sensitive card data.
    /// </summary>
    public class SensitiveCardData
    {
        private readonly List<TrackData> trackData;
        private readonly string pan;
        private readonly string cardSequenceNumber;
        private readonly string expiryDate;

        /// <summary>
        ///     Primary account number.
        /// </summary>
        public string Pan => pan;

        /// <summary>
        ///     Card sequence number. Optional for non EMV cards.
        /// </summary>
        public string CardSequenceNumber => cardSequenceNumber;

        /// <summary>
        ///     Card expiry data.
        /// </summary>
        public string ExpiryDate => expiryDate;

        /// <summary>
        ///     List of track data.
        /// </summary>
        public List<TrackData> TrackData => trackData;

        /// <inheritdoc/>
        public override string ToString()
        {
            // Pan, expiry and track values are not printed; only the track count is shown.
            return $"SensitiveCardData{{pan=<redacted>, cardSequenceNumber='{cardSequenceNumber}', expiryDate=<redacted>, trackData=[{trackData.Count} entries]}}";
        }

        /// <summary>
        /// No field is required; any of pan, sequence number or expiry may be null.
        /// </summary>
        private SensitiveCardData(Builder builder)
        {
            pan = builder.pan;
            cardSequenceNumber = builder.cardSequenceNumber;
            expiryDate = builder.expiryDate;
            // A null list becomes empty, so TrackData and ToString never return or see null.
            trackData = builder.trackData ?? new List<TrackData>(0);
        }

        /// <summary>
        ///     Sensitive card data builder.
        /// </summary>
        public class Builder
        {
            internal List<TrackData> trackData;
            internal string pan;
            internal string cardSequenceNumber;
            internal string expiryDate;

            /// <summary>
            ///     Set primary account number.
            /// </summary>
            /// <param name="val">primary account number.</param>
            /// <returns>Builder</returns>
            public Builder Pan(string val)
            {
                pan = val;
                return this;
            }

            /// <summary>
            ///     Set card sequence number.
            /// </summary>
            /// <param name="val">card sequence number.</param>
            /// <returns>Builder</returns>
            public Builder CardSequenceNumber(string val)
            {
                cardSequenceNumber = val;
                return this;
            }

            /// <summary>
            ///     Set card expiry data.
            /// </summary>
            /// <param name="val">card expiry data.</param>
            /// <returns>Builder</returns>
            public Builder ExpiryDate(string val)
            {
                expiryDate = val;
                return this;
            }

            /// <summary>
            ///     Set track data.
            /// </summary>
            /// <param name="val">track data.</param>
            /// <returns>Builder</returns>
            public Builder TrackData(List<TrackData> val)
            {
                // The list is stored by reference, so later changes to it by the caller show in
                // the built object.
                trackData = val;
                return this;
            }

            /// <summary>
            ///     Build sensitive card data object.
            /// </summary>
            /// <returns>SensitiveCardData object.</returns>
            public SensitiveCardData Build()
            {
                // No validation; an empty builder produces an object with an empty track list.
                return new SensitiveCardData(this);
            }
        }
    }
}
