/*
 * Shared objects describing the sale terminal device: its OS, memory, screen, printer and
 * BluetoothSupport. They also carry gateway login credentials, given as a UserID and
 * PlaintextPassword under a CredentialsType.
 */
namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects {
    internal class DeviceOS {
        public string OSName;
        public string OSVersion;
    }

    internal class Memory {
        /// <summary>
        /// Memory and screen sizes are held as strings, not numbers.
        /// </summary>
        public string TotalMemory;
        public string FreeMemory;
    }

    internal class Printer {
        /// <summary>
        /// These are nullable, so under the converter's null-ignoring settings unset values are
        /// left out instead of being sent as 0 or false.
        /// </summary>
        public int? LineLength;
        public bool? PrintMerchantInformationFlag;
    }

    internal class ScreenResolution {
        public string ScreenWidth;
        public string ScreenHeight;
    }

    internal class _vf_DeviceInfo {
        public string DeviceManufacturer;
        public string DeviceModel;
        public DeviceOS DeviceOS;
        public Memory Memory;
        public ScreenResolution ScreenResolution;
        public CommunicationSupport CommunicationSupport;
        public Printer Printer;
    }

    internal class PlaintextUserPass {
        public string UserID;
        public string PlaintextPassword;
    }

    internal class _vf_Credentials {
        public CredentialsType CredentialsType;
        public PlaintextUserPass PlaintextUserPass;
    }

    internal class CommunicationSupport {
        public bool? BluetoothSupport;
    }
}
