/*
 * Identifies the sale-side software by provider, application name, version and certification code.
 */
namespace Ixdara.Vim.Internal.Protocol.Nexo.Json.TransportObjects
{
  internal class NexoSaleSoftware
  {
    public string ProviderIdentification;

    public string ApplicationName;

    public string SoftwareVersion;

    public string CertificationCode;
  }
}
