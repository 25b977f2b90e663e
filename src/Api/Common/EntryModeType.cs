/*
 * Eleven card or data entry modes; RFID is first and so the default.
 */
namespace Ixdara.Vim.Api.Common
{
    public enum EntryModeType
    {
        RFID,
        Keyed,
        Manual,
        File,
        Scanned,
        MagStripe,
        ICC,
        SynchronousICC,
        Tapped,
        Contactless,
        Mobile
    }
}
