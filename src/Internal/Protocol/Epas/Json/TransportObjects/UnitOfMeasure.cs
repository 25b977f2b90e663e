/*
 * Units of measure, each paired with the string in its JsonString attribute and numbered Case 0 to
 * Other 18. Case is first, so it is what an unset field holds, and the gallon members carry the
 * prefixed strings "ukGallon" and "usGallon"; inserting a unit shifts every later number.
 */
using System;

namespace Ixdara.Vim.Internal.Protocol.Epas.Json.TransportObjects
{
    [Serializable]
    internal enum UnitOfMeasure
    {
        [JsonString("case")]
        Case,
        
        [JsonString("foot")]
        Foot,
        
        [JsonString("ukGallon")]
        UKGallon,

        [JsonString("usGallon")]
        USGallon,

        [JsonString("gram")]
        Gram,

        [JsonString("inch")]
        Inch,

        [JsonString("kilogram")]
        Kilogram,

        [JsonString("pound")]
        Pound,

        [JsonString("meter")]
        Meter,

        [JsonString("centimetre")]
        Centimetre,

        [JsonString("litre")]
        Litre,

        [JsonString("centilitre")]
        Centilitre,

        [JsonString("ounce")]
        Ounce,

        [JsonString("quart")]
        Quart,

        [JsonString("pint")]
        Pint,

        [JsonString("mile")]
        Mile,

        [JsonString("kilometre")]
        Kilometre,

        [JsonString("yard")]
        Yard,

        [JsonString("other")]
        Other
    }
}
