/*
 * Identifies one POI software component by provider, application name, version and certification
 * code.
 */
namespace Ixdara.Vim.Internal.Protocol.Nexo.Json.TransportObjects
{
  internal class NexoPOISoftware
  {
    public string ProviderIdentification;

    public string ApplicationName;

    public string SoftwareVersion;

    public string CertificationCode;
  }
}
