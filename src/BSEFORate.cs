/*
 * Turns BSEFO broadcast packets into LTP updates and hands them to Broadcast under the segment tag
 * BSEFO. BcastDataProcess drains Variables.BSEFOFront and decodes each big-endian message type.
 * Records from types 2023 and 2020 are queued through PACKET2023 with no token or price check.
 * Index packets of types 1947/1948 and 2011/2012 are parsed here into one update per index record.
 * CreateLTPUpdateNode appends under a static lock and starts a SendUpdates thread when none runs,
 * and that thread passes nodes to Broadcast.SendPacket until the queue empties. bBSEFORunning is
 * cleared when the packet loop ends, normally or by an exception.
 */
using System;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace LTP
{
    /// <summary>
     /// Class To Process BSEFO Data
     /// </summary>
    public class BSEFORate
    {
        #region Variables
        /// <summary>
        /// Replaced by each new sender; a run ends once BSEFOUpdateFront is null.
        /// </summary>
        private Thread _SendThread = null;
        /// <summary>
        /// Set before a sender starts and cleared on an empty queue, both under sync, so one
        /// SendUpdates loop runs at a time.
        /// </summary>
        private volatile bool bSendRunning = false;
        /// <summary>
        /// Static, so all instances share one lock over the static BSEFOUpdate queue.
        /// </summary>
        private static readonly Object sync = new Object();
        long nTotalRecords = 0;
        #endregion

        #region Ltp Update Process
        /// <summary>
        /// Create New Thread For Send Update
        /// </summary>
        private void SendUpdates()
        {
            MyLinkList TempList = null;

            while (true)
            {
                lock (sync)
                {
                    // CreateLTPUpdateNode appends under the same lock, so a node comes either before
                    // this check and is sent here, or after it and starts a new thread.
                    if (Variables.BSEFOUpdateFront == null) { bSendRunning = false; break; }
                    TempList = Variables.BSEFOUpdateFront;
                    // Front moves on inside the lock and before sending, since
                    // Broadcast.SendPacket nulls the node's link and a later read would lose the
                    // rest of the queue.
                    Variables.BSEFOUpdateFront = Variables.BSEFOUpdateFront.link;
                }

                try
                {
                    // All nodes from this class, share or index, are tagged BSEFO.
                    TempList.sSegment = "BSEFO";
                    Broadcast.SendPacket(TempList);
                }
                catch (Exception ex) { LogWriter.WriteLog(this, ex); }
            }
        }

        /// <summary>
        /// Create LTp Update Node
        /// </summary>
        /// <param name="ltp"></param>
        private void CreateLTPUpdateNode(LTPData ltp)
        {
            MyLinkList TempList = new MyLinkList(ltp);
            lock (sync)
            {
                // An empty queue is judged by Front; a stale Rear is replaced together with it.
                if (Variables.BSEFOUpdateFront == null)
                {
                    Variables.BSEFOUpdateFront = TempList;
                    Variables.BSEFOUpdateRear = Variables.BSEFOUpdateFront;
                }
                else
                {
                    Variables.BSEFOUpdateRear.link = TempList;
                    Variables.BSEFOUpdateRear = TempList;
                }

                if (!bSendRunning)
                {
                    _SendThread = new Thread(SendUpdates);
                    // Setting the flag under the lock before Start stops a concurrent append from
                    // starting a second sender.
                    bSendRunning = true;
                    _SendThread.Start();
                }
            }
        }
        #endregion

        #region Broadcast Data Process BSE
        /// <summary>
        /// A. Take Packet From Queue
        /// B. Extract Required Data
        /// </summary>
        public void BcastDataProcess()
        {
            MyLinkList TempList = null;

            try
            {
                // Loops until the front is null; BSEFOProcess counts every dequeued packet,
                // including unhandled types.
                while (Variables.BSEFOFront != null)
                {
                    #region Get Data From Queue
                    TempList = Variables.BSEFOFront;
                    Variables.BSEFOProcess++;

                    Variables.BSEFOFront = Variables.BSEFOFront.link;
                    #endregion

                    // The first four bytes hold the type in network order; a shorter packet leaves
                    // null, the unboxing cast throws, and the catch ends the loop.
                    Int32 nMessageType = (Int32)RawDeserialize(TempList.data, 0, typeof(int));
                    nMessageType = IPAddress.NetworkToHostOrder(nMessageType);

                    #region F&O - BSEFO
                    // Two share types and two index-type pairs are handled; anything else is
                    // dropped uncounted.
                    if (nMessageType == 2023)
                    {
                        //1)create object for BSE Options packet 2023
                        PACKET2023 pk = new PACKET2023(TempList.data, 2023, "BSEFO");
                        LTPData[] tt = pk.Process2023();
                        if (tt != null)
                        {
                            for (int count = 0; count < tt.Length; count++)
                            {
                                // Unlike the other segments, no token or LTP check is made here,
                                // so a record with token 0 or LTP 0 is still sent.
                                CreateLTPUpdateNode(tt[count]);
                                nTotalRecords++;
                            }
                        }
                    }
                    else if (nMessageType == 2020)
                    {
                        //2)create object for BSE Options packet 2020
                        PACKET2023 pk = new PACKET2023(TempList.data, 2020, "BSEFO");
                        // Type 2020 reuses PACKET2023, built with code 2020 and read through
                        // Process2020.
                        LTPData[] tt = pk.Process2020();
                        if (tt != null)
                        {
                            for (int count = 0; count < tt.Length; count++)
                            {
                                CreateLTPUpdateNode(tt[count]);
                                nTotalRecords++;
                            }
                        }
                    }
                    else if (nMessageType == 1947 || nMessageType == 1948)
                    {
                        #region Index Broadcast
                        //Extract Data From The Packet
                        int n = 0;
                        byte[] arrbfr = null;
                        // Used only for its marshalled size, which is the length of one index
                        // record.
                        BSEFO_BCAST_INDEX theBcastData = new BSEFO_BCAST_INDEX();

                        //read header
                        BSEFO_BCAST_INDEX_HEADER Header = (BSEFO_BCAST_INDEX_HEADER)RawDeserialize(TempList.data, 0, typeof(BSEFO_BCAST_INDEX_HEADER));
                        // Records start right after the header, so n begins at the header's size.
                        n = Marshal.SizeOf(Header);

                        // The record count is big-endian and converted before it bounds the loop.
                        int nRecordCount = IPAddress.NetworkToHostOrder(Header.NoOfRecord);

                        // Runs to the header's count: once a record no longer fits in the packet,
                        // n stops advancing and every later iteration is skipped, so a count of 5
                        // with room for 3 records gives 3 updates.
                        for (int i = 0; i < nRecordCount; i++)
                        {
                            arrbfr = new byte[Marshal.SizeOf(theBcastData)];
                            if (TempList.data.Length - n >= arrbfr.Length)
                            {
                                if (n > 0)
                                {
                                    Buffer.BlockCopy(TempList.data, n, arrbfr, 0, arrbfr.Length);

                                    // The record is read from its own buffer at offset 0, so the
                                    // size check compares against exactly one record.
                                    theBcastData = (BSEFO_BCAST_INDEX)RawDeserialize(arrbfr, 0, typeof(BSEFO_BCAST_INDEX));
                                    LTPData pkt = new LTPData();
                                    // The value is divided by 100; e.g. 1980000 becomes 19800.
                                    pkt.nLtp = Convert.ToDecimal(IPAddress.NetworkToHostOrder(theBcastData.IndexValue)) / 100;
                                    // Index updates carry token 0 and their ID in sIndex.
                                    pkt.nToken = 0;
                                    pkt.nTotalTradedValue = 0;
                                    pkt.nTotalTradedVolume = 0;
                                    // ASCII decoding keeps all bytes of IndexID, padding included.
                                    pkt.sIndex = Encoding.ASCII.GetString(theBcastData.IndexID);
                                    // Percent change, paise kept; e.g. close 2000000 and value
                                    // 1980000 give 10000/2000000*(20000-19800) = 1, negated to
                                    // -1.00. A zero close leaves it at 0.
                                    if (IPAddress.NetworkToHostOrder(theBcastData.IndexClose) != 0)
                                    {
                                        pkt.nIndexPerChange = -1 * Math.Round((10000 / Convert.ToDecimal(IPAddress.NetworkToHostOrder(theBcastData.IndexClose)) * ((IPAddress.NetworkToHostOrder(theBcastData.IndexClose) / 100m) - (IPAddress.NetworkToHostOrder(theBcastData.IndexValue) / 100m))), 2);
                                    }
                                    pkt.sLastUpdate = String.Empty;
                                    CreateLTPUpdateNode(pkt);
                                    // Moves n to the next record only after this one is queued.
                                    n += arrbfr.Length;
                                    nTotalRecords++;
                                }
                            }
                        }
                        #endregion
                    }
                    else if (nMessageType == 2011 || nMessageType == 2012)
                    {
                        #region Index Broadcast
                        //Extract Data From The Packet
                        int n = 0;
                        byte[] arrbfr = null;
                        // Only its size is used, as the step between 2011 records.
                        BSEFO_BCAST_INDEX_2011 theBcastData = new BSEFO_BCAST_INDEX_2011();

                        //read header
                        BSEFO_BCAST_INDEX_HEADER_2011 Header = (BSEFO_BCAST_INDEX_HEADER_2011)RawDeserialize(TempList.data, 0, typeof(BSEFO_BCAST_INDEX_HEADER_2011));
                        // Same walk as 1947, but the 2011 header's size sets where the first
                        // record starts.
                        n = Marshal.SizeOf(Header);

                        // The count is converted from network order before the loop uses it.
                        int nRecordCount = IPAddress.NetworkToHostOrder(Header.NoOfRecord);

                        for (int i = 0; i < nRecordCount; i++)
                        {
                            arrbfr = new byte[Marshal.SizeOf(theBcastData)];
                            // A record that overruns the packet is skipped, and n then stays put
                            // for the remaining iterations.
                            if (TempList.data.Length - n >= arrbfr.Length)
                            {
                                if (n > 0)
                                {
                                    Buffer.BlockCopy(TempList.data, n, arrbfr, 0, arrbfr.Length);

                                    theBcastData = (BSEFO_BCAST_INDEX_2011)RawDeserialize(arrbfr, 0, typeof(BSEFO_BCAST_INDEX_2011));
                                    LTPData pkt = new LTPData();
                                    // E.g. 2505025 gives 25050.25.
                                    pkt.nLtp = Convert.ToDecimal(IPAddress.NetworkToHostOrder(theBcastData.IndexValue)) / 100;
                                    pkt.nToken = 0;
                                    pkt.nTotalTradedValue = 0;
                                    pkt.nTotalTradedVolume = 0;
                                    pkt.sIndex = Encoding.ASCII.GetString(theBcastData.IndexID);
                                    // Same formula as 1947: result is positive when the value is
                                    // above the close, and a zero close leaves it at 0.
                                    if (IPAddress.NetworkToHostOrder(theBcastData.IndexClose) != 0)
                                    {
                                        pkt.nIndexPerChange = -1 * Math.Round((10000 / Convert.ToDecimal(IPAddress.NetworkToHostOrder(theBcastData.IndexClose)) * ((IPAddress.NetworkToHostOrder(theBcastData.IndexClose) / 100m) - (IPAddress.NetworkToHostOrder(theBcastData.IndexValue) / 100m))), 2);
                                    }
                                    pkt.sLastUpdate = String.Empty;
                                    CreateLTPUpdateNode(pkt);
                                    // n advances one record size per queued record.
                                    n += arrbfr.Length;
                                    nTotalRecords++;
                                }
                            }
                        }
                        #endregion
                    }
                    #endregion
                }
            }
            catch (Exception ex) { LogWriter.WriteLog(this, ex); }
            finally { Variables.bBSEFORunning = false; }
        }

        /// <summary>
        /// A. Convert Byte[] To struct
        /// </summary>
        /// <param name="rawData"></param>
        /// <param name="anyType"></param>
        /// <returns></returns>
        private static object RawDeserialize(byte[] rawData, int position, Type anyType)
        {
            Object obj = null;

            try
            {
                int rawsize = Marshal.SizeOf(anyType);
                // A buffer shorter than the struct yields null, and any marshalling error is
                // logged and also yields null.
                if (rawsize > rawData.Length)
                {
                    return null;
                }
                // Unmanaged memory lets PtrToStructure apply the type's marshalled layout; it is
                // freed after the object is built.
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
        #endregion
    }
}
