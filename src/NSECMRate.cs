/*
 * Turns queued NSE cash-market packets into LTPData updates and relays them. BcastDataProcess
 * drains the packet queue at Variables.NSECMFront, splits each packet into its one or two
 * messages, decompresses them, and decodes records with transaction codes 7208, 7207 and 7202.
 * Each record goes through CreateLTPUpdateNode onto the update queue (NSECMUpdateFront/Rear). That
 * method starts a SendUpdates thread when none is running, and the thread hands nodes to
 * Broadcast.SendPacket until the queue is empty. The static sync lock guards the update queue and
 * the bSendRunning flag together.
 */
using System;
using System.Text;
using System.Threading;
using System.Net;
using System.Runtime.InteropServices;

namespace LTP
{
    /// <summary>
    /// Decodes NSE cash market broadcast packets: one or two LZO-compressed messages each, whose
    /// market-by-price (7208), index (7207) and ticker (7202) records become price updates. The
    /// packet layouts are in NSECM.cs; they are read with NSEFORate.RawDeserialize.
    /// </summary>
    public class NSECMRate
    {
        Thread _SendThread;
        /// <summary>
        /// True from when CreateLTPUpdateNode starts a sender until SendUpdates finds the update
        /// queue empty. Both change it only inside sync, so at most one sender drains the queue at
        /// a time.
        /// </summary>
        volatile bool bSendRunning = false;
        /// <summary>
        /// Static, so every NSECMRate instance shares this lock, matching the single static update
        /// queue in Variables.
        /// </summary>
        static readonly Object sync = new Object();
        /// <summary>
        /// Incremented once for each record that BcastDataProcess queues.
        /// </summary>
        long nTotalRecords = 0;

        /// <summary>
        /// Takes one node at a time under the lock and sends it outside the lock, so decoding can
        /// keep appending while a send is in progress.
        /// </summary>
        private void SendUpdates()
        {
            MyLinkList node = null;
            while (true)
            {
                lock (sync)
                {
                    // CreateLTPUpdateNode appends under the same lock, so a node comes either before
                    // this check and is sent here, or after it and starts a new thread.
                    if (Variables.NSECMUpdateFront == null) { bSendRunning = false; break; }
                    node = Variables.NSECMUpdateFront;
                    Variables.NSECMUpdateFront = Variables.NSECMUpdateFront.link;
                }
                try
                {
                    // MyLinkList.GetBytes writes this into the relayed datagram as sSegment=NSEEQ.
                    node.sSegment = "NSEEQ";
                    Broadcast.SendPacket(node);
                }
                catch (Exception ex)
                {
                    // A failed send is logged and only that update is lost; the loop goes on to
                    // the next node.
                    LogWriter.WriteLog(this, ex);
                }
            }
        }

        /// <summary>
        /// Each packet's cCompData holds one or two messages, each prefixed by a 2-byte big-endian
        /// length. nMovetrack is the offset of the current prefix.
        /// </summary>
        public void BcastDataProcess()
        {
            // The code treats LastTradeTime as seconds after this date, so 3600 is formatted as
            // 01:00:00.
            DateTime dt = new DateTime(1980, 1, 1);
            byte[] cComp = null;
            byte[] cCompIp = null;
            int nMovetrack = 0;
            short nOutBytes = 0;
            LZOCompressor LZO;
            short nPacketsPerMessage = 0;
            short nTransCode = 0;
            try
            {
                LZO = new LZOCompressor();
                while (Variables.NSECMFront != null)
                {
                    // When decoding lags reception by more than 10000 packets, everything queued
                    // is discarded and the counters are made equal. For example, Receive 25000 and
                    // Process 14999 differ by 10001, so the queue is dropped.
                    if ((Variables.NSECMReceive - Variables.NSECMProcess) > 10000)
                    {
                        Variables.NSECMFront = null;
                        Variables.NSECMProcess = Variables.NSECMReceive;
                        return;
                    }
                    MyLinkList node = Variables.NSECMFront;
                    // The packet is counted as processed before decoding, so packets skipped by
                    // the checks below still count against the backlog.
                    Variables.NSECMProcess = (Variables.NSECMProcess + 1);
                    Variables.NSECMFront = Variables.NSECMFront.link;

                    NSECM_BCAST_PACKET bcastPacket = NSEFORate.RawDeserialize<NSECM_BCAST_PACKET>(node.data);
                    // Multi-byte fields arrive big-endian, hence NetworkToHostOrder on each.
                    // Packets claiming any count other than 1 or 2 are skipped.
                    nPacketsPerMessage = IPAddress.NetworkToHostOrder(bcastPacket.NoOfPacket);
                    if (nPacketsPerMessage < 1 || nPacketsPerMessage > 2) continue;

                    nMovetrack = 0;
                    for (int i = 0; i < nPacketsPerMessage; i++)
                    {
                        // This is the compressed length of the message; its bytes start two bytes
                        // further on.
                        nOutBytes = IPAddress.NetworkToHostOrder(BitConverter.ToInt16(bcastPacket.cCompData, nMovetrack));
                        if (nOutBytes != 0)
                        {
                            cCompIp = new byte[nOutBytes];
                            Buffer.BlockCopy(bcastPacket.cCompData, (nMovetrack + 2), cCompIp, 0, nOutBytes);
                            cComp = LZO.Decompress(cCompIp);
                        }
                        else
                        {
                            // A length of 0: the rest of the packet is not compressed, and no
                            // message follows it.
                            cComp = new byte[bcastPacket.cCompData.Length - nMovetrack - 2];
                            Buffer.BlockCopy(bcastPacket.cCompData, (nMovetrack + 2), cComp, 0, cComp.Length);
                            // Setting i to 2 ends the loop even when the packet announced two
                            // messages.
                            i = 2;
                        }

                        NSECM_BCAST_HEAD head = NSEFORate.RawDeserialize<NSECM_BCAST_HEAD>(cComp);
                        nTransCode = IPAddress.NetworkToHostOrder(head.TransCode);
                        // Only messages whose ErrorCode is 0 are decoded. Each branch also
                        // requires the buffer to be at least the struct's size before
                        // RawDeserialize reads it.
                        if (IPAddress.NetworkToHostOrder(head.ErrorCode) == 0)
                        {
                            if (nTransCode == 7208 && cComp.Length >= Marshal.SizeOf(typeof(NSECM_BCAST_ONLY_MBP4)))
                            {
                                NSECM_BCAST_ONLY_MBP4 ltpData = NSEFORate.RawDeserialize<NSECM_BCAST_ONLY_MBP4>(cComp);
                                // Stops at whichever is smaller, the announced NoOfRecord or the
                                // array length, so a count larger than the struct holds is cut
                                // off.
                                for (int j = 0; j < IPAddress.NetworkToHostOrder(ltpData.NoOfRecord) && j < ltpData.data.Length; j++)
                                {
                                    LTPData ltp = new LTPData();
                                    // Prices are integers divided by 100: 123450 becomes 1234.50.
                                    ltp.nLtp = ((decimal)IPAddress.NetworkToHostOrder(ltpData.data[j].LastTradedPrice) / 100);
                                    ltp.nToken = IPAddress.NetworkToHostOrder(ltpData.data[j].Token);
                                    ltp.nTotalTradedVolume = IPAddress.NetworkToHostOrder(ltpData.data[j].VolumeTradedToday);
                                    // The traded value is derived, not read: a price of 1234.50
                                    // with a volume of 10 gives 12345.00.
                                    ltp.nTotalTradedValue = ltp.nLtp * ltp.nTotalTradedVolume;
                                    ltp.sLastUpdate = dt.AddSeconds(IPAddress.NetworkToHostOrder(ltpData.data[j].LastTradeTime)).ToString("HH:mm:ss");
                                    ltp.nDayClose = ((decimal)IPAddress.NetworkToHostOrder(ltpData.data[j].ClosingPrice) / 100);
                                    ltp.nDayOpen = ((decimal)IPAddress.NetworkToHostOrder(ltpData.data[j].OpenPrice) / 100);
                                    ltp.nDayHigh = ((decimal)IPAddress.NetworkToHostOrder(ltpData.data[j].HighPrice) / 100);
                                    ltp.nDayLow = ((decimal)IPAddress.NetworkToHostOrder(ltpData.data[j].LowPrice) / 100);
                                    ltp.sIndex = string.Empty;
                                    CreateLTPUpdateNode(ltp);
                                    nTotalRecords++;
                                }
                            }
                            else if (nTransCode == 7207 && cComp.Length >= Marshal.SizeOf(typeof(NSECM_BCAST_INDICES)))
                            {
                                NSECM_BCAST_INDICES ltpData = NSEFORate.RawDeserialize<NSECM_BCAST_INDICES>(cComp);
                                for (int j = 0; j < IPAddress.NetworkToHostOrder(ltpData.NoOfRecord) && j < ltpData.IndexData.Length; j++)
                                {
                                    LTPData ltp = new LTPData();
                                    ltp.nLtp = ((decimal)IPAddress.NetworkToHostOrder(ltpData.IndexData[j].IndexValue) / 100);
                                    // Index records carry no token, so every index update goes out
                                    // with token 0 and is told apart by sIndex.
                                    ltp.nToken = 0;
                                    ltp.sLastUpdate = "";
                                    ltp.sIndex = Encoding.ASCII.GetString(ltpData.IndexData[j].IndexName).Trim();
                                    // The percent change is divided by 100: 125 becomes 1.25.
                                    ltp.nIndexPerChange = ((decimal)IPAddress.NetworkToHostOrder(ltpData.IndexData[j].PercentChange) / 100.00M);
                                    CreateLTPUpdateNode(ltp);
                                    nTotalRecords++;
                                }
                            }
                            else if (nTransCode == 7202 && cComp.Length >= Marshal.SizeOf(typeof(NSECM_BCAST_TICKER4)))
                            {
                                NSECM_BCAST_TICKER4 ltpData = NSEFORate.RawDeserialize<NSECM_BCAST_TICKER4>(cComp);
                                for (int j = 0; j < IPAddress.NetworkToHostOrder(ltpData.NoOfRecord) && j < ltpData.TickerData.Length; j++)
                                {
                                    LTPData ltp = new LTPData();
                                    ltp.nLtp = ((decimal)IPAddress.NetworkToHostOrder(ltpData.TickerData[j].FillPrice) / 100);
                                    ltp.nToken = IPAddress.NetworkToHostOrder(ltpData.TickerData[j].TokenNo);
                                    ltp.nTotalTradedVolume = IPAddress.NetworkToHostOrder(ltpData.TickerData[j].FillVolume);
                                    ltp.nTotalTradedValue = ltp.nLtp * ltp.nTotalTradedVolume;
                                    // Ticker records are stamped with the local clock at decode
                                    // time, not with a time from the packet.
                                    ltp.sLastUpdate = DateTime.Now.ToString("HH:mm:ss");
                                    ltp.sIndex = string.Empty;
                                    CreateLTPUpdateNode(ltp);
                                    nTotalRecords++;
                                }
                            }
                        }
                        // Moves to the second message's length prefix: a first message of 300
                        // compressed bytes puts it at offset 302. nMovetrack is reset for each
                        // packet.
                        if (nPacketsPerMessage > 1) { nMovetrack = nMovetrack + nOutBytes + 2; }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception abandons the rest of this call; nodes not yet taken stay in
                // NSECMFront.
                LogWriter.WriteLog(this, ex);
            }
            finally
            {
                // The flag is cleared however the method ends, whether the queue drained, the
                // backlog was dropped or an exception occurred.
                Variables.bNSECMRunning = false;
            }
        }

        /// <summary>
        /// Appending and the check for a running sender share one lock, so SendUpdates cannot stop
        /// between them and leave a node unsent.
        /// </summary>
        private void CreateLTPUpdateNode(LTPData ltp)
        {
            MyLinkList node = new MyLinkList(ltp);
            lock (sync)
            {
                // An empty queue gets both ends set to the new node; otherwise the old tail links
                // to it.
                if (Variables.NSECMUpdateFront == null)
                {
                    Variables.NSECMUpdateFront = node;
                    Variables.NSECMUpdateRear = Variables.NSECMUpdateFront;
                }
                else
                {
                    Variables.NSECMUpdateRear.link = node;
                    Variables.NSECMUpdateRear = node;
                }
                if (bSendRunning == false)
                {
                    _SendThread = new Thread(new ThreadStart(SendUpdates));
                    bSendRunning = true;
                    _SendThread.Start();
                }
            }
        }
    }
}
