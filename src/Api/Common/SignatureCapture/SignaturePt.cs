namespace Ixdara.Vim.Api.Common.SignatureCapture
{

    /// <summary>
    ///     Signature co-ordinates.
    /// </summary>
    public class SignaturePt
    {
        private readonly int x;
        private readonly int y;

        /// <summary>
        ///     The horizontal X-coordinate of the capture device where the vertical stroke took place.
        /// </summary>
        public int X => x;

        /// <summary>
        ///     The vertical Y-coordinate of the capture device where the horizontal stroke took place.
        /// </summary>
        public int Y => y;

        /// <summary>
        /// Coordinates are stored without checking them against any SignatureArea.
        /// </summary>
        public SignaturePt(int x, int y)
        {
            this.x = x;
            this.y = y;
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            return $"SignaturePt{{x={x}, y={y}}}";
        }
    }
}
