// Stand-in for a card payment terminal, a device we do not have. It speaks the terminal's side of
// the register-terminal wire (length-framed JSON in the library's EPAS, nexo or GPA shapes, see
// shared/terminal-wire.md) so the Ixdara.Vim library can be tried on loopback. It is NOT a real
// terminal: there is no card reader, PIN pad or acquirer host; every card is one fixed test card and
// every approval, id and total is made up.
//
//   dotnet run --project stubs/Terminal -- --listen PORT [options]          the register dials 127.0.0.1:PORT
//   dotnet run --project stubs/Terminal -- --connect HOST:PORT --serial SN  the terminal dials and identifies
//
// Every frame sent is logged as ">> json", every frame received as "<< json" (keep-alives are not
// logged), remarks as "# ...", printed output as "[printer] ...". Type "event NAME [DATA]" on
// standard input to send an event notification.

using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace StandInTerminal {
    internal sealed class Options {
        public const string Usage =
            "usage: Terminal --listen PORT | --connect HOST:PORT [--serial SN] [--id TID]\n" +
            "       [--protocol NAME/VERSION] [--barcode CODE] [--balance AMOUNT] [--sale-id ECRID]\n" +
            "  --protocol  EPAS/2.0 (default), VF-NEXO-RETAILER/1.0 or VF-NEXO-RETAILER-GPA/1.0\n" +
            "  --serial    serial number (default TERM1); --id terminal id (default the serial number)\n" +
            "  --barcode   what a barcode scan asked by the register answers (fails without it)\n" +
            "  --balance   start balance for balance inquiry (default 0)\n" +
            "  --sale-id   SaleID for events sent before the register has spoken (default ECR1)";

        public int ListenPort, Port;
        public string Host, Id, Barcode;
        public string Serial = "TERM1", ProtocolName = "EPAS", ProtocolVersion = "2.0", SaleId = "ECR1";
        public decimal Balance;

        public Dialect Dialect => ProtocolName.ToUpperInvariant().Contains("GPA") ? Dialect.Gpa
            : ProtocolName.StartsWith("VF-NEXO", StringComparison.OrdinalIgnoreCase) ? Dialect.Nexo : Dialect.Epas;

        public static Options Parse(string[] args) {
            var o = new Options();
            for (int i = 0; i < args.Length; i++) {
                string a = args[i];
                string v = i + 1 < args.Length ? args[i + 1] : null;
                // Help throws with an empty message, so Main prints the usage alone.
                if (a == "-h" || a == "--help") throw new ArgumentException("");
                if (v == null) throw new ArgumentException("missing value after " + a);
                i++;
                switch (a) {
                    case "--listen": o.ListenPort = ParsePort(v); break;
                    case "--connect":
                        int colon = v.LastIndexOf(':');
                        if (colon <= 0) throw new ArgumentException("--connect needs HOST:PORT");
                        o.Host = v.Substring(0, colon);
                        o.Port = ParsePort(v.Substring(colon + 1));
                        break;
                    case "--serial": o.Serial = v; break;
                    case "--id": o.Id = v; break;
                    case "--barcode": o.Barcode = v; break;
                    case "--sale-id": o.SaleId = v; break;
                    case "--balance":
                        if (!decimal.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out o.Balance))
                            throw new ArgumentException("--balance needs a number, e.g. 100.00");
                        break;
                    case "--protocol":
                        string[] p = v.Split('/');
                        if (p.Length != 2 || p[0].Length == 0 || p[1].Length == 0) throw new ArgumentException("--protocol needs NAME/VERSION");
                        o.ProtocolName = p[0];
                        o.ProtocolVersion = p[1];
                        break;
                    default: throw new ArgumentException("unknown option " + a);
                }
            }
            // Neither or both of --listen and --connect is refused; a listen port of 0 counts as
            // not given.
            if ((o.ListenPort > 0) == (o.Host != null)) throw new ArgumentException("give exactly one of --listen and --connect");
            if (o.Id == null) o.Id = o.Serial;
            return o;
        }

        private static int ParsePort(string s) =>
            int.TryParse(s, NumberStyles.None, CultureInfo.InvariantCulture, out int port) && port >= 1 && port <= 65535 ? port
            : throw new ArgumentException("bad port: " + s);
    }

    internal static class Program {
        /// <summary>
        /// Exit codes: 2 for bad arguments, 3 when the connection cannot be made, 1 when
        /// identification is refused, 0 otherwise; Listen never returns.
        /// </summary>
        private static int Main(string[] args) {
            Console.SetOut(new StreamWriter(Console.OpenStandardOutput(), new UTF8Encoding(false)) { AutoFlush = true });
            Options o;
            try {
                o = Options.Parse(args);
            } catch (ArgumentException e) {
                if (e.Message.Length > 0) Console.Error.WriteLine(e.Message);
                Console.Error.WriteLine(Options.Usage);
                return 2;
            }
            Ledger.StartBalance = o.Balance;
            new Thread(ReadCommands) { IsBackground = true, Name = "stdin" }.Start();
            return o.ListenPort > 0 ? Listen(o) : Connect(o);
        }

        /// <summary>ECR-initiated: serves the register's connections one after another, forever.</summary>
        private static int Listen(Options o) {
            var listener = new TcpListener(IPAddress.Loopback, o.ListenPort);
            listener.Start();
            Console.WriteLine("# stand-in terminal " + o.Serial + " listening on 127.0.0.1:" + o.ListenPort + ", " + o.ProtocolName + "/" + o.ProtocolVersion);
            while (true) {
                TcpClient client = listener.AcceptTcpClient();
                Console.WriteLine("# register connected from " + client.Client.RemoteEndPoint);
                var session = new Session(new Link(client), o);
                Session.Current = session;
                session.Run();
                Session.Current = null;
                Console.WriteLine("# connection closed");
            }
        }

        /// <summary>
        /// Terminal-initiated: dials, identifies (a GPA terminal opens with an event notification
        /// instead), then serves until the register closes. Exit 0, or 1 when refused.
        /// </summary>
        private static int Connect(Options o) {
            var client = new TcpClient();
            try {
                client.Connect(o.Host, o.Port);
            } catch (SocketException e) {
                Console.WriteLine("# cannot connect to " + o.Host + ":" + o.Port + ": " + e.Message);
                return 3;
            }
            Console.WriteLine("# connected to " + o.Host + ":" + o.Port + " as " + o.Serial + ", " + o.ProtocolName + "/" + o.ProtocolVersion);
            var link = new Link(client);
            var session = new Session(link, o);
            // A GPA terminal skips POIIdentificationRequest and announces itself with an
            // Initialised event, so its refusal is seen only as a register that closes without
            // sending anything.
            if (o.Dialect == Dialect.Gpa) {
                session.SendEvent("Initialised", "stand-in terminal " + o.Serial + " ready");
            } else if (!Identify(link, o, session)) {
                while (link.Read() != null) { }
                Console.WriteLine("# identification refused; exiting when the register closed the connection");
                return 1;
            }
            Session.Current = session;
            session.Run();
            Session.Current = null;
            if (o.Dialect == Dialect.Gpa && !session.HeardFromRegister) {
                Console.WriteLine("# the register closed without a word: GPA identification refused");
                return 1;
            }
            Console.WriteLine("# the register closed the connection");
            return 0;
        }

        /// <summary>Sends POIIdentificationRequest and reads the answer; false when refused.</summary>
        private static bool Identify(Link link, Options o, Session session) {
            var protocol = new JObject { ["Name"] = o.ProtocolName, ["Version"] = o.ProtocolVersion };
            link.SendIdentification(J.Compact(new JObject {
                ["POIIdentificationRequest"] = new JObject {
                    ["POITerminal"] = new JObject { ["POISerialNumber"] = o.Serial, ["POIID"] = o.Id },
                    ["Protocol"] = protocol,
                    ["SupportedProtocols"] = new JArray(protocol.DeepClone())
                }
            }));
            byte[] frame = link.Read();
            if (frame == null) {
                Console.WriteLine("# connection closed during identification");
                return false;
            }
            // An answer without the 00 00 00 01 prefix is still decoded for the log but always
            // counts as refused.
            bool formatOk = frame.Length >= 4 && frame[0] == 0 && frame[1] == 0 && frame[2] == 0 && frame[3] == 1;
            string text = Encoding.UTF8.GetString(frame, formatOk ? 4 : 0, frame.Length - (formatOk ? 4 : 0));
            Console.WriteLine("<< [identification] " + text);
            JToken answer = J.Parse(text)?["POIIdentificationResponse"];
            if (!formatOk || !J.Is(answer, "Response.Result", "Success")) {
                Console.WriteLine("# IDENTIFICATION REFUSED: " + (J.Str(answer, "Response.ErrorCondition") ?? "unreadable answer") +
                                  (J.Str(answer, "Response.AdditionalResponse") == null ? "" : " (" + J.Str(answer, "Response.AdditionalResponse") + ")"));
                return false;
            }
            string name = J.Str(answer, "ChosenProtocol.Name");
            if (name != null) {
                o.ProtocolName = name;
                o.ProtocolVersion = J.Str(answer, "ChosenProtocol.Version") ?? o.ProtocolVersion;
                // The dialect is recomputed from the protocol the register chose, since it may
                // differ from the one asked with --protocol.
                session.Dialect = o.Dialect;
            }
            Console.WriteLine("# identification accepted, protocol " + o.ProtocolName + "/" + o.ProtocolVersion);
            return true;
        }

        /// <summary>"event NAME [DATA]" lines; the end of standard input only ends this thread.</summary>
        private static void ReadCommands() {
            try {
                string line;
                while ((line = Console.In.ReadLine()) != null) {
                    string[] parts = line.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
                    if (parts.Length == 0) continue;
                    string name = parts.Length > 1 && parts[0] == "event" ? J.Pick(parts[1], Session.Events) : null;
                    if (name == null) {
                        Console.WriteLine("# commands: event NAME [DATA], NAME one of " + string.Join(", ", Session.Events));
                        continue;
                    }
                    Session s = Session.Current;
                    if (s == null) Console.WriteLine("# no register connected");
                    else s.SendEvent(name, parts.Length > 2 ? parts[2] : null);
                }
            } catch (Exception e) {
                Console.WriteLine("# standard input: " + e.Message);
            }
        }
    }
}
