using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StandInTerminal {
    /// <summary>
    /// Helpers over Newtonsoft's JObject. Keys are the C# field names (or JsonProperty names) of the
    /// library's JSON classes; enums travel as member names ("Success", "Card") and are read ignoring case.
    /// </summary>
    internal static class J {
        // Dates stay strings (ids and timestamps echo back unchanged) and numbers stay decimals.
        private static readonly JsonSerializerSettings ReadSettings = new JsonSerializerSettings {
            DateParseHandling = DateParseHandling.None, FloatParseHandling = FloatParseHandling.Decimal
        };

        public static JObject Parse(string text) {
            try { return JsonConvert.DeserializeObject<JToken>(text, ReadSettings) as JObject; } catch (JsonException) { return null; }
        }

        public static string Compact(JToken t) => t.ToString(Formatting.None);

        /// <summary>Local time with milliseconds and offset, as the library writes dates.</summary>
        public static string Now() => DateTimeOffset.Now.ToString("yyyy-MM-dd'T'HH:mm:ss.fffzzz", CultureInfo.InvariantCulture);

        public static string Str(JToken t, string path) {
            JToken x = t?.SelectToken(path);
            if (x == null || x.Type == JTokenType.Null) return null;
            return x is JValue v ? Convert.ToString(v.Value, CultureInfo.InvariantCulture) : x.ToString(Formatting.None);
        }

        public static bool Is(JToken t, string path, string value) => string.Equals(Str(t, path), value, StringComparison.OrdinalIgnoreCase);

        /// <summary>A number or a numeric string (GPA sends RequestedAmount as a string).</summary>
        public static decimal? Dec(JToken t, string path) =>
            decimal.TryParse(Str(t, path), NumberStyles.Float, CultureInfo.InvariantCulture, out decimal d) ? d : (decimal?)null;

        /// <summary>The one of names equal to value ignoring case, or null.</summary>
        public static string Pick(string value, IEnumerable<string> names) =>
            names.FirstOrDefault(n => string.Equals(n, value, StringComparison.OrdinalIgnoreCase));

        public static JObject Result(bool ok, string errorCondition = null, string text = null) {
            var r = new JObject { ["Result"] = ok ? "Success" : "Failure" };
            if (!ok) r["ErrorCondition"] = errorCondition ?? "Refusal";
            if (!ok && text != null) r["AdditionalResponse"] = text;
            return r;
        }

        /// <summary>A response body holding only the Response block.</summary>
        public static JObject Body(bool ok, string errorCondition = null, string text = null) =>
            new JObject { ["Response"] = Result(ok, errorCondition, text) };

        public static JObject TxId(string id, string timeStamp) => new JObject { ["TransactionID"] = id, ["TimeStamp"] = timeStamp };

        /// <summary>OutputContent in Text format, one OutputText per line.</summary>
        public static JObject Text(IEnumerable<string> lines) => new JObject {
            ["OutputFormat"] = "Text", ["OutputText"] = new JArray(lines.Select(l => new JObject { ["Text"] = l }))
        };

        public static string Money(decimal amount) => amount.ToString("0.00", CultureInfo.InvariantCulture);
    }

    /// <summary>The one fixed test card every transaction is made with.</summary>
    internal static class Card {
        public const string Brand = "DEMOCARD", MaskedPan = "999999******0001", EntryMode = "ICC";

        public static JObject Instrument() => new JObject {
            ["PaymentInstrumentType"] = "Card",
            ["CardData"] = new JObject { ["PaymentBrand"] = Brand, ["MaskedPAN"] = MaskedPan, ["EntryMode"] = EntryMode }
        };

        /// <summary>A barcode with a type guessed from its shape: EAN13, EAN8, UPCA or Code128.</summary>
        public static JObject Barcode(string value) {
            int digits = value.All(char.IsDigit) ? value.Length : 0;
            string type = digits == 13 ? "EAN13" : digits == 8 ? "EAN8" : digits == 12 ? "UPCA" : "Code128";
            return new JObject { ["BarcodeType"] = type, ["BarcodeValue"] = value };
        }
    }

    /// <summary>Ids unique within one run: a prefix, the start time and a counter.</summary>
    internal static class Ids {
        private static readonly string Run = DateTime.Now.ToString("MMddHHmmss", CultureInfo.InvariantCulture);
        private static int counter;

        public static string Next(string prefix) => prefix + Run + Interlocked.Increment(ref counter).ToString("D4", CultureInfo.InvariantCulture);
    }
}
