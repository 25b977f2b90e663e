namespace Ixdara.Vim.Api.Common.SignatureCapture
{

    /// <summary>
    ///     Signature area in pixels.
    /// </summary>
    public class SignatureArea
    {
        private readonly int x;
        private readonly int y;

        /// <summary>
        ///     The maximum value of the horizontal X-coordinate of the signature area set by the POI in its signature capture.
        /// </summary>
        public int X => x;

        /// <summary>
        ///     The maximum value of the vertical Y-coordinate of the signature area set by the POI in its signature capture.
        /// </summary>
        public int Y => y;

        /// <summary>
        /// No range check; zero or negative sizes are stored as given.
        /// </summary>
        public SignatureArea(int x, int y)
        {
            this.x = x;
            this.y = y;
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            return $"SignatureArea{{x={x}, y={y}}}";
        }
    }
}
