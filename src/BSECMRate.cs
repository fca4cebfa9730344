/*
 * Turns BSE capital market broadcast packets into LTP updates and hands them to Broadcast under
 * the segment tag BSEEQ. BcastDataProcess dequeues packets from Variables.BSECMFront under the
 * internal sync lock and reads each big-endian message type. It turns types 2023 and 2020 into
 * share records through PACKET2023, and types 1947/1948 and 2011/2012 into index records that it
 * parses itself. Each accepted record goes through CreateLTPUpdateNode onto the BSECMUpdate queue,
 * which one SendUpdates thread at a time drains into Broadcast.SendPacket. One lock guards the
 * packet queue, the update queue and both running flags.
 */
using System;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace LTP
{
    /// <summary>
     /// Class To Process BSECM Data
     /// </summary>
    public class BSECMRate
    {
        #region Variables
        /// <summary>
        /// Replaced by each new sender thread; a SendUpdates run ends on its own once
        /// BSECMUpdateFront is null.
        /// </summary>
        private Thread _SendThread = null;
        /// <summary>
        /// Set before a sender starts and cleared when it finds the update queue empty, both under
        /// sync, so at most one sender runs at a time.
        /// </summary>
        private volatile bool bSendRunning = false;
        // Guards both the packet queue, which LTPBroadCastReader fills, and the update queue.
        internal static readonly Object sync = new Object();
        /// <summary>
        /// Counts each share record examined, passed or filtered out, and each index record queued.
        /// </summary>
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
                    if (Variables.BSECMUpdateFront == null) { bSendRunning = false; break; }
                    TempList = Variables.BSECMUpdateFront;
                    // The front moves on inside the lock and before sending, since
                    // Broadcast.SendPacket nulls the node's link; reading it afterwards would drop
                    // the rest of the queue.
                    Variables.BSECMUpdateFront = Variables.BSECMUpdateFront.link;
                }

                try
                {
                    // Share and index records alike leave tagged BSEEQ, the same string given to
                    // PACKET2023 below.
                    TempList.sSegment = "BSEEQ";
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
                // An empty queue is judged by Front alone; Rear may still point at a node already
                // sent, so both ends are reset here.
                if (Variables.BSECMUpdateFront == null)
                {
                    Variables.BSECMUpdateFront = TempList;
                    Variables.BSECMUpdateRear = Variables.BSECMUpdateFront;
                }
                else
                {
                    Variables.BSECMUpdateRear.link = TempList;
                    Variables.BSECMUpdateRear = TempList;
                }

                if (!bSendRunning)
                {
                    _SendThread = new Thread(SendUpdates);
                    // Setting the flag under the lock before Start keeps a concurrent append from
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
                while (true)
                {
                    #region Get Data From Queue
                    lock (sync)
                    {
                        // The reader is not joined to this thread and appends under the same lock:
                        // a packet comes either before this check and is read here, or after the
                        // flag is cleared and starts a new thread.
                        if (Variables.BSECMFront == null) { Variables.bBSECMRunning = false; break; }
                        TempList = Variables.BSECMFront;

                        // Counts every dequeued packet, including those whose type matches no
                        // branch below.
                        Variables.BSECMProcess++;
                        Variables.BSECMFront = Variables.BSECMFront.link;
                    }
                    #endregion
    
                    // The first four bytes are the type in network order. A packet shorter than
                    // that makes RawDeserialize return null, the unboxing cast throws, and the
                    // catch ends this thread.
                    Int32 nMessageType = (Int32)RawDeserialize(TempList.data, 0, typeof(Int32));
                    nMessageType = IPAddress.NetworkToHostOrder(nMessageType);

                    #region Capital Market - BSE-BSE
                    // Share prices come from 2023 and 2020; indices from 1947/1948 and 2011/2012,
                    // each pair sharing one parser. Other types are skipped without counting.
                    if (nMessageType == 2023)
                    {
                        //1)create object for BSE packet 2023
                        PACKET2023 pk = new PACKET2023(TempList.data, 2023, "BSEEQ");
                        LTPData[] tt = pk.Process2023();
                        if (tt != null)
                        {
                            for (int count = 0; count < tt.Length; count++)
                            {
                                // Type 2023 records pass the same token/LTP filter as 2020.
                                if (tt[count].nToken > 0 && tt[count].nToken.ToString().Length == 6 && tt[count].nLtp > 0.00m)
                                { CreateLTPUpdateNode(tt[count]); }
                                nTotalRecords++;
                            }
                        }
                    }
                    else if (nMessageType == 2020)
                    {
                        //2)create object for BSE packet 2020
                        PACKET2023 pk = new PACKET2023(TempList.data, 2020, "BSEEQ");
                        // Type 2020 uses the same PACKET2023 class built with code 2020 and read
                        // through Process2020.
                        LTPData[] tt = pk.Process2020();
                        if (tt != null)
                        {
                            for (int count = 0; count < tt.Length; count++)
                            {
                                // This segment needs exactly six digits, unlike the up-to-eight
                                // rule elsewhere: token 500325 with LTP 10.50 is queued, while
                                // 12345 or 1234567 is dropped.
                                if (tt[count].nToken > 0 && tt[count].nToken.ToString().Length == 6 && tt[count].nLtp > 0.00m)
                                { CreateLTPUpdateNode(tt[count]); }
                                nTotalRecords++;
                            }
                        }
                    }
                    else if (nMessageType == 1947 || nMessageType == 1948)
                    {
                        #region Indices Broadcast
                        int n = 0;
                        byte[] arrbfr = null;
                        // Used only for Marshal.SizeOf, which gives the fixed length of one index
                        // record.
                        BSECM_BCAST_INDEX theBcastData = new BSECM_BCAST_INDEX();

                        //read header
                        BSECM_BCAST_INDEX_HEADER Header = (BSECM_BCAST_INDEX_HEADER)RawDeserialize(TempList.data, 0, typeof(BSECM_BCAST_INDEX_HEADER));
                        // n starts just past the header, where the first record begins, and
                        // advances one record size per parsed record.
                        n = Marshal.SizeOf(Header);

                        // The count arrives in network order, as in the 2011/2012 branch.
                        int nRecordCount = IPAddress.NetworkToHostOrder(Header.NoOfRecord);

                        // The loop runs to the header's count, not to the buffer's end: once a
                        // record no longer fits, n stops advancing and every later iteration is
                        // skipped. E.g. a count of 3 with room for 2 records gives 2 updates.
                        for (int i = 0; i < nRecordCount; i++)
                        {
                            arrbfr = new byte[Marshal.SizeOf(theBcastData)];
                            if (TempList.data.Length - n >= arrbfr.Length)
                            {
                                if (n > 0)
                                {
                                    Buffer.BlockCopy(TempList.data, n, arrbfr, 0, arrbfr.Length);
                                    // Each record is copied to its own buffer and read from offset
                                    // 0, so the size check in RawDeserialize compares against
                                    // exactly one record.
                                    theBcastData = (BSECM_BCAST_INDEX)RawDeserialize(arrbfr, 0, typeof(BSECM_BCAST_INDEX));
                                    LTPData pkt = new LTPData();
                                    // The big-endian value is divided by 100; e.g. 5050000 becomes
                                    // 50500.
                                    pkt.nLtp = Convert.ToDecimal(IPAddress.NetworkToHostOrder(theBcastData.IndexValue)) / 100;
                                    // Index records carry token 0 and their ID in sIndex; they go
                                    // straight to CreateLTPUpdateNode and skip the token filter
                                    // that share records face.
                                    pkt.nToken = 0;
                                    pkt.nTotalTradedValue = 0;
                                    pkt.nTotalTradedVolume = 0;
                                    // ASCII decoding keeps every byte of IndexID, so any padding
                                    // in the field stays in sIndex.
                                    pkt.sIndex = Encoding.ASCII.GetString(theBcastData.IndexID);
                                    // The difference keeps the paise. E.g. close 5000000 and value
                                    // 5050000 give 10000/5000000*(50000-50500) = -1, then negated
                                    // to 1.00 (%). A zero close leaves the change at 0.
                                    if (IPAddress.NetworkToHostOrder(theBcastData.IndexClose) != 0)
                                    {
                                        pkt.nIndexPerChange = -1 * Math.Round((10000 / Convert.ToDecimal(IPAddress.NetworkToHostOrder(theBcastData.IndexClose)) * ((IPAddress.NetworkToHostOrder(theBcastData.IndexClose) / 100m) - (IPAddress.NetworkToHostOrder(theBcastData.IndexValue) / 100m))), 2);
                                    }
                                    pkt.sLastUpdate = String.Empty;
                                    CreateLTPUpdateNode(pkt);
                                    // n advances only after a record is queued, which moves the
                                    // next iteration to the following record.
                                    n += arrbfr.Length;
                                    nTotalRecords++;
                                }
                            }
                        }
                        #endregion
                    }
                    else if (nMessageType == 2011 || nMessageType == 2012)
                    {
                        #region Indices Broadcast
                        int n = 0;
                        byte[] arrbfr = null;
                        BSECM_BCAST_INDEX_2011 theBcastData = new BSECM_BCAST_INDEX_2011();

                        //read header
                        BSECM_BCAST_INDEX_HEADER_2011 Header = (BSECM_BCAST_INDEX_HEADER_2011)RawDeserialize(TempList.data, 0, typeof(BSECM_BCAST_INDEX_HEADER_2011));
                        n = Marshal.SizeOf(Header);

                        // Same record walk as 1947, but with the 2011 header and record structs,
                        // whose sizes set where records start and how far n steps.
                        int nRecordCount = IPAddress.NetworkToHostOrder(Header.NoOfRecord);

                        for (int i = 0; i < nRecordCount; i++)
                        {
                            arrbfr = new byte[Marshal.SizeOf(theBcastData)];
                            if (TempList.data.Length - n >= arrbfr.Length)
                            {
                                if (n > 0)
                                {
                                    Buffer.BlockCopy(TempList.data, n, arrbfr, 0, arrbfr.Length);
                                    theBcastData = (BSECM_BCAST_INDEX_2011)RawDeserialize(arrbfr, 0, typeof(BSECM_BCAST_INDEX_2011));

                                    LTPData pkt = new LTPData();
                                    // E.g. a value of 1234567 gives an LTP of 12345.67.
                                    pkt.nLtp = Convert.ToDecimal(IPAddress.NetworkToHostOrder(theBcastData.IndexValue)) / 100;
                                    pkt.nToken = 0;
                                    pkt.nTotalTradedValue = 0;
                                    pkt.nTotalTradedVolume = 0;
                                    pkt.sIndex = Encoding.ASCII.GetString(theBcastData.IndexID);
                                    // Same percent change as 1947: close minus value, scaled by
                                    // 10000/close and negated, so it is positive when the index
                                    // rises. A zero close leaves it at 0.
                                    if (IPAddress.NetworkToHostOrder(theBcastData.IndexClose) != 0)
                                    {
                                        pkt.nIndexPerChange = -1 * Math.Round((10000 / Convert.ToDecimal(IPAddress.NetworkToHostOrder(theBcastData.IndexClose)) * ((IPAddress.NetworkToHostOrder(theBcastData.IndexClose) / 100m) - (IPAddress.NetworkToHostOrder(theBcastData.IndexValue) / 100m))), 2);
                                    }
                                    pkt.sLastUpdate = String.Empty;
                                    CreateLTPUpdateNode(pkt);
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
            catch (Exception ex)
            {
                // The failing packet was already dequeued, so it is not retried.
                LogWriter.WriteLog(this, ex);
                // A packet that throws ends this thread; the next packet starts another.
                lock (sync) { Variables.bBSECMRunning = false; }
            }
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
                // A buffer shorter than the struct yields null, and any marshalling error is
                // logged and yields null too.
                int rawsize = Marshal.SizeOf(anyType);
                if (rawsize > rawData.Length)
                {
                    return null;
                }
                // Unmanaged memory lets PtrToStructure use the type's marshalled layout; it is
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
