/*
 * Speaks the terminal side of one connection in EPAS, nexo or GPA shapes: Run reads and sorts
 * frames, a worker thread serves one service at a time, and device requests it sends wait on that
 * service's inbox.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace StandInTerminal {
    /// <summary>Which message shapes are spoken: those of the library's Epas, Nexo or Gpa JSON classes.</summary>
    internal enum Dialect { Epas, Nexo, Gpa }

    /// <summary>A service being served; the reader thread posts the register's device responses and aborts to it.</summary>
    internal sealed class Running {
        public readonly string ServiceId;
        public readonly BlockingCollection<JObject> Inbox = new BlockingCollection<JObject>();
        public Running(string serviceId) { ServiceId = serviceId; }
    }

    /// <summary>
    /// The terminal side of one connection. The reader (Run) logs and sorts each frame: responses and
    /// aborts go to the running service, the register's device requests are answered at once, service
    /// requests are queued for the worker thread, which serves them one after another.
    /// </summary>
    internal sealed class Session {
        public static volatile Session Current;

        private static readonly string[] Categories = {
            "Abort", "Admin", "BalanceInquiry", "CardAcquisition", "Diagnosis", "Display", "EnableService", "Event", "Input", "Login",
            "Logout", "Payment", "Print", "Reconciliation", "Reversal", "TransactionStatus", "AccountSelection", "AccountOperationSelection"
        };
        private static readonly string[] Services = {
            "Login", "Logout", "Payment", "Reversal", "TransactionStatus", "Reconciliation", "Admin", "CardAcquisition", "EnableService",
            "BalanceInquiry", "AccountSelection", "AccountOperationSelection", "Diagnosis"
        };
        public static readonly string[] Events = {
            "BeginMaintenance", "EndMaintenance", "Shutdown", "Initialised", "OutOfOrder", "Completed", "Abort", "SecurityAlarm",
            "StopAssistance", "CardInserted", "CardRemoved", "Reject", "BarcodeScanned", "BeginSleep", "EndSleep", "SaleWakeUp"
        };

        private readonly Link link;
        private readonly Options options;
        private readonly BlockingCollection<JObject> work = new BlockingCollection<JObject>();
        private volatile Running running;
        private volatile string saleId, poiId, protocolVersion;
        public Dialect Dialect;
        public bool HeardFromRegister;

        public Session(Link link, Options options) {
            this.link = link;
            this.options = options;
            Dialect = options.Dialect;
            saleId = options.SaleId;
            poiId = options.Id;
            new Thread(Worker) { IsBackground = true, Name = "services" }.Start();
        }

        /// <summary>Reads until the connection closes.</summary>
        public void Run() {
            byte[] frame;
            while ((frame = link.Read()) != null) {
                HeardFromRegister = true;
                string text = Encoding.UTF8.GetString(frame);
                Console.WriteLine("<< " + text);
                try { Dispatch(frame, text); } catch (Exception e) { Console.WriteLine("# could not handle the message: " + e.Message); }
            }
            // Completing the queue ends the worker's loop, and the _closed marker wakes a service
            // waiting in Await so it returns without replying.
            work.CompleteAdding();
            running?.Inbox.Add(new JObject { ["_closed"] = true });
        }

        private void Dispatch(byte[] raw, string text) {
            JObject msg = J.Parse(text);
            var request = msg?["SaleToPOIRequest"] as JObject;
            var response = msg?["SaleToPOIResponse"] as JObject;
            var header = (request ?? response)?["MessageHeader"] as JObject;
            if (header == null) { Reject(raw, "not a SaleToPOIRequest or SaleToPOIResponse with a MessageHeader"); return; }
            // Each message header overrides the SaleID, POIID and ProtocolVersion used in later
            // headers; missing fields keep the previous values.
            saleId = J.Str(header, "SaleID") ?? saleId;
            poiId = J.Str(header, "POIID") ?? poiId;
            protocolVersion = J.Str(header, "ProtocolVersion") ?? protocolVersion;
            string category = J.Pick(J.Str(header, "MessageCategory"), Categories);
            if (response != null) {
                Running r = running;
                if (r != null) r.Inbox.Add(response); else Console.WriteLine("# response while no service runs, ignored");
                return;
            }
            var body = category == null ? null : request[category == "Event" ? "EventNotification" : category + "Request"] as JObject;
            if (body == null) Reject(raw, "unknown MessageCategory or no body for it");
            else if (J.Is(header, "MessageClass", "Device") && category == "Input") RegisterInput(header, body);
            else if (J.Is(header, "MessageClass", "Device") && category == "Print") RegisterPrint(header, body);
            else if (category == "Abort") Abort(body);
            else if (category == "Event") Console.WriteLine("# event notification from the register, ignored");
            else if (Services.Contains(category) && !J.Is(header, "MessageClass", "Device")) work.Add(request);
            else Reject(raw, category + " requests are not supported");
        }

        private void Worker() {
            foreach (JObject request in work.GetConsumingEnumerable()) {
                var h = (JObject)request["MessageHeader"];
                string category = J.Pick(J.Str(h, "MessageCategory"), Categories);
                var b = (JObject)request[category + "Request"];
                // Only one service runs at a time, so responses and aborts go to this single
                // Running until the finally clears it.
                var r = running = new Running(J.Str(h, "ServiceID"));
                try {
                    switch (category) {
                        case "Login": Reply(h, category, LoginBody()); break;
                        case "Payment": Payment(h, b, r); break;
                        case "Reversal": Reversal(h, b, r); break;
                        case "TransactionStatus": TransactionStatus(h, b); break;
                        case "Reconciliation": Reconciliation(h, b); break;
                        case "Admin": Admin(h, b, r); break;
                        case "CardAcquisition": CardAcquisition(h, b); break;
                        case "BalanceInquiry": BalanceInquiry(h); break;
                        case "AccountSelection": AccountSelection(h, b); break;
                        case "AccountOperationSelection": AccountOperationSelection(h, b); break;
                        case "Diagnosis": Reply(h, category, new JObject { ["Response"] = J.Result(true), ["POIStatus"] = new JObject { ["GlobalStatus"] = "OK" } }); break;
                        default: Reply(h, category, J.Body(true)); break; // Logout, EnableService
                    }
                } catch (Exception e) {
                    Console.WriteLine("# " + category + " failed in the stand-in: " + e);
                } finally {
                    running = null;
                }
            }
        }

        // ---- Services ------------------------------------------------------------------------------

        private JObject LoginBody() {
            var software = new JObject {
                [Dialect == Dialect.Epas ? "ManufacturerID" : "ProviderIdentification"] = "StandIn", ["ApplicationName"] = "StandInTerminal",
                ["SoftwareVersion"] = "1.0.0", ["CertificationCode"] = "TEST"
            };
            return new JObject {
                ["Response"] = J.Result(true),
                ["POISystemData"] = new JObject {
                    ["DateTime"] = J.Now(),
                    ["POISoftware"] = Dialect == Dialect.Epas ? software : new JArray(software),
                    ["POITerminalData"] = new JObject {
                        ["TerminalEnvironment"] = "Attended",
                        ["POICapabilities"] = new JArray("CashierDisplay", "CashierInput", "CustomerDisplay", "CustomerInput", "PrinterReceipt",
                            "PrinterDocument", "MagStripe", "ICC", "EMVContactless", "BarcodeScan"),
                        ["POISerialNumber"] = options.Serial,
                        ["DeviceInfo"] = new JObject { ["DeviceManufacturer"] = "StandIn", ["DeviceModel"] = "Loopback", ["Printer"] = new JObject { ["LineLength"] = 40 } }
                    },
                    ["POIStatus"] = new JObject {
                        ["GlobalStatus"] = "OK", ["SecurityOKFlag"] = true, ["PEDOKFlag"] = true, ["CardReaderOKFlag"] = true, ["PrinterOKFlag"] = true,
                        ["CommunicationOKFlag"] = true
                    }
                }
            };
        }

        /// <summary>
        /// CardInserted, a cashier display, an amount confirmation (waits for it), the customer receipt
        /// print (waits), the PaymentResponse, CardRemoved. An abort naming this service ends a wait with
        /// Failure Aborted; a declined or failed confirmation gives Failure Refusal.
        /// </summary>
        private void Payment(JObject h, JObject b, Running r) {
            string type = J.Pick(J.Str(b, "PaymentData.PaymentType") ?? "Normal", new[] { "Normal", "Refund", "OneTimeReservation", "Completion" });
            decimal amount = J.Dec(b, "PaymentTransaction.AmountsReq.RequestedAmount") ?? 0m;
            string currency = J.Str(b, "PaymentTransaction.AmountsReq.Currency") ?? "EUR", what = J.Money(amount) + " " + currency;
            string why, error = null, text = null;
            Record tx = null;
            SendEvent("CardInserted", null);
            if (type == null) {
                error = "UnavailableService";
                text = "payment type not supported by the stand-in";
            } else {
                SendDevice(r, "Display", new JObject {
                    ["DisplayOutput"] = new JArray(new JObject {
                        ["ResponseRequiredFlag"] = false, ["Device"] = "CashierDisplay", ["InfoQualify"] = "Display",
                        ["OutputContent"] = J.Text(new[] { "Card inserted", Record.LabelOf(type) + " " + what })
                    })
                });
                string input = SendDevice(r, "Input", new JObject {
                    ["DisplayOutput"] = new JObject { ["Device"] = "CashierDisplay", ["InfoQualify"] = "Display", ["OutputContent"] = J.Text(new[] { "Confirm amount", what }) },
                    ["InputData"] = new JObject { ["Device"] = "CashierInput", ["InfoQualify"] = "Input", ["InputCommand"] = "GetConfirmation", ["MaxInputTime"] = 120 }
                });
                JObject answer = Await(r, input, 150, out why);
                // On a closed connection no PaymentResponse is sent or stored and nothing is
                // committed.
                if (why == "Closed") return;
                if (answer == null) {
                    error = why == "Aborted" ? "Aborted" : "Cancel";
                    text = why == "Aborted" ? "aborted by the register" : "no answer to the confirmation";
                } else if (!J.Is(answer, "InputResponse.InputResult.Response.Result", "Success") || !J.Is(answer, "InputResponse.InputResult.Input.ConfirmedFlag", "True")) {
                    error = "Refusal";
                    text = "amount not confirmed";
                } else {
                    tx = Ledger.Draft(type, amount, currency, poiId);
                    Await(r, SendDevice(r, "Print", PrintBody("CustomerReceipt", tx.Receipt("CUSTOMER COPY"))), 60, out why);
                    if (why == "Closed") return;
                    // An abort during the receipt print drops the drafted transaction, so the
                    // failed response carries no POIData and the ledger never sees it.
                    if (why == "Aborted") { tx = null; error = "Aborted"; text = "aborted by the register"; }
                }
            }
            JObject body = PaymentBody(b, type, amount, tx, error, text);
            Ledger.Store(r.ServiceId, "Payment", Reply(h, "Payment", body), body);
            // The transaction counts only after its response was sent and stored, so totals,
            // balance and the last receipt never include a payment the register was not told of.
            if (tx != null) Ledger.Commit(tx);
            SendEvent("CardRemoved", null);
        }

        /// <summary>PaymentResult is always there (the EPAS class requires it, failures included).</summary>
        private JObject PaymentBody(JObject request, string type, decimal amount, Record tx, string error, string text) {
            bool epas = Dialect == Dialect.Epas;
            var result = new JObject();
            if (type != null) result["PaymentType"] = type;
            result["PaymentInstrumentData"] = Card.Instrument();
            result["AmountsResp"] = new JObject { ["AuthorizedAmount"] = tx != null ? amount : 0m };
            result["OnlineFlag"] = true;
            var body = new JObject { ["Response"] = J.Result(error == null, error, text) };
            CopySaleData(request, body);
            if (tx != null) {
                body["POIData"] = PoiData(tx);
                result["AuthenticationMethod"] = epas ? "OfflinePIN" : new JArray("OfflinePIN");
                result["PaymentAcquirerData"] = new JObject {
                    ["AcquirerID"] = "STANDIN-ACQ", ["MerchantID"] = "MERCHANT-1", ["AcquirerPOIID"] = poiId,
                    ["AcquirerTransactionID"] = J.TxId("A" + tx.Id, tx.TimeStamp), ["ApprovalCode"] = tx.Approval, ["HostReconciliationID"] = tx.Period.ToString()
                };
                if (epas) result["PaymentReceipt"] = Receipts(tx);
            }
            body["PaymentResult"] = result;
            if (tx != null && !epas) body["PaymentReceipt"] = Receipts(tx);
            AddTokens(body, request, epas ? "Token" : "_vf_Token", epas ? "TokenResponse" : "_vf_TokenResponse");
            return body;
        }

        private void Reversal(JObject h, JObject b, Running r) {
            string original = J.Str(b, "OriginalPOITransaction.POITransactionID.TransactionID");
            Record rev = Ledger.Reverse(original, J.Dec(b, "ReversedAmount"), poiId, out string error, out string text);
            var body = new JObject { ["Response"] = J.Result(rev != null, error, text) };
            if (Dialect == Dialect.Epas) CopySaleData(b, body); // the nexo reversal response has no SaleData
            if (rev != null) {
                body["POIData"] = PoiData(rev);
                body["ReversedAmount"] = rev.Amount;
                body["PaymentReceipt"] = Receipts(rev);
            }
            Ledger.Store(r.ServiceId, "Reversal", Reply(h, "Reversal", body), body);
        }

        /// <summary>Repeats the stored response of the referenced service (the latest one when no ServiceID is given).</summary>
        private void TransactionStatus(JObject h, JObject b) {
            Stored s = Ledger.Find(J.Str(b, "MessageReference.ServiceID"), J.Pick(J.Str(b, "MessageReference.MessageCategory"), Categories));
            if (s == null) { Reply(h, "TransactionStatus", J.Body(false, "NotFound", "no stored response for that service")); return; }
            var body = new JObject { ["Response"] = J.Result(true) };
            if (s.ServiceId != null) {
                body["MessageReference"] = new JObject {
                    ["MessageCategory"] = s.Category, ["ServiceID"] = s.ServiceId, ["SaleID"] = s.Header["SaleID"], ["POIID"] = s.Header["POIID"]
                };
            }
            body["RepeatedMessageResponse"] = new JObject {
                ["MessageHeader"] = s.Header.DeepClone(), ["RepeatedResponseMessageBody"] = new JObject { [s.Category + "Response"] = s.Body.DeepClone() }
            };
            Reply(h, "TransactionStatus", body);
        }

        /// <summary>ReconciliationType, POIReconciliationID and TransactionTotals are required even on failure.</summary>
        private void Reconciliation(JObject h, JObject b) {
            string id;
            // PreviousReconciliation gives null totals until a period has been closed, which is
            // answered as NotFound with ID "0" and an empty array.
            JArray totals = J.Is(b, "ReconciliationType", "PreviousReconciliation") ? Ledger.LastClosed(out id) : Ledger.CurrentTotals(true, out id);
            Reply(h, "Reconciliation", new JObject {
                ["Response"] = totals != null ? J.Result(true) : J.Result(false, "NotFound", "no previous reconciliation"),
                ["ReconciliationType"] = J.Str(b, "ReconciliationType") ?? "AcquirerReconciliation",
                ["POIReconciliationID"] = id ?? "0",
                ["TransactionTotals"] = totals ?? new JArray()
            });
        }

        /// <summary>The print services send the report (or the last receipt) to the register's printer first.</summary>
        private void Admin(JObject h, JObject b, Running r) {
            string service = J.Pick(J.Str(b, "ServiceIdentification"), new[] { "PrintLastReceipt", "PrintXReport", "PrintZReport" });
            string[] report = service == "PrintLastReceipt" ? Ledger.LastReceipt() ?? new[] { "NO RECEIPT AVAILABLE" }
                : service == "PrintXReport" ? Ledger.Report("X REPORT", poiId, false)
                : service == "PrintZReport" ? Ledger.Report("Z REPORT", poiId, true) : null;
            if (report != null) {
                Await(r, SendDevice(r, "Print", PrintBody(service == "PrintLastReceipt" ? "CustomerReceipt" : "Document", report)), 60, out string why);
                if (why == "Closed") return;
            }
            Reply(h, "Admin", J.Body(true));
        }

        private void CardAcquisition(JObject h, JObject b) {
            var body = new JObject { ["Response"] = J.Result(true) };
            CopySaleData(b, body);
            body["POIData"] = new JObject { ["POITransactionID"] = J.TxId(Ids.Next("C"), J.Now()) };
            body["PaymentBrand"] = new JArray(Card.Brand);
            body["PaymentInstrumentData"] = Card.Instrument();
            AddTokens(body, b, "Token", "TokenResponse"); // the shared EPAS CardAcquisitionResponse class in every dialect
            Reply(h, "CardAcquisition", body);
        }

        private void BalanceInquiry(JObject h) => Reply(h, "BalanceInquiry", new JObject {
            ["Response"] = J.Result(true),
            ["PaymentAccountStatus"] = new JObject { ["PaymentInstrumentData"] = Card.Instrument(), ["CurrentBalance"] = Ledger.Balance(), ["Currency"] = Ledger.Currency }
        });

        /// <summary>Picks the first AccountItem offered. SaleAccountID is required even on failure.</summary>
        private void AccountSelection(JObject h, JObject b) {
            JToken id = b.SelectToken("AccountItem[0].SaleAccountID");
            Reply(h, "AccountSelection", new JObject { ["Response"] = AccountResult(id), ["SaleAccountID"] = AccountId(id) });
        }

        /// <summary>
        /// The request carries no list of operations, so the terminal's own menu (CompletePayment,
        /// PrintAccount) is offered and its first entry that fits taken: CompletePayment while the
        /// account has an amount left, else PrintAccount.
        /// </summary>
        private void AccountOperationSelection(JObject h, JObject b) {
            JToken item = b.SelectToken("AccountDetails.AccountItem"), id = item?["SaleAccountID"];
            decimal left = J.Dec(item, "RemainingAmount") ?? J.Dec(item, "TotalAmount") ?? 0m;
            Reply(h, "AccountOperationSelection", new JObject {
                ["Response"] = AccountResult(id), ["SaleAccountID"] = AccountId(id),
                ["AccountOperationData"] = new JObject { ["AccountOperation"] = left > 0 ? "CompletePayment" : "PrintAccount" }
            });
        }

        private static JObject AccountResult(JToken id) => id != null ? J.Result(true) : J.Result(false, "NotFound", "no account offered");
        private static JToken AccountId(JToken id) => id?.DeepClone() ?? new JObject { ["AccountID"] = "", ["TimeStamp"] = J.Now() };

        // ---- The register's device requests and aborts ------------------------------------------------

        /// <summary>A barcode scan answered with --barcode; Failure without one, or for any other input command.</summary>
        private void RegisterInput(JObject h, JObject b) {
            bool scan = J.Is(b, "InputData.InputCommand", "Barcode"), ok = scan && options.Barcode != null;
            string device = J.Str(b, "InputData.Device") ?? "BarcodeScanner", qualify = J.Str(b, "InputData.InfoQualify") ?? "Input";
            JObject result = ok ? J.Result(true) : scan ? J.Result(false, "UnavailableDevice", "no barcode to scan (--barcode)")
                : J.Result(false, "NotAllowed", "only barcode input is supported");
            var inputResult = new JObject { ["Device"] = device, ["InfoQualify"] = qualify, ["Response"] = result };
            if (ok) inputResult["Input"] = new JObject { ["InputCommand"] = "Barcode", ["OutputBarcode"] = Card.Barcode(options.Barcode) };
            Reply(h, "Input", new JObject {
                ["OutputResult"] = new JObject { ["Device"] = device, ["InfoQualify"] = qualify, ["Response"] = result.DeepClone() }, ["InputResult"] = inputResult
            });
        }

        /// <summary>Writes the printed content to standard output, then answers unless no response is wanted.</summary>
        private void RegisterPrint(JObject h, JObject b) {
            JToken output = b["PrintOutput"], content = output?["OutputContent"];
            var line = new StringBuilder();
            foreach (JToken t in content?["OutputText"] ?? new JArray()) {
                line.Append(J.Str(t, "Text"));
                if (J.Is(t, "EndOfLineFlag", "False")) continue;
                Console.WriteLine("[printer] " + line);
                line.Clear();
            }
            if (line.Length > 0) Console.WriteLine("[printer] " + line);
            if (content?["OutputBarcode"] != null) {
                Console.WriteLine("[printer] barcode " + J.Str(content, "OutputBarcode.BarcodeType") + ": " + J.Str(content, "OutputBarcode.BarcodeValue"));
            }
            if (J.Is(output, "ResponseMode", "NotRequired")) return;
            Reply(h, "Print", new JObject {
                ["DocumentQualifier"] = J.Str(output, "DocumentQualifier") ?? "Document",
                ["Response"] = content != null ? J.Result(true) : J.Result(false, "MessageFormat", "no OutputContent")
            });
        }

        private void Abort(JObject body) {
            string service = J.Str(body, "MessageReference.ServiceID");
            Running r = running;
            // An abort for a service that already finished answers with a Completed event rather
            // than being ignored.
            if (r != null && service != null && string.Equals(service, r.ServiceId, StringComparison.OrdinalIgnoreCase)) r.Inbox.Add(new JObject { ["_abort"] = true });
            else if (service != null && Ledger.Find(service, null) != null) SendEvent("Completed", "service " + service + " had already completed");
            else Console.WriteLine("# abort for a service that is not running, ignored");
        }

        // ---- Events ----------------------------------------------------------------------------------

        /// <summary>
        /// An EventNotification. DATA: for BarcodeScanned the barcode; for SaleWakeUp "SEARCH [STATUS,... [OPERATOR]]";
        /// for Reject the text of the rejected message; for the others their EventDetails.
        /// </summary>
        public void SendEvent(string name, string data) {
            var ev = new JObject { ["TimeStamp"] = J.Now(), ["EventToNotify"] = name };
            if (name == "BarcodeScanned") {
                ev["EventData"] = new JObject { ["OutputBarcode"] = Card.Barcode(data ?? options.Barcode ?? "1234567890128") };
            } else if (name == "SaleWakeUp") {
                string[] parts = (data ?? "*").Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
                var criteria = new JObject { ["AccountStatus"] = new JArray((parts.Length > 1 ? parts[1] : "Open").Split(',')) };
                if (parts.Length > 2) criteria["OperatorID"] = parts[2];
                ev["EventDetails"] = parts.Length > 0 ? parts[0] : "*";
                ev["EventData"] = new JObject { ["AccountSearchCriteria"] = criteria };
            } else if (name == "Reject") {
                ev["EventDetails"] = "message rejected by the stand-in terminal";
                ev["RejectedMessage"] = Convert.ToBase64String(Encoding.UTF8.GetBytes(data ?? "{}"));
            } else {
                if (name == "BeginMaintenance") ev["MaintenanceRequiredFlag"] = true;
                if (data != null) ev["EventDetails"] = data;
            }
            SendRequest(Header("Event", "Event", "Notification", null, Ids.Next("E")), "EventNotification", ev);
        }

        /// <summary>For a message it cannot read: EventNotification Reject with the message, base64 of its bytes.</summary>
        private void Reject(byte[] raw, string reason) => SendRequest(Header("Event", "Event", "Notification", null, Ids.Next("E")), "EventNotification",
            new JObject { ["TimeStamp"] = J.Now(), ["EventToNotify"] = "Reject", ["EventDetails"] = reason, ["RejectedMessage"] = Convert.ToBase64String(raw) });

        // ---- Building, sending, waiting ---------------------------------------------------------------

        private JObject Header(string messageClass, string category, string type, string serviceId, string deviceId) {
            var h = new JObject();
            if (protocolVersion != null) h["ProtocolVersion"] = protocolVersion;
            h["MessageClass"] = messageClass;
            h["MessageCategory"] = category;
            h["MessageType"] = type;
            if (serviceId != null) h["ServiceID"] = serviceId;
            if (deviceId != null) h["DeviceID"] = deviceId;
            h["SaleID"] = saleId;
            h["POIID"] = poiId;
            return h;
        }

        /// <summary>Sends a response with the request's header as MessageType Response; returns that header.</summary>
        private JObject Reply(JObject requestHeader, string category, JObject body) {
            var h = (JObject)requestHeader.DeepClone();
            h["MessageType"] = "Response";
            link.Send(J.Compact(new JObject { ["SaleToPOIResponse"] = new JObject { ["MessageHeader"] = h, [category + "Response"] = body } }));
            return h;
        }

        private void SendRequest(JObject header, string key, JObject body) =>
            link.Send(J.Compact(new JObject { ["SaleToPOIRequest"] = new JObject { ["MessageHeader"] = header, [key] = body } }));

        /// <summary>A device request in the running service (its ServiceID and a new DeviceID); returns the DeviceID.</summary>
        private string SendDevice(Running r, string category, JObject body) {
            string deviceId = Ids.Next("D");
            SendRequest(Header("Device", category, "Request", r.ServiceId, deviceId), category + "Request", body);
            return deviceId;
        }

        /// <summary>The register's response to device request deviceId, or null with why = Aborted, Closed or Timeout.</summary>
        private static JObject Await(Running r, string deviceId, int seconds, out string why) {
            DateTime until = DateTime.UtcNow.AddSeconds(seconds);
            while (true) {
                TimeSpan left = until - DateTime.UtcNow;
                // The wait is for the total time, not per message: responses for other DeviceIDs
                // are skipped but do not restart the clock.
                if (left <= TimeSpan.Zero || !r.Inbox.TryTake(out JObject m, left)) {
                    Console.WriteLine("# no answer to device request " + deviceId + " in " + seconds + " s");
                    why = "Timeout";
                    return null;
                }
                why = m["_abort"] != null ? "Aborted" : m["_closed"] != null ? "Closed" : null;
                if (why != null) return null;
                if (string.Equals(J.Str(m, "MessageHeader.DeviceID"), deviceId, StringComparison.OrdinalIgnoreCase)) return m;
                Console.WriteLine("# response not for device request " + deviceId + ", ignored");
            }
        }

        private static JObject PrintBody(string qualifier, string[] lines) => new JObject {
            ["PrintOutput"] = new JObject {
                ["DocumentQualifier"] = qualifier, ["ResponseMode"] = "PrintEnd", ["IntegratedPrintFlag"] = false, ["RequiredSignatureFlag"] = false,
                ["OutputContent"] = J.Text(lines)
            }
        };

        private static JObject PoiData(Record tx) => new JObject { ["POITransactionID"] = J.TxId(tx.Id, tx.TimeStamp), ["POIReconciliationID"] = tx.Period.ToString() };

        private static JArray Receipts(Record tx) => new JArray(Receipt("CustomerReceipt", tx.Receipt("CUSTOMER COPY")), Receipt("CashierReceipt", tx.Receipt("MERCHANT COPY")));

        private static JObject Receipt(string qualifier, string[] lines) => new JObject {
            ["DocumentQualifier"] = qualifier, ["IntegratedPrintFlag"] = false, ["RequiredSignatureFlag"] = false, ["OutputContent"] = J.Text(lines)
        };

        private static void CopySaleData(JObject request, JObject body) {
            JToken id = request.SelectToken("SaleData.SaleTransactionID");
            if (id != null) body["SaleData"] = new JObject { ["SaleTransactionID"] = id.DeepClone() };
        }

        /// <summary>One token and one successful token response per token request (SaleData._vf_TokenRequest).</summary>
        private static void AddTokens(JObject body, JObject request, string tokenKey, string responseKey) {
            if (!(request.SelectToken("SaleData._vf_TokenRequest") is JArray requests) || requests.Count == 0) return;
            var tokens = new JArray();
            var responses = new JArray();
            foreach (JToken tr in requests) {
                string type = J.Str(tr, "TokenRequestedType") ?? "Customer";
                var token = new JObject {
                    ["TokenRequestedType"] = type, ["TokenValue"] = J.Is(tr, "TokenRequestedType", "Transaction") ? Ids.Next("TKT") : "TKC-" + Card.MaskedPan[12..]
                };
                if (J.Str(tr, "TokenSchemeID") != null) token["TokenSchemeID"] = J.Str(tr, "TokenSchemeID");
                tokens.Add(token);
                responses.Add(new JObject { ["_vf_TokenRequest"] = tr.DeepClone(), ["TokenResult"] = "Success" });
            }
            body[tokenKey] = tokens;
            body[responseKey] = responses;
        }
    }
}
