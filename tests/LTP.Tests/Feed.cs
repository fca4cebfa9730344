using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Xunit;

// The tests share LTP's static state (Variables, Broadcast), so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LTP.Tests
{
    /// <summary>
    /// Drives a segment as LTP does: Broadcast relays to a terminal socket on this machine, a
    /// LTPBroadCastReader receives the test's UDP packets, and the relayed datagrams are read back
    /// with LTP's own packet class.
    /// </summary>
    static class Feed
    {
        public const int TerminalPort = 35100;
        static readonly UdpClient terminal = new UdpClient(new IPEndPoint(IPAddress.Loopback, TerminalPort));
        static int nextPort = 35200;

        static Feed()
        {
            // Room for a burst of relayed updates that the test has not read yet.
            terminal.Client.ReceiveBufferSize = 1 << 22;
            Broadcast.StartServer("127.0.0.1", TerminalPort, TerminalPort + 1);
        }

        public static LTPBroadCastReader Start(string segment, out int port)
        {
            port = nextPort++;
            return new LTPBroadCastReader("127.0.0.1", "127.0.0.1", port, false, segment, 0);
        }

        public static void Send(int port, params byte[][] packets)
        {
            using (UdpClient sender = new UdpClient())
            {
                foreach (byte[] p in packets)
                {
                    sender.Send(p, p.Length, "127.0.0.1", port);
                    Thread.Sleep(50);
                }
            }
        }

        /// <summary>
        /// Sends the packets to a new reader of the segment, stops it, and returns what was
        /// relayed: the expected number of updates and any that follow within a short wait.
        /// </summary>
        public static List<packet> Relay(string segment, int expected, params byte[][] packets)
        {
            Receive(0, 100);
            int port;
            LTPBroadCastReader reader = Start(segment, out port);
            Send(port, packets);
            List<packet> got = Receive(expected);
            reader.Stop();
            return got;
        }

        public static List<packet> Receive(int expected, int quietMs = 500)
        {
            List<packet> got = new List<packet>();
            DateTime deadline = DateTime.Now.AddSeconds(10);
            while (true)
            {
                terminal.Client.ReceiveTimeout = got.Count < expected ? Math.Max(1, (int)(deadline - DateTime.Now).TotalMilliseconds) : quietMs;
                try
                {
                    IPEndPoint from = null;
                    got.Add(new packet(Encoding.ASCII.GetString(terminal.Receive(ref from))));
                }
                catch (SocketException)
                {
                    return got;
                }
            }
        }

        public static void Update(packet p, string segment, int token, decimal ltp)
        {
            Assert.Equal(segment, p.GetstrValue("sSegment"));
            Assert.Equal(token.ToString(), p.GetstrValue("nToken"));
            Assert.Equal(ltp, decimal.Parse(p.GetstrValue("nLtp"), System.Globalization.CultureInfo.InvariantCulture));
        }

        public static decimal Dec(packet p, string field)
        {
            return decimal.Parse(p.GetstrValue(field), System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>Writes value big-endian into size bytes at offset.</summary>
        public static byte[] Put(this byte[] b, int offset, long value, int size = 4)
        {
            for (int i = size - 1; i >= 0; i--, value >>= 8) { b[offset + i] = (byte)value; }
            return b;
        }

        public static byte[] Put(this byte[] b, int offset, string text)
        {
            Encoding.ASCII.GetBytes(text).CopyTo(b, offset);
            return b;
        }

        public static byte[] Concat(params byte[][] parts)
        {
            MemoryStream m = new MemoryStream();
            foreach (byte[] p in parts) { m.Write(p, 0, p.Length); }
            return m.ToArray();
        }

        [DllImport("liblzo2.so.2")]
        static extern int lzo1z_999_compress(byte[] src, UIntPtr srcLen, byte[] dst, ref UIntPtr dstLen, byte[] wrkmem);

        public static byte[] Lzo(byte[] data)
        {
            byte[] dst = new byte[data.Length * 2 + 64];
            UIntPtr len = UIntPtr.Zero;
            Assert.Equal(0, lzo1z_999_compress(data, (UIntPtr)(uint)data.Length, dst, ref len, new byte[1 << 20]));
            Array.Resize(ref dst, (int)len.ToUInt32());
            return dst;
        }

        /// <summary>
        /// A 512-byte NSE/NCDEX broadcast packet: Machine (its first byte given), the message
        /// count, then each message as a 2-byte big-endian length and its LZO1Z bytes.
        /// </summary>
        public static byte[] NsePacket(byte machine, params byte[][] messages)
        {
            byte[] packet = new byte[512];
            packet[0] = machine;
            packet.Put(2, messages.Length, 2);
            int at = 4;
            foreach (byte[] m in messages)
            {
                byte[] c = Lzo(m);
                packet.Put(at, c.Length, 2);
                c.CopyTo(packet, at + 2);
                at += 2 + c.Length;
            }
            return packet;
        }

        /// <summary>
        /// A message of the given size: its header (48 bytes for NSE, 46 for NCDEX) ends with
        /// TransCode and ErrorCode 30 and 28 bytes before its end, and the record count follows it.
        /// </summary>
        public static byte[] NseMessage(int transCode, int size, int records, int errorCode = 0, int head = 48)
        {
            return new byte[size].Put(head - 30, transCode, 2).Put(head - 28, errorCode, 2).Put(head, records, 2);
        }

        /// <summary>
        /// A market-by-price record (214 bytes with an int token, 212 with a short one) after the
        /// header and count: token, volume, price.
        /// </summary>
        public static byte[] Mbp(this byte[] m, int index, int token, int price, int volume, int tokenSize = 4, int head = 48)
        {
            int at = head + 2 + index * (210 + tokenSize);
            return m.Put(at, token, tokenSize).Put(at + tokenSize + 4, volume).Put(at + tokenSize + 8, price);
        }

        /// <summary>A ticker record of the given size at offset 50: token, market type, price, volume.</summary>
        public static byte[] Ticker(this byte[] m, int index, int size, int token, int price, int volume)
        {
            int at = 50 + index * size;
            return m.Put(at, token).Put(at + 6, price).Put(at + 10, volume);
        }

        /// <summary>A 72-byte index record at offset 50: name, value, percent change.</summary>
        public static byte[] Index(this byte[] m, int index, string name, int value, int percent)
        {
            int at = 50 + index * 72;
            return m.Put(at, name).Put(at + 22, value).Put(at + 42, percent);
        }

        public static byte[] Deflate(byte[] data)
        {
            MemoryStream m = new MemoryStream();
            using (DeflateStream d = new DeflateStream(m, CompressionMode.Compress, true)) { d.Write(data, 0, data.Length); }
            return m.ToArray();
        }

        /// <summary>FAST stop-bit encoding of an unsigned or signed integer.</summary>
        public static byte[] Fast(long value, bool signed = false)
        {
            List<byte> bytes = new List<byte>();
            do { bytes.Insert(0, (byte)(value & 0x7F)); value >>= 7; }
            while (signed ? !(value == 0 && (bytes[0] & 0x40) == 0 || value == -1 && (bytes[0] & 0x40) != 0) : value != 0);
            bytes[bytes.Count - 1] |= 0x80;
            return bytes.ToArray();
        }

        public static byte[] Fast(string ascii)
        {
            byte[] b = Encoding.ASCII.GetBytes(ascii);
            b[b.Length - 1] |= 0x80;
            return b;
        }
    }
}
