/*
 * Turns queued NSEFO binary broadcast packets into LTPData records and sends them through
 * Broadcast.SendPacket on a background thread. BcastDataProcess drains Variables.NSEFOFront, drops
 * the whole backlog once it falls more than 10000 packets behind, LZO-decompresses or copies up to
 * two sub-packets per packet, and maps transaction codes 7208, 7207 and 7202 onto
 * NSEFO_BCAST_ONLY_MBP, NSEFO_BCAST_INDICES and NSEFO_BCAST_TICKER. Each record goes to
 * CreateLTPUpdateNode, which appends to NSEFOUpdateFront/NSEFOUpdateRear under a static lock and
 * starts SendUpdates when no sender runs; SendUpdates sends until the queue is empty and exits.
 */
using System;
using System.Text;
using System.Threading;
using System.Net.Sockets;
using System.Net;
using System.Runtime.InteropServices;

namespace LTP
{
    public class NSEFORate
    {
        Thread _SendThread;
        /// <summary>
        /// Set before Start and cleared by SendUpdates under sync when the queue empties, keeping
        /// one sender per instance.
        /// </summary>
        volatile bool bSendRunning = false;
        /// <summary>
        /// Static lock shared by all instances over the NSEFOUpdateFront/NSEFOUpdateRear queue.
        /// </summary>
        static readonly Object sync = new Object();
        long nTotalRecords = 0;

        /// <summary>
        /// Removes one node under sync, then tags it "NSEFO" and sends it outside the lock; a send
        /// that throws is logged and the loop continues with the next node.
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
                    if (Variables.NSEFOUpdateFront == null) { bSendRunning = false; break; }
                    node = Variables.NSEFOUpdateFront;
                    Variables.NSEFOUpdateFront = Variables.NSEFOUpdateFront.link;
                }
                try
                {
                    node.sSegment = "NSEFO";
                    Broadcast.SendPacket(node);
                }
                catch (Exception ex)
                {
                    LogWriter.WriteLog(this, ex);
                }
            }
        }

        /// <summary>
        /// Structures are read with the generic RawDeserialize, which throws on a null or short
        /// buffer instead of returning null, so a short packet or decompressed block ends the whole
        /// pass through the outer catch with later nodes left queued. The finally clears
        /// bNSEFORunning on every exit, the backlog return included.
        /// </summary>
        public void BcastDataProcess()
        {
            // LastTradeTime is counted in seconds from this midnight epoch and only the time of
            // day is printed, so 90061 seconds gives "01:01:01".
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
                while (Variables.NSEFOFront != null)
                {
                    // Backlog cut-off: with NSEFOReceive at 25000 and NSEFOProcess at 14000 the
                    // gap is 11000, so the queue is dropped, NSEFOProcess is set to 25000 to close
                    // the gap, and the method returns.
                    if ((Variables.NSEFOReceive - Variables.NSEFOProcess) > 10000)
                    {
                        Variables.NSEFOFront = null;
                        Variables.NSEFOProcess = Variables.NSEFOReceive;
                        return;
                    }
                    MyLinkList node = Variables.NSEFOFront;
                    Variables.NSEFOProcess = (Variables.NSEFOProcess + 1);
                    Variables.NSEFOFront = Variables.NSEFOFront.link;

                    NSEFO_BCAST_PACKET bcastPacket = RawDeserialize<NSEFO_BCAST_PACKET>(node.data);
                    {
                        nPacketsPerMessage = IPAddress.NetworkToHostOrder(bcastPacket.NoOfPacket);
                        if (nPacketsPerMessage >= 1 && nPacketsPerMessage <= 2)
                        {
                            #region With Compression
                            nMovetrack = 0;
                            // Sub-packets lie back to back in cCompData as a two-byte big-endian
                            // length and its bytes; after a length of 300 the next length is read
                            // at offset 302.
                            for (int i = 0; i < nPacketsPerMessage; i++)
                            {
                                cComp = null;
                                        nOutBytes = IPAddress.NetworkToHostOrder(BitConverter.ToInt16(bcastPacket.cCompData, nMovetrack));
                                        // A zero length marks the rest of cCompData after the
                                        // prefix as already uncompressed; it is copied as is and i
                                        // is set to 2 so the loop stops after this block.
                                        if (nOutBytes != 0)
                                        {
                                            cCompIp = new byte[nOutBytes];
                                            Buffer.BlockCopy(bcastPacket.cCompData, (nMovetrack + 2), cCompIp, 0, nOutBytes);
                                            //Decompress the data
                                            cComp = LZO.Decompress(cCompIp);
                                        }
                                        else
                                        {
                                            cComp = new byte[bcastPacket.cCompData.Length - nMovetrack - 2];
                                            Buffer.BlockCopy(bcastPacket.cCompData, (nMovetrack + 2), cComp, 0, cComp.Length);
                                        i = 2;
                                        }

                                        {
                                        // Every block is first read as NSEFO_BCAST_HEAD; only
                                        // error code 0 is mapped, and each branch checks the block
                                        // is long enough for its structure before rereading it
                                        // from offset 0.
                                        NSEFO_BCAST_HEAD head = RawDeserialize<NSEFO_BCAST_HEAD>(cComp);
                                        nTransCode = IPAddress.NetworkToHostOrder(head.TransCode);
                                            if (IPAddress.NetworkToHostOrder(head.ErrorCode) == 0)
                                            {
                                                if (nTransCode == 7208 && cComp.Length >= Marshal.SizeOf(typeof(NSEFO_BCAST_ONLY_MBP)))
                                                {
                                                    NSEFO_BCAST_ONLY_MBP ltpData = RawDeserialize<NSEFO_BCAST_ONLY_MBP>(cComp);
                                                    {
                                                        // The loop stops at the smaller of NoOfRecord and
                                                        // the fixed array length, so an oversized count
                                                        // cannot index past data.
                                                        for (int j = 0; j < IPAddress.NetworkToHostOrder(ltpData.NoOfRecord) && j < ltpData.data.Length; j++)
                                                        {
                                                            LTPData ltp = new LTPData();
                                                            // Prices are in hundredths: 150025 becomes 1500.25,
                                                            // and with a volume of 50 the traded value is
                                                            // 75012.50.
                                                            ltp.nLtp = ((decimal)IPAddress.NetworkToHostOrder(ltpData.data[j].LastTradedPrice) / 100);
                                                            ltp.nToken = IPAddress.NetworkToHostOrder(ltpData.data[j].Token);
                                                            ltp.nTotalTradedVolume = IPAddress.NetworkToHostOrder(ltpData.data[j].VolumeTradedToday);
                                                            ltp.nTotalTradedValue = ltp.nLtp * ltp.nTotalTradedVolume;
                                                            ltp.sLastUpdate = dt.AddSeconds(IPAddress.NetworkToHostOrder(ltpData.data[j].LastTradeTime)).ToString("HH:mm:ss");
                                                            ltp.nDayClose = ((decimal)IPAddress.NetworkToHostOrder(ltpData.data[j].ClosingPrice) / 100);
                                                            ltp.nDayOpen = ((decimal)IPAddress.NetworkToHostOrder(ltpData.data[j].OpenPrice) / 100);
                                                            ltp.nDayHigh = ((decimal)IPAddress.NetworkToHostOrder(ltpData.data[j].HighPrice) / 100);
                                                            ltp.nDayLow = ((decimal)IPAddress.NetworkToHostOrder(ltpData.data[j].LowPrice) / 100);
                                                            ltp.nOpenintrest = 0.00M;
                                                                CreateLTPUpdateNode(ltp);
                                                                nTotalRecords++;
                                                    }
                                                    }
                                                }
                                                else if (nTransCode == 7207 && cComp.Length >= Marshal.SizeOf(typeof(NSEFO_BCAST_INDICES)))
                                                {
                                                    NSEFO_BCAST_INDICES ltpData = RawDeserialize<NSEFO_BCAST_INDICES>(cComp);
                                                    {
                                                        for (int j = 0; j < IPAddress.NetworkToHostOrder(ltpData.NoOfRecord) && j < ltpData.IndexData.Length; j++)
                                                        {
                                                            LTPData ltp = new LTPData();
                                                            // Index records carry no token or volume; sIndex is
                                                            // the ASCII IndexName with surrounding whitespace
                                                            // trimmed, and a PercentChange of 125 becomes 1.25.
                                                            ltp.nLtp = ((decimal)IPAddress.NetworkToHostOrder(ltpData.IndexData[j].IndexValue) / 100);
                                                            ltp.nToken = 0;
                                                            ltp.nTotalTradedValue = 0M;
                                                            ltp.nTotalTradedVolume = 0M;
                                                            ltp.sLastUpdate = "";
                                                            ltp.sIndex = Encoding.ASCII.GetString(ltpData.IndexData[j].IndexName).Trim();
                                                            ltp.nIndexPerChange = ((decimal)IPAddress.NetworkToHostOrder(ltpData.IndexData[j].PercentChange) / 100.00M);
                                                                CreateLTPUpdateNode(ltp);
                                                                nTotalRecords++;
                                                        }
                                                    }
                                                }
                                                else if (nTransCode == 7202 && cComp.Length >= Marshal.SizeOf(typeof(NSEFO_BCAST_TICKER)))
                                                {
                                                    NSEFO_BCAST_TICKER ltpData = RawDeserialize<NSEFO_BCAST_TICKER>(cComp);
                                                    {
                                                        for (int j = 0; j < IPAddress.NetworkToHostOrder(ltpData.NoOfRecord) && j < ltpData.TickerData.Length; j++)
                                                        {
                                                            LTPData ltp = new LTPData();
                                                            // Ticker records use the fill price and fill volume,
                                                            // the local clock for the time, and OpenInterest
                                                            // divided by 100.
                                                            ltp.nLtp = ((decimal)IPAddress.NetworkToHostOrder(ltpData.TickerData[j].FillPrice) / 100);
                                                            ltp.nToken = IPAddress.NetworkToHostOrder(ltpData.TickerData[j].TokenNo);
                                                            ltp.nTotalTradedVolume = IPAddress.NetworkToHostOrder(ltpData.TickerData[j].FillVolume);
                                                            ltp.nTotalTradedValue = ltp.nLtp * ltp.nTotalTradedVolume;
                                                            ltp.sLastUpdate = DateTime.Now.ToString("HH:mm:ss");
                                                            ltp.nDayClose = 0.00M;
                                                            ltp.nDayOpen = 0.00M;
                                                            ltp.nDayHigh = 0.00M;
                                                            ltp.nDayLow = 0.00M;
                                                            ltp.nOpenintrest = ((decimal)IPAddress.NetworkToHostOrder(ltpData.TickerData[j].OpenInterest) / 100);
                                                            ltp.sIndex = string.Empty;
                                                                CreateLTPUpdateNode(ltp);
                                                                nTotalRecords++;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                // Moves past this block's prefix and bytes only when two packets
                                // are declared; after a zero length it adds just 2, which no
                                // longer matters because the loop is ending.
                                if (nPacketsPerMessage > 1) { nMovetrack = nMovetrack + nOutBytes + 2; }
                            }
                            #endregion
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLog(this, ex);
            }
            finally
            {
                Variables.bNSEFORunning = false;
            }
        }

        /// <summary>
        /// Appends one update under sync and starts a sender when none runs. An empty queue may
        /// leave Rear on an already-sent node, so both ends are set to the new node. A failure
        /// while creating or starting the thread is logged here instead of reaching the decode
        /// loop.
        /// </summary>
        private void CreateLTPUpdateNode(LTPData ltp)
        {
            MyLinkList node = new MyLinkList(ltp);
            lock (sync)
            {
                if (Variables.NSEFOUpdateFront == null)
                {
                    Variables.NSEFOUpdateFront = node;
                    Variables.NSEFOUpdateRear = Variables.NSEFOUpdateFront;
                }
                else
                {
                    Variables.NSEFOUpdateRear.link = node;
                    Variables.NSEFOUpdateRear = node;
                }
                if (bSendRunning == false)
                {
                    try
                    {
                        _SendThread = null;
                        GC.Collect();
                        _SendThread = new Thread(new ThreadStart(SendUpdates));
                        bSendRunning = true;
                        _SendThread.Start();
                    }
                    catch (Exception ex)
                    { LogWriter.WriteLog(this, ex); }
                }
            }
        }

        #region Marshal
        /// <summary>
        /// Copies Marshal.SizeOf(anyType) bytes from position through unmanaged memory into a new
        /// structure, returning null after logging when the array is too short or a step throws.
        /// </summary>
        static object RawDeserialize(byte[] rawData, int position, Type anyType)
        {
            object obj = null;
            try
            {
                int rawsize = Marshal.SizeOf(anyType);
                if (rawsize > rawData.Length) { return null; }
                IntPtr buffer = Marshal.AllocHGlobal(rawsize);
                Marshal.Copy(rawData, position, buffer, rawsize);
                obj = Marshal.PtrToStructure(buffer, anyType);
                Marshal.FreeHGlobal(buffer);
            }
            catch (Exception ex)
            {
                LogWriter.WriteLog(ex);
            }
            return obj;
        }

        /// <summary>
        /// Pins the array so the garbage collector cannot move it while PtrToStructure reads T from
        /// its first byte, then releases the pin. A null array or one shorter than T throws
        /// ArgumentException naming T.
        /// </summary>
        public static T RawDeserialize<T>(byte[] bytes) where T : struct
        {
            if (bytes == null || bytes.Length < Marshal.SizeOf(typeof(T)))
            {
                throw new ArgumentException("Buffer is shorter than " + typeof(T).Name + ".", "bytes");
            }
            GCHandle gch = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            T type = (T)Marshal.PtrToStructure(gch.AddrOfPinnedObject(), typeof(T));
            gch.Free();
            return type;
        }

        #endregion
    }
}
