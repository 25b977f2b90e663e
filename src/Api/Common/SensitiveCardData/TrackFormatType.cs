/*
 * Card track data formats, with ISO first and hence the default.
 */
namespace Ixdara.Vim.Api.Common.SensitiveCardData
{
    public enum TrackFormatType
    {
        ISO,
        JIS_I,
        JIS_II,
        AAMVA,
        CMC_7,
        E_13B
    }
}
