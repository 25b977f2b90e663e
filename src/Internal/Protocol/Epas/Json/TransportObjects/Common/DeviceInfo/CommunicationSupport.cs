/*
 * Reports Bluetooth capability as a nullable flag, so null stays distinct from false.
 */
namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects.Common.DeviceInfo
{
    internal class CommunicationSupport
    {
        public bool? BluetoothSupport;
    }
}
