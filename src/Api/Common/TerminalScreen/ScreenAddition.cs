using System;

namespace Ixdara.Vim.Api.Common.TerminalScreen
{

    /// <summary>
    /// Additional information (image or digital receipt) that can be inserted in the terminal screen.
    /// </summary>
    public class ScreenAddition
    {
        private readonly ScreenAdditionType type;
        private readonly string referenceId;

        /// <summary>
        /// Screen addition type.
        /// </summary>
        public ScreenAdditionType Type => type;

        /// <summary>
        /// ReferenceId of the image or digital receipt (ID of the DisplayRequest/InsertQrCodeRequest).
        /// </summary>
        public string ReferenceId => referenceId;

        /// <inheritdoc/>
        public override string ToString()
        {
            return $"ScreenAddition{{type={type}, referenceId='{referenceId}'}}";
        }

        private ScreenAddition(Builder builder)
        {
            // Safe unwrap because Build calls ValidateType before constructing.
            type = builder.type.Value;
            referenceId = builder.referenceId;
        }

        /// <summary>
        /// Screen addition builder.
        /// </summary>
        public class Builder
        {
            internal ScreenAdditionType? type;
            internal string referenceId;

            /// <summary>
            /// Set addition type.
            /// </summary>
            /// <param name="type">addition type.</param>
            /// <returns>Builder</returns>
            public Builder Type(ScreenAdditionType type)
            {
                this.type = type;
                return this;
            }

            /// <summary>
            /// Set reference Id.
            /// </summary>
            /// <param name="referenceId">reference Id.</param>
            /// <returns>Builder</returns>
            public Builder ReferenceId(string referenceId)
            {
                this.referenceId = referenceId;
                return this;
            }

            /// <summary>
            /// Build ScreenAddition.
            /// </summary>
            /// <returns>ScreenAddition.</returns>
            public ScreenAddition Build()
            {
                // Type is checked before reference id, so the type error is reported first when
                // both are missing.
                ValidateType();
                ValidateReferenceId();

                return new ScreenAddition(this);
            }

            private void ValidateType()
            {
                if (!type.HasValue)
                {
                    throw new ArgumentException("Type is required.");
                }
            }

            private void ValidateReferenceId()
            {
                // Blank or whitespace reference ids are rejected, as they cannot point at a
                // display or QR request.
                if (string.IsNullOrWhiteSpace(referenceId))
                {
                    throw new ArgumentException("ReferenceId is required.");
                }
            }
        }
    }
}
