/*
 * POI system data returned at login: time, software list, terminal data, status and proxy software
 * details.
 */
using System;
using Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects;

namespace Ixdara.Vim.Internal.Protocol.Nexo.Json.TransportObjects
{
  internal class NexoPOISystemData
  {
    public DateTime DateTime;

    public NexoPOISoftware[] POISoftware;

    public POITerminalData POITerminalData;
    public POIStatus POIStatus;

    public _vf_POIProxySoftware _vf_POIProxySoftware;
  }
}
