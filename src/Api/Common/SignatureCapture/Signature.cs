using System;

namespace Ixdara.Vim.Api.Common.SignatureCapture
{
    /// <summary>
    ///     Object containing information about the captured signature image.
    /// </summary>
    public class Signature
    {
        /// <summary>
        /// Byte limit on ImageData; exactly 22500 bytes passes because only larger arrays are
        /// rejected.
        /// </summary>
        private const long MaxSignatureImageSize = 22500;

        private readonly ImageFormatType? imageFormat;
        private readonly byte[] imageData;
        private readonly SignaturePt[] points;
        private readonly SignatureArea area;
        private readonly bool verified;

        /// <summary>
        ///     Format of the image of the signature captured. "PNG", ... Only required if binary file is passed.
        /// </summary>
        public ImageFormatType? ImageFormat => imageFormat;

        /// <summary>
        ///     Binary file depicting information about the captured signature image.
        /// </summary>
        public byte[] ImageData => imageData;

        /// <summary>
        ///     detailed co-ordinates of the signature captured. Only points that are required to be updated are passed.
        /// </summary>
        public SignaturePt[] Points => points;

        /// <summary>
        ///     Information about the area in the terminal that is used to capture the signature image. The width and height for
        ///     the drawing area in pixels.
        /// </summary>
        public SignatureArea Area => area;

        /// <summary>
        ///     Whether the cardholder has verified the signature on the terminal screen.
        /// </summary>
        public bool Verified => verified;


        /// <summary>
        /// Retrieves maximum size of <see cref="ImageData"/> in bytes.
        /// </summary>
        /// <returns>maximum size of ImageData.</returns>
        public static long GetMaxImageSizeInBytes()
        {
            return MaxSignatureImageSize;
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            // Prints only the byte count of the image, not its content; a null image shows as 0
            // bytes and null points as [].
            return $"Signature{{imageFormat={imageFormat}, imageData={(imageData != null ? imageData.Length : 0)} bytes, points=[{(points != null ? string.Join<SignaturePt>(", ", points) : string.Empty)}], area={area}, verified={verified}}}";
        }

        /// <summary>
        /// Arrays are stored by reference, not copied, so changing the caller's arrays after Build
        /// changes this signature.
        /// </summary>
        private Signature(Builder builder)
        {
            imageFormat = builder.imageFormat;
            imageData = builder.imageData;
            points = builder.points;
            area = builder.area;
            verified = builder.verified;
        }

        /// <summary>
        ///     Signature object builder.
        /// </summary>
        public class Builder
        {
            internal ImageFormatType? imageFormat;
            internal byte[] imageData;
            internal SignaturePt[] points;
            internal SignatureArea area;
            /// <summary>
            /// Defaults to false when Verified is never called.
            /// </summary>
            internal bool verified;

            /// <summary>
            ///     Set binary file image format for the signature image.
            /// </summary>
            /// <param name="val">signature image format.</param>
            /// <returns>Builder</returns>
            public Builder ImageFormat(ImageFormatType? val)
            {
                imageFormat = val;
                return this;
            }

            /// <summary>
            ///     Set source binary file of the signature image.
            /// </summary>
            /// <param name="val">signature image data.</param>
            /// <returns>Builder</returns>
            public Builder ImageData(byte[] val)
            {
                imageData = val;
                return this;
            }

            /// <summary>
            ///     Set detailed co-ordinates of the signature captured.
            /// </summary>
            /// <param name="val">signature points.</param>
            /// <returns>Builder</returns>
            public Builder Points(SignaturePt[] val)
            {
                points = val;
                return this;
            }

            /// <summary>
            ///     Set area in the terminal that is used to capture the signature image.
            /// </summary>
            /// <param name="val">signature area.</param>
            /// <returns>Builder</returns>
            public Builder Area(SignatureArea val)
            {
                area = val;
                return this;
            }

            /// <summary>
            ///     Set whether the cardholder has verified the signature on the terminal screen.
            /// </summary>
            /// <param name="val">signature verified flag.</param>
            /// <returns>Builder</returns>
            public Builder Verified(bool val)
            {
                verified = val;
                return this;
            }

            /// <summary>
            ///     Builds Signature object from builder.
            /// </summary>
            /// <returns>Signature object.</returns>
            public Signature Build()
            {
                // Only the image size is checked; format, points and area may all be missing, even
                // when image data is present.
                ValidateImageDataSize();

                return new Signature(this);
            }

            private void ValidateImageDataSize()
            {
                // A missing image is allowed, for signatures carried only as points.
                if (imageData == null)
                {
                    return;
                }

                // Example: a 22501-byte image throws; 22500 bytes is accepted despite the message
                // saying less than.
                if (imageData.Length > GetMaxImageSizeInBytes())
                {
                    throw new ArgumentException($"Image data size is too big. Must be less than {GetMaxImageSizeInBytes()} bytes");
                }
            }
        }
    }
}
