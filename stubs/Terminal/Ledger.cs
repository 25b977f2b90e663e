using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace StandInTerminal {
    /// <summary>A transaction the terminal approved: a payment (Kind = its PaymentType) or a "Reversal".</summary>
    internal sealed class Record {
        public string Id, TimeStamp, Kind, OriginalKind, Currency, Approval, PoiId;
        public decimal Amount;
        public int Period;
        public bool Reversed;

        public static string LabelOf(string kind) =>
            kind == "Refund" ? "REFUND" : kind == "OneTimeReservation" ? "RESERVATION" : kind == "Completion" ? "COMPLETION" :
            kind == "Reversal" ? "REVERSAL" : "PURCHASE";

        public string[] Receipt(string copy) => new[] {
            "STAND-IN TERMINAL - TEST ONLY", "Terminal " + PoiId, TimeStamp, LabelOf(Kind), Card.Brand + " " + Card.MaskedPan + " " + Card.EntryMode,
            "Amount " + J.Money(Amount) + " " + Currency, "Transaction " + Id, "Approval " + Approval, "APPROVED", copy
        };
    }

    /// <summary>A payment or reversal response as sent, kept for TransactionStatus.</summary>
    internal sealed class Stored {
        public string ServiceId, Category;
        public JObject Header, Body;
    }

    /// <summary>
    /// What the terminal remembers across connections: the approved transactions with the
    /// reconciliation period they fall in, the responses sent, and the last closed period.
    /// </summary>
    internal static class Ledger {
        private static readonly object Lock = new object();
        private static readonly List<Record> Records = new List<Record>();
        private static readonly List<Stored> Responses = new List<Stored>();
        private static readonly string[] TotalTypes = { "Debit", "Credit", "ReverseDebit", "ReverseCredit" };
        private static int period = 1;
        private static string lastClosedId;
        private static JArray lastClosedTotals;
        public static decimal StartBalance;

        /// <summary>
        /// With no records yet the currency is "EUR"; after that it is the currency of the latest
        /// record, whatever earlier records used.
        /// </summary>
        public static string Currency { get { lock (Lock) return Records.Count == 0 ? "EUR" : Records[^1].Currency; } }

        /// <summary>A new approved transaction, not yet counted: Commit it once its response went out.</summary>
        public static Record Draft(string kind, decimal amount, string currency, string poiId) {
            lock (Lock) {
                string id = Ids.Next("T");
                return new Record { Id = id, TimeStamp = J.Now(), Kind = kind, Amount = amount, Currency = currency, PoiId = poiId,
                    Period = period, Approval = id.Substring(id.Length - 6) };
            }
        }

        public static void Commit(Record r) { lock (Lock) Records.Add(r); }

        /// <summary>Reverses the payment with that POI transaction id; null with an ErrorCondition when it cannot.</summary>
        public static Record Reverse(string originalId, decimal? amount, string poiId, out string error, out string text) {
            lock (Lock) {
                Record o = Records.LastOrDefault(r => r.Id == originalId && r.Kind != "Reversal");
                error = o == null ? "NotFound" : o.Reversed ? "NotAllowed" : null;
                text = o == null ? "unknown transaction '" + originalId + "'" : o.Reversed ? "transaction '" + originalId + "' is already reversed" : null;
                if (error != null) return null;
                o.Reversed = true;
                // A ReversedAmount above zero and at most the original amount is taken as given;
                // null, zero or more than the original reverses the whole, e.g. original 10.00
                // asked 12.00 gives 10.00.
                Record r = Draft("Reversal", amount > 0 && amount <= o.Amount ? amount.Value : o.Amount, o.Currency, poiId);
                r.OriginalKind = o.Kind;
                Records.Add(r);
                return r;
            }
        }

        public static void Store(string serviceId, string category, JObject header, JObject body) {
            lock (Lock) Responses.Add(new Stored { ServiceId = serviceId, Category = category, Header = header, Body = body });
        }

        /// <summary>Latest stored response of that service (any when null) and category (any when null).</summary>
        public static Stored Find(string serviceId, string category) {
            lock (Lock) return Responses.LastOrDefault(s => (serviceId == null || string.Equals(s.ServiceId, serviceId, StringComparison.OrdinalIgnoreCase))
                                                            && (category == null || s.Category == category));
        }

        /// <summary>Start balance less purchases plus refunds, reversed ones undone.</summary>
        public static decimal Balance() {
            lock (Lock) return StartBalance + Records.Sum(r => TotalType(r) switch {
                "Debit" or "ReverseCredit" => -r.Amount, "Credit" or "ReverseDebit" => r.Amount, _ => 0m
            });
        }

        /// <summary>Purchases and completions are debits, refunds credits; reservations are not counted.</summary>
        private static string TotalType(Record r) {
            string kind = r.Kind == "Reversal" ? r.OriginalKind : r.Kind;
            string type = kind == "Normal" || kind == "Completion" ? "Debit" : kind == "Refund" ? "Credit" : null;
            return type != null && r.Kind == "Reversal" ? "Reverse" + type : type;
        }

        /// <summary>TransactionTotals of the open period (one entry per currency, PaymentTotals per type); close starts a new period.</summary>
        public static JArray CurrentTotals(bool close, out string reconciliationId) {
            lock (Lock) {
                reconciliationId = period.ToString(CultureInfo.InvariantCulture);
                var totals = new JArray(Records.Where(r => r.Period == period && TotalType(r) != null).GroupBy(r => r.Currency).Select(g => new JObject {
                    ["PaymentInstrumentType"] = "Card", ["CardBrand"] = Card.Brand, ["PaymentCurrency"] = g.Key,
                    ["PaymentTotals"] = new JArray(g.GroupBy(TotalType).OrderBy(t => Array.IndexOf(TotalTypes, t.Key)).Select(t => new JObject {
                        ["TransactionType"] = t.Key, ["TransactionCount"] = t.Count(), ["TransactionAmount"] = t.Sum(r => r.Amount)
                    }))
                }));
                // Closing stores these totals for LastClosed and moves on one period; a record
                // drafted before the close but committed after keeps the old period number.
                if (close) { lastClosedId = reconciliationId; lastClosedTotals = totals; period++; }
                return (JArray)totals.DeepClone();
            }
        }

        public static JArray LastClosed(out string reconciliationId) {
            lock (Lock) { reconciliationId = lastClosedId; return (JArray)lastClosedTotals?.DeepClone(); }
        }

        public static string[] Report(string title, string poiId, bool close) {
            JArray totals = CurrentTotals(close, out string id);
            var lines = new List<string> { title, "Terminal " + poiId, "Period " + id, J.Now() };
            foreach (JToken t in totals) {
                lines.Add(J.Str(t, "CardBrand") + " " + J.Str(t, "PaymentCurrency"));
                lines.AddRange(t["PaymentTotals"].Select(p => "  " + J.Str(p, "TransactionType") + " x" + J.Str(p, "TransactionCount") + " "
                                                              + J.Money(J.Dec(p, "TransactionAmount") ?? 0)));
            }
            if (totals.Count == 0) lines.Add("NO TRANSACTIONS");
            if (close) lines.Add("PERIOD CLOSED");
            return lines.ToArray();
        }

        public static string[] LastReceipt() { lock (Lock) return Records.Count == 0 ? null : Records[^1].Receipt("DUPLICATE"); }
    }
}
