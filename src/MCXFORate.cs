/*
 * Drains the MCXFO input list of raw broadcast frames and turns each valid one into an LTPData
 * update that a separate thread sends on. BcastDataProcess walks Variables.MCXFOFront, reads a
 * five-character text length, decompresses the payload with Xceed, checks the message code and
 * maps the market-picture fields. CreateLTPUpdateNode appends each update to the
 * MCXFOUpdateFront/Rear queue under the static sync lock and starts SendUpdates when no sender is
 * running. SendUpdates dequeues under the same lock, tags each node "MCXFO" and calls
 * Broadcast.SendPacket until the queue is empty, then exits.
 */
using System;
using System.Text;
using System.Threading;
using System.Runtime.InteropServices;

using XceedZipLib;

namespace LTP
{
    public class MCXFORate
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
        XceedCompression Xceed;
        /// <summary>
        /// Counts only records handed to CreateLTPUpdateNode; frames dropped by any check are not
        /// counted.
        /// </summary>
        private long nTotalRecords;
        /// <summary>
        /// Takes one node per lock so BcastDataProcess can keep appending while a packet is being
        /// sent.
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
                    if (Variables.MCXFOUpdateFront == null) { bSendRunning = false; break; }
                    data = Variables.MCXFOUpdateFront;
                    Variables.MCXFOUpdateFront = Variables.MCXFOUpdateFront.link;
                }

                // The send runs outside the lock; a failure is logged and the loop moves on, so
                // one bad packet does not stop the sender.
                try
                {
                    data.sSegment = "MCXFO";
                    Broadcast.SendPacket(data);
                }
                catch (Exception ee)
                {
                    LogWriter.WriteLog(this, ee);
                }
            }
        }

        /// <summary>
        /// Consumes the whole input list in one call. An exception that escapes a step ends the run
        /// for the remaining nodes, and finally clears bMCXFORunning either way.
        /// </summary>
        public void BcastDataProcess()
        {
            // Epoch for LastTradeTime, which is read as seconds since 1970-01-01.
            DateTime dtC = new DateTime(1970, 1, 1);
            byte[] _RawData = null;
            byte[] umcData = null;
            short bcLen = 0;
            byte[] bcLen_byte = null;
            object ArrVar;
            object myData;

            Xceed = new XceedCompressionClass();

            MyLinkList myList = null;
            try
            {
                bcLen_byte = new byte[5];
                while (Variables.MCXFOFront != null)
                {
                    myList = Variables.MCXFOFront;
                    // Counts every node taken off the list, including ones that a later check
                    // drops.
                    Variables.MCXFOProcess++;
                    Variables.MCXFOFront = Variables.MCXFOFront.link;

                    Buffer.BlockCopy(myList.data, 0, bcLen_byte, 0, 5);
                    if (bcLen_byte == null) continue;

                    // The first five bytes hold the payload length as text, so "00150" parses to
                    // 150; text that is not a number or is above 32767 fails TryParse and drops
                    // the frame.
                    if (!Int16.TryParse(Encoding.Default.GetString(bcLen_byte), out bcLen)) continue;
                    // Rejects zero, negative and over-long lengths: with 200 bytes of data,
                    // lengths up to 195 pass.
                    if (bcLen <= 0 || bcLen > myList.data.Length - 5) continue;

                    _RawData = new byte[bcLen];
                    Buffer.BlockCopy(myList.data, 5, _RawData, 0, bcLen);

                    // The license is applied for each frame; if it fails, that frame is skipped.
                    if (Xceed.License(Variables.XceedKey) == false) continue;

                    ArrVar = _RawData;
                    umcData = null;
                    myData = null;

                    // Any status other than success drops the frame; the result comes back as an
                    // object and is cast to bytes.
                    if (Xceed.Uncompress(ref ArrVar, out myData, true) != xcdCompressionError.xceSuccess) continue;
                    umcData = (byte[])myData;
                    // The size check keeps RawDeserialize from returning null, which would make
                    // the struct cast throw and end the whole run.
                    if (umcData == null || umcData.Length < Marshal.SizeOf(typeof(MCXFO_BCAST_HEAD))) continue;

                    MCXFO_BCAST_HEAD Header;
                    Header = (MCXFO_BCAST_HEAD)RawDeserialize(umcData, 0, typeof(MCXFO_BCAST_HEAD));
                    // Only message code 31038 is mapped.
                    if (Header.MessageCode != 31038) continue;

                    if (umcData.Length < Marshal.SizeOf(typeof(MCXFO_MARKET_PICTURE))) continue;
                    // The market picture is also read from offset 0, over the same bytes the
                    // header came from.
                    MCXFO_MARKET_PICTURE FO_PICTURE = (MCXFO_MARKET_PICTURE)RawDeserialize(umcData, 0, typeof(MCXFO_MARKET_PICTURE));
                    LTPData ltp = new LTPData();
                    // Price is scaled by 10000: 1234500 becomes 123.45.
                    ltp.nLtp = (decimal)FO_PICTURE.LastTradePrice / 10000;
                    ltp.nToken = (int)FO_PICTURE.InstrumentIdentifier;
                    ltp.nTotalTradedVolume = FO_PICTURE.TotalQuantityTraded;
                    ltp.nTotalTradedValue = FO_PICTURE.TotalTradedValue;
                    // Only the time of day is kept: a LastTradeTime of 3600 gives "01:00:00".
                    ltp.sLastUpdate = dtC.AddSeconds(FO_PICTURE.LastTradeTime).ToString("HH:mm:ss");
                    ltp.sIndex = string.Empty;
                    CreateLTPUpdateNode(ltp);
                    nTotalRecords++;
                }
            }
            catch (Exception e)
            {
                LogWriter.WriteLog(this, e);
            }
            finally
            {
                Variables.bMCXFORunning = false;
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
                if (Variables.MCXFOUpdateFront == null)
                {
                    Variables.MCXFOUpdateFront = node;
                    Variables.MCXFOUpdateRear = Variables.MCXFOUpdateFront;
                }
                else
                {
                    Variables.MCXFOUpdateRear.link = node;
                    Variables.MCXFOUpdateRear = node;
                }
                if (!bSendRunning)
                {
                    _SendThread = new Thread(SendUpdates);
                    bSendRunning = true;
                    _SendThread.Start();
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
