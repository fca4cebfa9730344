/*
 * Checks the relay from end to end: LTP.exe run as its own process from a config file,
 * Broadcast.SendPacket turning update nodes into datagrams, four busy BSE readers at once,
 * recording of raw packets to .dat files, and Stop on a reader. Feed.Start opens a reader for a
 * segment and returns its port, Feed.Send feeds that port datagrams, and Feed.Receive collects
 * relayed datagrams as packets. Settings in Variables and the current directory are shared by the
 * whole process, so tests that change them restore them in finally.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace LTP.Tests
{
    public class RelayTests
    {
        [Fact]
        public void LtpExeStartsItsConfiguredReadersRelaysAPacketAndStopsOnEnter()
        {
            // Each run gets a fresh directory, so the copied LTP.exe and its config cannot clash
            // with another run.
            string dir = Path.Combine(Path.GetTempPath(), "ltp-start-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // The assembly holding Program is copied under the name LTP.exe, so the LTP.exe.config
            // written beside it is the config the process reads.
            File.Copy(typeof(Program).Assembly.Location, Path.Combine(dir, "LTP.exe"));
            // RemotePort 35400 is where relayed datagrams go, so the terminal listens there. Each
            // Feeds entry gives a segment, an address, a port and a last field, and the BSEEQ
            // reader's port 35403 is the one the packet is sent to.
            File.WriteAllText(Path.Combine(dir, "LTP.exe.config"),
                "<configuration><appSettings>" +
                "<add key='LocalIP' value='127.0.0.1'/><add key='RemoteIP' value='127.0.0.1'/>" +
                "<add key='RemotePort' value='35400'/><add key='LocalPort' value='35401'/>" +
                "<add key='FIX' value='N'/><add key='XceedKey' value=''/><add key='ReadingSpeed' value='500'/>" +
                "<add key='CreateFile' value='N'/><add key='Feeds' value='NSEFO,127.0.0.1,35402,N;BSEEQ,127.0.0.1,35403,N'/>" +
                "</appSettings></configuration>");
            using (UdpClient terminal = new UdpClient(new IPEndPoint(IPAddress.Loopback, 35400)))
            using (Process ltp = Process.Start(new ProcessStartInfo("mono", "LTP.exe")
            {
                WorkingDirectory = dir,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            }))
            {
                try
                {
                    // The packet is sent only after the prompt line has been read, so it is not
                    // sent before the process is running.
                    Assert.Contains("Press Enter", ltp.StandardOutput.ReadLine());
                    Feed.Send(35403, BseTests.Packet2020(BseTests.Record2020(500325, 245075, 1000)));
                    // The 10-second timeout makes Receive throw instead of hanging when nothing is
                    // relayed.
                    terminal.Client.ReceiveTimeout = 10000;
                    IPEndPoint from = null;
                    Feed.Update(new packet(Encoding.ASCII.GetString(terminal.Receive(ref from))), "BSEEQ", 500325, 2450.75m);

                    // An empty line answers the prompt, and the process must exit within 10
                    // seconds.
                    ltp.StandardInput.WriteLine();
                    Assert.True(ltp.WaitForExit(10000));
                }
                finally
                {
                    // Killing a process that is still running keeps it from holding its ports for
                    // later tests.
                    if (!ltp.HasExited) { ltp.Kill(); }
                }
            }
        }

        [Fact]
        public void EachUpdateIsRelayedOnceAsOneDatagramThatPacketReadsBack()
        {
            // Receiving with a count of 0 happens before anything is sent, so datagrams left from
            // earlier tests are not counted here.
            Feed.Receive(0, 100);
            MyLinkList first = new MyLinkList(new LTPData { nToken = 1001, nLtp = 123.45m, sLastUpdate = "10:15:00" }) { sSegment = "NSEFO" };
            MyLinkList second = new MyLinkList(new LTPData { nToken = 1002, nLtp = 7m }) { sSegment = "NSEFO" };
            // As a segment's update queue hands them on, the first node still links to the second.
            first.link = second;

            // The raw-byte node gives no datagram that counts: the two packets received below both
            // come from the LTPData nodes.
            Broadcast.SendPacket(new MyLinkList(new byte[] { 1, 2, 3 }));
            // The test expects exactly one datagram per SendPacket call, in call order, even
            // though first still links to second.
            Broadcast.SendPacket(first);
            var got = Feed.Receive(1);
            Broadcast.SendPacket(second);
            got.AddRange(Feed.Receive(1));

            Assert.Equal(2, got.Count);
            Feed.Update(got[0], "NSEFO", 1001, 123.45m);
            // The sLastUpdate time is carried through unchanged.
            Assert.Equal("10:15:00", got[0].GetstrValue("sLastUpdate"));
            Feed.Update(got[1], "NSEFO", 1002, 7m);
        }

        [Fact]
        public void EveryUpdateOfFourBusySegmentsIsRelayedOnce()
        {
            // Each decoder appends while its sender takes the last update, and the four senders
            // hand on to Broadcast at once; a queue that loses or strands a node falls short.
            string[] segments = { "BSEEQ", "BSEFO", "BSECD", "BSECOM" };
            // Each packet holds ten records with tokens 500000 to 500009, so 200 sends give 2000
            // records per segment and 8000 in all.
            byte[] packet = BseTests.Packet2020(Enumerable.Range(0, 10).Select(i => BseTests.Record2020(500000 + i, 1000 + i, 1)).ToArray());
            Feed.Receive(0, 100);
            List<LTPBroadCastReader> readers = new List<LTPBroadCastReader>();
            foreach (string segment in segments)
            {
                int port;
                readers.Add(Feed.Start(segment, out port));
                // port is declared inside the loop, so each thread captures its own reader's port
                // rather than the last one.
                new Thread(() =>
                {
                    using (UdpClient sender = new UdpClient())
                    {
                        // The 4 ms pause spreads the 200 sends over roughly a second, keeping each
                        // decoder busy while the others run.
                        for (int n = 0; n < 200; n++) { sender.Send(packet, packet.Length, "127.0.0.1", port); Thread.Sleep(4); }
                    }
                }).Start();
            }

            var got = Feed.Receive(8000, 1000);
            // Readers are stopped only after collection, so none is closed while its packets are
            // still in flight.
            readers.ForEach(r => r.Stop());

            foreach (string segment in segments)
            {
                Assert.Equal(2000, got.Count(p => p.GetstrValue("sSegment") == segment));
            }
        }

        [Fact]
        public void RecordingHoldsBsePacketsWithALengthPrefixAndOthersAsTheyCameOnceStopped()
        {
            string old = Environment.CurrentDirectory;
            string dir = Path.Combine(Path.GetTempPath(), "ltp-rec-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // Recordings are written to the current directory, which is shared by the whole
            // process, so it is switched to a temporary one and restored in finally.
            Directory.SetCurrentDirectory(dir);
            Variables.sCreateFile = "Y";
            try
            {
                int bsePort, nsePort;
                LTPBroadCastReader bse = Feed.Start("BSEEQ", out bsePort);
                LTPBroadCastReader nse = Feed.Start("NSEFO", out nsePort);
                Feed.Send(bsePort, new byte[] { 1, 2, 3 }, new byte[] { 4, 5 });
                Feed.Send(nsePort, new byte[] { 6, 7 });
                // The files are read only after both readers have stopped, when the recordings are
                // expected to be complete.
                bse.Stop();
                nse.Stop();

                // Each BSE datagram is written after its length in five ASCII digits, 3 as "00003"
                // and 2 as "00002"; the NSEFO datagram is written bare.
                Assert.Equal(Feed.Concat(Encoding.ASCII.GetBytes("00003"), new byte[] { 1, 2, 3 }, Encoding.ASCII.GetBytes("00002"), new byte[] { 4, 5 }),
                    File.ReadAllBytes(Path.Combine(dir, "BSEEQ.dat")));
                Assert.Equal(new byte[] { 6, 7 }, File.ReadAllBytes(Path.Combine(dir, "NSEFO.dat")));
            }
            finally
            {
                Variables.sCreateFile = "N";
                Directory.SetCurrentDirectory(old);
            }
        }

        [Fact]
        public void StopEndsAnNseComReaderWithoutRelayingItsLastPacketAgain()
        {
            byte[] packet = Feed.NsePacket(0, Feed.NseMessage(7202, 492, 1).Ticker(0, 26, 501, 650000000, 1));
            Feed.Receive(0, 100);
            int port;
            LTPBroadCastReader reader = Feed.Start("NSECOM", out port);
            Feed.Send(port, packet);
            // A single datagram here confirms the reader is relaying before it is stopped.
            Assert.Single(Feed.Receive(1));

            reader.Stop();
            Feed.Send(port, packet);

            // Getting nothing within 1000 ms shows that after Stop neither the new packet nor a
            // repeat of the previous one is relayed.
            Assert.Empty(Feed.Receive(0, 1000));
        }
    }
}
