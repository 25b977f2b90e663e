/*
 * Login request body: sale software, terminal data, operator, shift and serial details, plus
 * vendor-specific VIM, proxy and gateway credential blocks. The flag is nullable, so it is left
 * out of the JSON when unset.
 */
using System;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects;

namespace Ixdara.Vim.Internal.Protocol.Nexo.Json.TransportObjects
{
  internal class NexoLoginRequest
  {
    public DateTime DateTime;

    public NexoSaleSoftware[] SaleSoftware;

    public SaleTerminalData SaleTerminalData;

    public bool? TrainingModeFlag;

    public string OperatorLanguage;

    public string OperatorID;

    public string ShiftNumber;

    public string POISerialNumber;

    public _vf_VIM _vf_VIM;

    public _vf_POIProxySoftware _vf_POIProxySoftware;

    public _vf_Credentials _vf_GatewayLoginCredentials;
  }
}
