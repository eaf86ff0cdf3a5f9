// Stand-in for the diver's computer boards (SEATRAC, SEAMODEM, EVOLOGICS, WSENSE), each speaking its own protocol on 127.0.0.1.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Hosts
{
    public static class BoardHost
    {
        const string WsenseNodeId = "5";
        static string type;
        static int tcpPort = 5000, udpPort = 5001;
        static double refLat = 44.3, refLon = 9.21, interval = 1, maxRange = 100;
        // Beacons (ids 1..4) at fixed north,east,depth points in metres.
        static List<double[]> beacons = new List<double[]> { new[] { 0.0, 0, 0 }, new[] { 50.0, 0, 0 }, new[] { 0.0, 50, 0 }, new[] { 50.0, 50, 0 } };
        static double[] pos, printed;
        static volatile bool started; // EVOLOGICS: between a start and a stop frame
        static volatile bool quiet; // after a `quiet` line: no sends, no answers, no new connections, until `back`
        static readonly List<NetworkStream> clients = new List<NetworkStream>();
        static UdpClient udp;
        static IPEndPoint tablet;
        static readonly AutoResetEvent wake = new AutoResetEvent(false);
        static readonly DateTime t0 = DateTime.Now;

        public static int Run(string[] args)
        {
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            type = args.Length > 0 ? args[0].ToLowerInvariant() : "";
            string track = null;
            try
            {
                if (!new[] { "seatrac", "seamodem", "evologics", "wsense" }.Contains(type)) throw new ArgumentException("board type?");
                for (int i = 1; i < args.Length; i += 2)
                {
                    string v = args[i + 1];
                    switch (args[i])
                    {
                        case "--tcp": tcpPort = int.Parse(v); break;
                        case "--udp": udpPort = int.Parse(v); break;
                        case "--ref": var r = Nums(v); refLat = r[0]; refLon = r[1]; break;
                        case "--track": track = v; break;
                        case "--interval": interval = double.Parse(v); break;
                        case "--beacons": beacons = v.Split(';').Select(Nums).ToList(); break;
                        case "--max-range": maxRange = double.Parse(v); break;
                        default: throw new ArgumentException("unknown option " + args[i]);
                    }
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message + "\nusage: board seatrac|seamodem|evologics|wsense [--tcp N] [--udp N] [--ref LAT,LON] [--track FILE] [--interval S] [--beacons N,E,D;...] [--max-range M]\nstdin: 'north east depth' lines; 'quiet' (stop answering), 'back'");
                return 2;
            }
            var listener = new TcpListener(IPAddress.Loopback, tcpPort);
            listener.Start();
            if (type == "seatrac" || type == "seamodem")
            {
                udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, udpPort));
                Start(UdpLoop);
            }
            else if (type == "evologics") udp = new UdpClient(AddressFamily.InterNetwork);
            Console.WriteLine($"board {type}: tcp 127.0.0.1:{tcpPort}" + (type == "wsense" ? "" : $", udp {udpPort}") + $"; track ('north east depth' lines) from {track ?? "stdin"}");
            Start(() => { while (true) { try { var c = listener.AcceptTcpClient(); c.NoDelay = true; Start(() => Serve(c)); } catch (Exception) { Thread.Sleep(100); } } });
            Start(() =>
            {
                for (string l; (l = Console.ReadLine()) != null;)
                    if (l.Trim() == "quiet") { quiet = true; listener.Stop(); Console.WriteLine("quiet: no answers, no connections"); }
                    else if (l.Trim() == "back") { listener.Start(); quiet = false; wake.Set(); Console.WriteLine("back"); }
                    else if (SetPos(l)) wake.Set();
            });
            string[] lines = track != null ? File.ReadAllLines(track) : null;
            int li = 0;
            bool woke = false, sent = false;
            while (true)
            {
                // A file's next line is taken once the current one reached the tablet.
                if (lines != null && !woke && (sent || pos == null)) while (li < lines.Length && !SetPos(lines[li++])) { }
                sent = Send();
                woke = wake.WaitOne(TimeSpan.FromSeconds(interval));
            }
        }

        static void Start(ThreadStart f) => new Thread(f) { IsBackground = true }.Start();

        static double[] Nums(string s) => s.Split(new[] { ' ', ',', '\t' }, StringSplitOptions.RemoveEmptyEntries).Select(double.Parse).ToArray();

        static bool SetPos(string line)
        {
            line = line.Trim();
            if (line.Length == 0 || line[0] == '#') return false;
            double[] n = null;
            try { n = Nums(line); } catch (FormatException) { }
            if (n == null || n.Length < 3) { Console.WriteLine("track: not 'north east depth': " + line); return false; }
            pos = n;
            return true;
        }

        static string F(double x) => x.ToString("0.###");

        static bool Send()
        {
            double[] p = pos;
            if (p == null || quiet) return false;
            double n = p[0], e = p[1], d = p[2], wt = Math.Round(Math.Max(4, 20 - 0.1 * d), 1);
            var ranges = beacons.Select(b => Math.Sqrt(Math.Pow(n - b[0], 2) + Math.Pow(e - b[1], 2) + Math.Pow(d - b[2], 2))).Select(r => r > maxRange ? -1 : r).ToList();
            double lat = refLat + n / 6378137.0 * 180 / Math.PI, lon = refLon + e / (6378137.0 * Math.Cos(refLat * Math.PI / 180)) * 180 / Math.PI;
            string msg = null;
            bool sent = false;
            switch (type)
            {
                case "seatrac":
                    msg = $"ned:{F(n)}#{F(e)}#{F(d)}";
                    sent = ToClients(msg + "\n");
                    break;
                case "seamodem":
                    var r4 = Enumerable.Range(0, 4).Select(i => i < ranges.Count ? F(ranges[i]) : "-1");
                    msg = $"{F(n)}#{F(e)}#{F(d)}#{string.Join("#", r4)}#{wt}#{Math.Max(0, 100 - (int)(DateTime.Now - t0).TotalMinutes)}!";
                    var to = tablet;
                    if (to != null) { udp.Send(Encoding.ASCII.GetBytes(msg), msg.Length, to); sent = true; }
                    break;
                case "evologics":
                    var now = DateTime.UtcNow;
                    msg = $"$GPRMC,{now:HHmmss.ff},{lat:0.0000000},{(lat < 0 ? "S" : "N")},{lon:0.0000000},{(lon < 0 ? "W" : "E")},{F(-d)},A,0,0,{now:ddMMyy},0,0,0,{wt}";
                    if (started) { try { udp.Send(Encoding.ASCII.GetBytes(msg), msg.Length, new IPEndPoint(IPAddress.Loopback, udpPort)); sent = true; } catch (SocketException) { } }
                    break;
                case "wsense":
                    string t = ((DateTime.UtcNow - DateTime.UnixEpoch).TotalSeconds).ToString("0.00");
                    msg = $"$LOCALIZATION,NOTIFY,POSITION,{lat:0.0000000},{lon:0.0000000},{F(d)},{t}";
                    for (int i = 0; i < ranges.Count; i++)
                        if (ranges[i] >= 0) msg += $"\n$LOCALIZATION,NOTIFY,RANGE,{i + 1},{F(ranges[i])},{t}";
                    sent = ToClients(msg + "\n");
                    break;
            }
            if (sent && p != printed) { printed = p; Console.WriteLine("send: " + msg.Replace("\n", " | ")); }
            return sent;
        }

        static bool Write(NetworkStream s, string text)
        {
            var b = Encoding.ASCII.GetBytes(text);
            try { lock (s) s.Write(b, 0, b.Length); return true; }
            catch (Exception) { return false; }
        }

        static bool ToClients(string text)
        {
            NetworkStream[] all;
            lock (clients) all = clients.ToArray();
            bool any = false;
            foreach (var s in all)
                if (Write(s, text)) any = true;
                else lock (clients) clients.Remove(s);
            return any;
        }

        static void Serve(TcpClient c)
        {
            var ep = c.Client.RemoteEndPoint;
            Console.WriteLine($"tcp: tablet connected from {ep}");
            var s = c.GetStream();
            lock (clients) clients.Add(s);
            var acc = new List<byte>();
            var buf = new byte[1024];
            try
            {
                for (int k; (k = s.Read(buf, 0, buf.Length)) > 0;)
                {
                    acc.AddRange(buf.Take(k));
                    Handle(s, acc);
                }
            }
            catch (Exception) { }
            lock (clients) { clients.Remove(s); if (clients.Count == 0) started = false; }
            c.Close();
            Console.WriteLine($"tcp: tablet {ep} disconnected");
        }

        // Cuts the received bytes into the board's commands, prints each and answers it.
        static void Handle(NetworkStream s, List<byte> acc)
        {
            if (type == "evologics")
            {
                // The tablet's frames: FA AF, 4 header bytes, header XOR, 2 payload bytes (command, 0), payload XOR.
                while (acc.Count >= 10)
                {
                    if (acc[0] != 0xFA || acc[1] != 0xAF) { acc.RemoveAt(0); continue; }
                    var f = acc.Take(10).ToArray();
                    acc.RemoveRange(0, 10);
                    bool ok = f.Take(6).Aggregate(0, (x, y) => x ^ y) == f[6] && (f[7] ^ f[8]) == f[9];
                    string what = !ok ? "bad checksum" : f[7] == 0 ? "START" : f[7] == 1 ? "STOP" : "command " + f[7];
                    Console.WriteLine($"tcp< frame {BitConverter.ToString(f).Replace('-', ' ')} = {what}");
                    if (what == "START") { started = true; wake.Set(); }
                    if (what == "STOP") started = false;
                }
                return;
            }
            if (type == "seatrac")
            {
                Console.WriteLine("tcp< " + Encoding.ASCII.GetString(acc.ToArray()).Trim());
                acc.Clear();
                return;
            }
            char end = type == "seamodem" ? '!' : '\n';
            for (int i; (i = acc.IndexOf((byte)end)) >= 0;)
            {
                string m = Encoding.ASCII.GetString(acc.Take(i + 1).ToArray()).Trim();
                acc.RemoveRange(0, i + 1);
                if (m.Length == 0) continue;
                Console.WriteLine("tcp< " + m);
                if (type == "wsense" && m == "$LOCALIZATION,GET,NODE_ID")
                    Reply(s, "$LOCALIZATION,NOTIFY,NODE_ID," + WsenseNodeId + "\n");
                if (type == "seamodem" && string.Equals(m, "CMD_REQ#START_SYSTEM*!", StringComparison.OrdinalIgnoreCase))
                    Start(() => { Reply(s, "CMD_INFO#GPS_FIXING*!"); Thread.Sleep(1000); Reply(s, "CMD_INFO#GPS_FIXED*!"); });
            }
        }

        static void Reply(NetworkStream s, string text)
        {
            if (!quiet && Write(s, text)) Console.WriteLine("tcp> " + text.Trim());
        }

        static void UdpLoop()
        {
            var pong = Encoding.ASCII.GetBytes("pong");
            while (true)
            {
                var from = new IPEndPoint(IPAddress.Any, 0);
                byte[] b;
                try { b = udp.Receive(ref from); }
                catch (SocketException) { continue; }
                bool fresh = !from.Equals(tablet);
                tablet = from;
                Console.WriteLine($"udp< {Encoding.ASCII.GetString(b).Trim()} from {from}" + (type == "seatrac" ? " -> pong" : ""));
                if (type == "seatrac") { if (!quiet) udp.Send(pong, pong.Length, from); }
                else if (fresh) wake.Set();
            }
        }
    }
}
