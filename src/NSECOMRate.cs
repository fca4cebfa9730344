/*
 * Drains the NSECOM input list of raw broadcast packets, unpacks one or two length-prefixed
 * messages from each, and turns market-by-price and ticker records into LTPData updates that a
 * separate thread sends on. BcastDataProcess marshals each node into NSECOM_BCAST_PACKET, walks
 * the messages in its 508-byte data block, LZO-decompresses them, and converts big-endian fields
 * with IPAddress.NetworkToHostOrder. Each record goes to CreateLTPUpdateNode, which appends it to
 * the NSECOMUpdateFront/Rear queue under the static sync lock and starts SendUpdates if no sender
 * is running. SendUpdates dequeues under the same lock, tags each node "NSECOM" and calls
 * Broadcast.SendPacket until the queue is empty.
 */
using System;
using System.Net;
using System.Threading;
using System.Runtime.InteropServices;
using System.Net.Sockets;

namespace LTP
{
    public class NSECOMRate
    {
        private Thread _SendThread;
        /// <summary>
        /// Set under sync just before a sender starts and cleared under sync by SendUpdates when
        /// the queue is empty, so this instance does not start a second sender while one is still
        /// draining.
        /// </summary>
        private volatile bool bSendRunning = false;
        /// <summary>
        /// Static, so every instance of this class locks the same object when it touches the update
        /// queue.
        /// </summary>
        private static readonly Object sync = new Object();
        /// <summary>
        /// Counts records handed to CreateLTPUpdateNode, one per market-by-price or ticker entry
        /// rather than one per packet.
        /// </summary>
        private long nTotalRecords;

        /// <summary>
        /// Takes one node per lock so the parsing loop can keep appending while a packet is being
        /// sent; the thread exits once the queue is empty.
        /// </summary>
        private void SendUpdates()
        {
            MyLinkList data = null;
            while (true)
            {
                lock (sync)
                {
                    // CreateLTPUpdateNode appends under the same lock, so a node comes either before
                    // this check and is sent here, or after it and starts a new thread.
                    if (Variables.NSECOMUpdateFront == null) { bSendRunning = false; break; }
                    data = Variables.NSECOMUpdateFront;
                    Variables.NSECOMUpdateFront = Variables.NSECOMUpdateFront.link;
                }
                // The send runs outside the lock; a failure is logged and the loop moves on, so
                // one bad packet does not stop the sender.
                try
                {
                    data.sSegment = "NSECOM";
                    Broadcast.SendPacket(data);
                }
                catch (Exception ee)
                {
                    LogWriter.WriteLog(this, ee);
                }
            }
        }

        /// <summary>
        /// Consumes the whole input list in one call. If a node is shorter than
        /// NSECOM_BCAST_PACKET, RawDeserialize returns null and the cast throws; that and any other
        /// escaping exception stop processing of the remaining nodes, and finally clears
        /// bNSECOMRunning either way.
        /// </summary>
        public void BcastDataProcess()
        {
            // Epoch for market-by-price LastTradeTime, which is read as seconds since 1980-01-01.
            DateTime dtC = new DateTime(1980, 1, 1);
            // Receives the packet's compressed block; a fixed 508 bytes are copied in for each
            // node, so old contents never carry over.
            byte[] _Databack = new byte[500 + 8];
            byte[] _RawData = null;
            byte[] ibuff = null;
            int ibuffOffset = 0;

            Int16 iLen = 0;
            LZOCompressor LZO = null;
            Int16 iRecords = 0;
            Int16 iTransCode = 0;

            byte[] packetBytes = new byte[512];

            try
            {
                LZO = new LZOCompressor();
                while (Variables.NSECOMFront != null)
                {
                    MyLinkList myList = Variables.NSECOMFront;
                    // Counts every node taken off the list, including packets that a later check
                    // drops.
                    Variables.NSECOMProcess++;
                    Variables.NSECOMFront = Variables.NSECOMFront.link;

                    NSECOM_BCAST_PACKET Packet = (NSECOM_BCAST_PACKET)RawDeserialize(myList.data, 0, typeof(NSECOM_BCAST_PACKET));
                    Buffer.BlockCopy(Packet.cCompData, 0, _Databack, 0, 508);

                    // NoOfPacket is big-endian; only 1 or 2 messages per packet are handled, and
                    // any other count drops the packet.
                    iRecords = IPAddress.NetworkToHostOrder(Packet.NoOfPacket);
                    if (iRecords < 1 || iRecords > 2) continue;

                    // Offset of the current message's two-byte length prefix inside _Databack;
                    // each packet starts at 0.
                    ibuffOffset = 0;
                    for (int iMessage = 0; iMessage < iRecords; iMessage++)
                    {
                        _RawData = null;
                        // Stops if the length prefix itself would run past the end of the 508-byte
                        // block.
                        if (ibuffOffset + 2 > _Databack.Length) break;
                        // The prefix is big-endian, so the two bytes are read as Int16 and then
                        // swapped to host order.
                        iLen = IPAddress.NetworkToHostOrder(BitConverter.ToInt16(_Databack, ibuffOffset));
                        // A length larger than the bytes left after the prefix ends this packet:
                        // at offset 0, lengths up to 506 pass.
                        if (iLen > _Databack.Length - ibuffOffset - 2) break;
                        // Only positive lengths are decompressed; zero and negative lengths both
                        // take the uncompressed branch.
                        if (iLen > 0)
                        {
                            ibuff = new byte[iLen];
                            Buffer.BlockCopy(_Databack, ibuffOffset + 2, ibuff, 0, iLen);
                            _RawData = LZO.Decompress(ibuff);
                        }
                        else
                        {
                            // A length of zero means the data after the prefix is used as it is,
                            // without decompression. Setting iMessage to 2 ends the loop after this
                            // message.
                            _RawData = new byte[(_Databack.Length - ibuffOffset - 2)];
                            Buffer.BlockCopy(_Databack, ibuffOffset + 2, _RawData, 0, _RawData.Length);
                            iMessage = 2;
                        }

                        // A failed decompression or a message too short for the header ends this
                        // packet, so a second message in it is not read.
                        if (_RawData == null || _RawData.Length < Marshal.SizeOf(typeof(NSECOM_BCAST_HEAD))) break;
                        NSECOM_BCAST_HEAD BcHeader = (NSECOM_BCAST_HEAD)RawDeserialize(_RawData, 0, typeof(NSECOM_BCAST_HEAD));
                        iTransCode = IPAddress.NetworkToHostOrder(BcHeader.TransCode);
                        // Only messages whose big-endian ErrorCode is 0 are mapped; other messages
                        // are skipped, but the offset still moves on below.
                        if (IPAddress.NetworkToHostOrder(BcHeader.ErrorCode) == 0)
                        {
                            // Transcode 7208 carries a list of market-by-price records; the size
                            // check keeps RawDeserialize from returning null.
                            if (iTransCode == 7208 && _RawData.Length >= Marshal.SizeOf(typeof(NSECOM_BCAST_ONLY_MBP)))
                            {
                                NSECOM_BCAST_ONLY_MBP OnlyMBP = (NSECOM_BCAST_ONLY_MBP)RawDeserialize(_RawData, 0, typeof(NSECOM_BCAST_ONLY_MBP));
                                // The count from the wire is capped at the struct's array length,
                                // so a large count cannot index past the array.
                                int nRecords = Math.Min(IPAddress.NetworkToHostOrder(OnlyMBP.NoOfRecord), OnlyMBP.data.Length);
                                for (int i = 0; i < nRecords; i++)
                                {
                                    LTPData ltp = new LTPData();
                                    // Prices are scaled by 10^7: 1234500000 becomes 123.45.
                                    ltp.nLtp = (decimal)IPAddress.NetworkToHostOrder(OnlyMBP.data[i].LastTradedPrice) / 10000000;
                                    ltp.nToken = IPAddress.NetworkToHostOrder(OnlyMBP.data[i].Token);
                                    ltp.nTotalTradedVolume = IPAddress.NetworkToHostOrder(OnlyMBP.data[i].VolumeTradedToday);
                                    // Traded value is derived rather than read: a price of 123.45
                                    // and a volume of 200 give 24690.
                                    ltp.nTotalTradedValue = ltp.nLtp * ltp.nTotalTradedVolume;
                                    // Only the time of day is kept: a LastTradeTime of 3600 gives
                                    // "01:00:00".
                                    ltp.sLastUpdate = dtC.AddSeconds(IPAddress.NetworkToHostOrder(OnlyMBP.data[i].LastTradeTime)).ToString("HH:mm:ss");
                                    ltp.sIndex = string.Empty;
                                    CreateLTPUpdateNode(ltp);
                                    nTotalRecords++;
                                }
                            }
                            else if (iTransCode == 7202 && _RawData.Length >= Marshal.SizeOf(typeof(NSECOM_BCAST_TICKER)))
                            {
                                NSECOM_BCAST_TICKER TICKER = (NSECOM_BCAST_TICKER)RawDeserialize(_RawData, 0, typeof(NSECOM_BCAST_TICKER));
                                // Capped at the TickerData length for the same reason as the
                                // market-by-price count.
                                int nRecords = Math.Min(IPAddress.NetworkToHostOrder(TICKER.NoOfRecord), TICKER.TickerData.Length);
                                for (int i = 0; i < nRecords; i++)
                                {
                                    LTPData ltp = new LTPData();
                                    ltp.nLtp = (decimal)IPAddress.NetworkToHostOrder(TICKER.TickerData[i].FillPrice) / 10000000;
                                    ltp.nToken = IPAddress.NetworkToHostOrder(TICKER.TickerData[i].TokenNo);
                                    // Volume here is the fill volume of this ticker entry, so the
                                    // derived value covers that fill only.
                                    ltp.nTotalTradedVolume = IPAddress.NetworkToHostOrder(TICKER.TickerData[i].FillVolume);
                                    ltp.nTotalTradedValue = ltp.nLtp * ltp.nTotalTradedVolume;
                                    // Ticker entries get the local time at which they are
                                    // processed, not a time taken from the message.
                                    ltp.sLastUpdate = DateTime.Now.ToString("HH:mm:ss");
                                    ltp.sIndex = string.Empty;
                                    CreateLTPUpdateNode(ltp);
                                    nTotalRecords++;
                                }
                            }
                        }

                        // With two messages, the next prefix follows this message's data: a first
                        // length of 120 puts the second prefix at offset 122 and its data at 124.
                        // With one message the loop ends, so the offset is left alone.
                        if (iRecords > 1)
                            ibuffOffset += (iLen + 2);
                    }
                }
            }
            catch (Exception e)
            {
                LogWriter.WriteLog(this, e);
            }
            finally
            {
                Variables.bNSECOMRunning = false;
            }
        }

        /// <summary>
        /// Builds the node outside the lock, then appends it and starts a sender if none is
        /// running. When Front is null, Rear may still point at a node already sent, so both are
        /// reset to the new node. bSendRunning is set under the lock before Start, so the next call
        /// sees it as true.
        /// </summary>
        private void CreateLTPUpdateNode(LTPData ltp)
        {
            MyLinkList node = new MyLinkList(ltp);
            lock (sync)
            {
                if (Variables.NSECOMUpdateFront == null)
                {
                    Variables.NSECOMUpdateFront = node;
                    Variables.NSECOMUpdateRear = Variables.NSECOMUpdateFront;
                }
                else
                {
                    Variables.NSECOMUpdateRear.link = node;
                    Variables.NSECOMUpdateRear = node;
                }
                if (!bSendRunning)
                {
                    // A failure to create or start the thread is logged here instead of escaping
                    // into the parsing loop and ending it.
                    try
                    {
                        _SendThread = null;
                        GC.Collect();
                        _SendThread = new Thread(SendUpdates);
                        bSendRunning = true;
                        _SendThread.Start();
                    }
                    catch (Exception ee)
                    {
                        LogWriter.WriteLog(this, ee);
                    }
                }
            }
        }

        /// <summary>
        /// Copies Marshal.SizeOf(anyType) bytes from position into unmanaged memory and marshals
        /// them into a boxed struct of that type. Returns null when the array is shorter than the
        /// struct or when an exception is caught and logged. Callers here always pass position 0.
        /// </summary>
        private static object RawDeserialize(byte[] rawData, int position, Type anyType)
        {
            object retObj = null;
            try
            {
                int len = Marshal.SizeOf(anyType);
                if (len > rawData.Length) return null;

                IntPtr ptr = Marshal.AllocHGlobal(len);
                Marshal.Copy(rawData, position, ptr, len);
                retObj = Marshal.PtrToStructure(ptr, anyType);
                // PtrToStructure has already copied the values into the managed object, so the
                // buffer can be freed here.
                Marshal.FreeHGlobal(ptr);
            }
            catch (Exception ee)
            {
                LogWriter.WriteLog(ee);
            }
            return retObj;
        }
    }
}
