namespace Ixdara.Vim.Api.Common.SensitiveCardData
{

    /// <summary>
    ///     Track data object.
    /// </summary>
    public class TrackData
    {
        private readonly int? trackNumb;
        private readonly TrackFormatType? trackFormat;
        private readonly string trackValue;

        /// <summary>
        ///     Track number.
        /// </summary>
        public int? TrackNumb => trackNumb;

        /// <summary>
        ///     Track format.
        /// </summary>
        public TrackFormatType? TrackFormat => trackFormat;

        /// <summary>
        ///     Track value.
        /// </summary>
        public string TrackValue => trackValue;

        /// <inheritdoc/>
        public override string ToString()
        {
            // The track value is not printed; unset number and format print as empty.
            return $"TrackData{{trackNumb={trackNumb}, trackFormat={trackFormat}, trackValue=<redacted>}}";
        }

        private TrackData(Builder builder)
        {
            // All three fields are optional and kept as nullable, so an unset number stays
            // distinct from 0.
            trackNumb = builder.trackNumb;
            trackFormat = builder.trackFormat;
            trackValue = builder.trackValue;
        }

        /// <summary>
        ///     Track data builder.
        /// </summary>
        public class Builder
        {
            internal int? trackNumb;
            internal TrackFormatType? trackFormat;
            internal string trackValue;

            /// <summary>
            ///     Set track number.
            /// </summary>
            /// <param name="val">track number.</param>
            /// <returns>Builder</returns>
            public Builder TrackNumb(int? val)
            {
                trackNumb = val;
                return this;
            }

            /// <summary>
            ///     Set track format.
            /// </summary>
            /// <param name="val">track format.</param>
            /// <returns>Builder</returns>
            public Builder TrackFormat(TrackFormatType? val)
            {
                trackFormat = val;
                return this;
            }

            /// <summary>
            ///     Set track value.
            /// </summary>
            /// <param name="val">track value.</param>
            /// <returns>Builder</returns>
            public Builder TrackValue(string val)
            {
                trackValue = val;
                return this;
            }

            /// <summary>
            ///     Build track data.
            /// </summary>
            /// <returns>TrackData object.</returns>
            public TrackData Build()
            {
                // Builds without checks; number, format and value may all be unset.
                return new TrackData(this);
            }
        }
    }
}
