using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace StandInTerminal {
    /// <summary>
    /// One TCP connection with the wire framing: a 4-byte big-endian length, then that many bytes of
    /// UTF-8 JSON. An empty frame is a keep-alive: one goes out whenever nothing else was sent for
    /// 4 s, and those received are skipped. Every other frame sent is logged as ">> json".
    /// </summary>
    internal sealed class Link {
        private readonly TcpClient client;
        private readonly NetworkStream stream;
        private readonly object sendLock = new object();
        private long lastSend = Environment.TickCount64;
        private volatile bool closed;

        public Link(TcpClient client) {
            this.client = client;
            client.NoDelay = true;
            stream = client.GetStream();
            new Thread(KeepAlive) { IsBackground = true, Name = "keep-alive" }.Start();
        }

        public void Send(string json) => Write(Encoding.UTF8.GetBytes(json), null, ">> " + json);

        /// <summary>Identification frame: the body starts with the format id 1 (00 00 00 01).</summary>
        public void SendIdentification(string json) =>
            Write(Encoding.UTF8.GetBytes(json), new byte[] { 0, 0, 0, 1 }, ">> [identification] " + json);

        private void Write(byte[] body, byte[] prefix, string log) {
            int n = body.Length + (prefix?.Length ?? 0);
            var frame = new byte[4 + n];
            frame[0] = (byte)(n >> 24); frame[1] = (byte)(n >> 16); frame[2] = (byte)(n >> 8); frame[3] = (byte)n;
            prefix?.CopyTo(frame, 4);
            body.CopyTo(frame, 4 + (prefix?.Length ?? 0));
            lock (sendLock) {
                if (closed) {
                    if (log != null) Console.WriteLine("# not sent, connection closed: " + log.Substring(3));
                    return;
                }
                try {
                    stream.Write(frame, 0, frame.Length);
                    Interlocked.Exchange(ref lastSend, Environment.TickCount64);
                    if (log != null) Console.WriteLine(log);
                } catch (Exception e) {
                    Console.WriteLine("# send failed: " + e.Message);
                    Close();
                }
            }
        }

        /// <summary>
        /// Next non-empty frame body, or null once the connection is closed. Reading exact lengths
        /// copes with several frames in one TCP read and with frames split over many.
        /// </summary>
        public byte[] Read() {
            var head = new byte[4];
            try {
                while (true) {
                    stream.ReadExactly(head, 0, 4);
                    int n = (head[0] << 24) | (head[1] << 16) | (head[2] << 8) | head[3];
                    if (n < 0 || n > 64 << 20) throw new IOException("frame length out of range: " + n);
                    if (n == 0) continue; // keep-alive
                    var body = new byte[n];
                    stream.ReadExactly(body, 0, n);
                    return body;
                }
            } catch (Exception e) {
                bool reset = (e.InnerException as SocketException)?.SocketErrorCode == SocketError.ConnectionReset;
                if (!closed && !reset && !(e is EndOfStreamException)) Console.WriteLine("# read ended: " + e.Message);
                Close();
                return null;
            }
        }

        public void Close() {
            closed = true;
            try { client.Close(); } catch (Exception) { }
        }

        private void KeepAlive() {
            while (!closed) {
                Thread.Sleep(250);
                if (Environment.TickCount64 - Interlocked.Read(ref lastSend) >= 4000) Write(new byte[0], null, null);
            }
        }
    }
}
