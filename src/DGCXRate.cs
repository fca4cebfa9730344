/*
 * Reads DGCX broadcast packets from a shared linked-list queue, decodes each packet's compact
 * header, inflates zlib-compressed payloads and turns the decoded message into an LTPData update.
 * Updates go onto a second queue guarded by a static lock, and at most one worker thread, started
 * on demand, drains that queue and passes each node to Broadcast.SendPacket. The compact header
 * lets a packet leave fields out, so BcastDataProcess keeps the last header in prevpmc and carries
 * missing fields forward, which means packets have to be processed in feed order. ImportXML feeds
 * the same update queue from a local XML file. BcastDataProcessBlink is a variant that also writes
 * each inflated payload out with a five-digit length prefix.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Runtime.InteropServices;
using System.Text;
using System.Linq;
using System.Xml;
using System.Windows.Forms;
using System.Collections.Generic;

namespace LTP
{
    /// <summary>
    /// Owns both ends of the DGCX pipeline: the packet decoders consume Variables.DGCXFront, and
    /// CreateLTPUpdateNode with SendUpdates produce and consume Variables.DGCXUpdateFront/Rear.
    /// </summary>
    public class DGCXRate
    {
        /// <summary>
        /// Holds the most recently started sender thread; it is replaced each time a new worker is
        /// needed and is not joined.
        /// </summary>
        private Thread _SendThread = null;
        /// <summary>
        /// True from the moment a worker is started until that worker finds the update queue empty.
        /// It is read and written under sync, and volatile keeps the value current across threads.
        /// </summary>
        private volatile bool bSendRunning = false;
        /// <summary>
        /// Static, so every DGCXRate instance shares one lock, matching the static update queue in
        /// Variables that it protects.
        /// </summary>
        private static readonly Object sync = new Object();

        /// <summary>
        /// Counts decoded records handed to the update step. It is incremented even when building
        /// the LTPData throws, so it counts attempts rather than successful enqueues.
        /// </summary>
        private long nTotalRecords = 0;
        /// <summary>
        /// Continuation bit of a variable-length integer byte: when set, another byte follows.
        /// </summary>
        private const long sContBitFlag = 0x80;
        /// <summary>
        /// Low seven payload bits of each variable-length integer byte.
        /// </summary>
        private const long sMask = 0x7f;
        /// <summary>
        /// Bit 63 of a long, OR-ed into PREVIOUS_SEQUENCE when a ninth continuation byte is
        /// flagged.
        /// </summary>
        private const long sSign = unchecked((long)0x8000000000000000);

        /// <summary>
        /// Index in the packet where the payload starts, recorded after the header has been
        /// decoded.
        /// </summary>
        private int payloadoffset = 0;
        // The last compact header of this reader's feed; a field a packet leaves out keeps its value.
        private PmcHeader prevpmc = new PmcHeader();

        /// <summary>
        /// Worker loop that drains the update queue one node at a time and exits when it is empty.
        /// Sending happens outside the lock, so producers are only blocked for the short dequeue.
        /// </summary>
        void SendUpdates()
        {
            MyLinkList ptr;

            while (true)
            {
                lock (sync)
                {
                    // CreateLTPUpdateNode appends under the same lock, so a node comes either before
                    // this check and is sent here, or after it and starts a new thread.
                    if (Variables.DGCXUpdateFront == null) { bSendRunning = false; break; }
                    // Takes the head node and advances the front. The rear pointer is left as it
                    // is, because CreateLTPUpdateNode resets both ends whenever it finds the front
                    // null.
                    ptr = Variables.DGCXUpdateFront;
                    Variables.DGCXUpdateFront = Variables.DGCXUpdateFront.link;
                }

                // A failing send is logged and the loop moves on to the next node, so one bad
                // update does not stop the worker or leave bSendRunning stuck at true.
                try
                {
                    // Tags every node with the segment name before it reaches
                    // Broadcast.SendPacket.
                    ptr.sSegment = "DGCX";

                    Broadcast.SendPacket(ptr);

                }
                catch (Exception ex)
                {
                    LogWriter.WriteLog(this, ex);
                }
            }
        }

        /// <summary>
        /// Appends the update to the tail of the DGCX update queue. When the queue is empty, front
        /// and rear both point to the new node.
        /// </summary>
        void CreateLTPUpdateNode(LTPData ltp)
        {
            MyLinkList ptrUpdate = new MyLinkList(ltp);

            lock (sync)
            {
                if (Variables.DGCXUpdateFront == null)
                {
                    Variables.DGCXUpdateFront = ptrUpdate;
                    Variables.DGCXUpdateRear = Variables.DGCXUpdateFront;
                }
                else
                {
                    Variables.DGCXUpdateRear.link = ptrUpdate;
                    Variables.DGCXUpdateRear = ptrUpdate;
                }

                // The worker is started only when none is running. bSendRunning is set before Start
                // so that the next enqueue does not start a second worker. The worker clears the
                // flag itself once the queue is empty.
                if (!bSendRunning)
                {
                    try
                    {
                        _SendThread = null;
                        System.GC.Collect();

                        // A fresh Thread is created each time, because a thread that has finished
                        // cannot be started again.
                        _SendThread = new Thread(new ThreadStart(SendUpdates));
                        bSendRunning = true;
                        _SendThread.Start();
                    }
                    catch (Exception ex)
                    {
                        LogWriter.WriteLog(this, ex);
                    }
                }
            }

        }

        /// <summary>
        /// Loads rates from DGCX.xml, a relative path resolved against the process's working
        /// directory, and enqueues one update per ltpdata element under /root/segment. A failure to
        /// load the file is logged and nothing is enqueued; a failure on one element is logged and
        /// only that element is skipped.
        /// </summary>
        void ImportXML()
        {
            try
            {
                XmlDocument doc = new XmlDocument();

                doc.Load("DGCX.xml");

                XmlNodeList lstXML = doc.SelectNodes("/root/segment/ltpdata");

                foreach (XmlNode node in lstXML)
                {
                    try
                    {
                        LTPData ltp = new LTPData();

                        // A missing token or rate element makes SelectSingleNode return null, and
                        // the resulting exception skips that element. Both values are parsed with
                        // the current culture, so the decimal separator in rate must match it.
                        ltp.nToken = int.Parse(node.SelectSingleNode("token").InnerText);
                        ltp.nLtp = decimal.Parse(node.SelectSingleNode("rate").InnerText);
                        ltp.sIndex = string.Empty;

                        // Pauses 2 ms between elements, so a file of 500 entries takes at least
                        // about one second to enqueue.
                        Thread.Sleep(2);

                        // Each enqueue may start the sender thread if none is running, so sending
                        // overlaps with the rest of the import.
                        CreateLTPUpdateNode(ltp);
                    }
                    catch (Exception ex)
                    {
                        LogWriter.WriteLog(this, ex);
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLog(this, ex);
            }
        }
        /// <summary>
        /// Copies Marshal.SizeOf(anyType) bytes starting at position into unmanaged memory and
        /// marshals them into a new instance of anyType. It returns null when the struct is larger
        /// than the whole array, and also when any step throws, after logging the exception.
        /// </summary>
        static object RawDeserialize(byte[] rawData, int position, Type anyType)
        {
            Object retobj = null;
            try
            {
                //ref: http://stackoverflow.com/questions/1137122/transform-struct-to-byte-and-vice-versa
                int rawsize = Marshal.SizeOf(anyType);

                // The check compares against the full array length, not against the bytes
                // remaining after position. A copy that runs past the end throws inside the try
                // and yields null.
                if (rawsize > rawData.Length)
                    return null;

                IntPtr buffer = Marshal.AllocHGlobal(rawsize);
                Marshal.Copy(rawData, position, buffer, rawsize);
                retobj = Marshal.PtrToStructure(buffer, anyType);
                Marshal.FreeHGlobal(buffer);
            }
            catch (Exception ex)
            {
                LogWriter.WriteLog(ex);
            }

            return retobj;
        }

        /// <summary>
        /// Reads a big-endian unsigned integer of 1 to 4 bytes. For example bytes 0x01 0x02 with
        /// pLen 2 give 0x0102 = 258. Any other length returns 0 without reading. With 4 bytes and
        /// the top bit set, the shift into bit 31 produces a negative int.
        /// </summary>
        int parseGivenLengthInt(byte[] pData, int pOffset, int pLen)
        {
            switch (pLen)
            {
                case 1:
                    return pData[pOffset] & 0xff;
                case 2:
                    return (((pData[pOffset] & 0xff) << 8) | (pData[pOffset + 1] & 0xff));

                case 3:
                    return (((pData[pOffset] & 0xff) << 16) | ((pData[pOffset + 1] & 0xff) << 8) | (pData[pOffset + 2] & 0xff));

                case 4:
                    return (((pData[pOffset] & 0xff) << 24) | ((pData[pOffset + 1] & 0xff) << 16)
                          | ((pData[pOffset + 2] & 0xff) << 8) | (pData[pOffset + 3] & 0xff));
                // Unsupported lengths yield 0 and consume nothing here. Callers still advance
                // their offset by pLen.
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Decodes a variable-length integer of up to 9 bytes into pmc.PREVIOUS_SEQUENCE and
        /// returns how many bytes it used. Each byte contributes its low 7 bits, most significant
        /// group first, and bit 0x80 says another byte follows. For example 0x81 0x05 gives (1
        /// &lt;&lt; 7) | 5 = 133 and returns 2.
        /// </summary>
        int parsePreviousSequence(byte[] pData, int pOffset, ref PmcHeader pmc)
        {
            pmc.PREVIOUS_SEQUENCE = 0;
            long val = pData[pOffset];
            pmc.PREVIOUS_SEQUENCE = val & sMask;
            // Each nested level handles one more byte. A clear continuation bit ends decoding and
            // the matching return reports the byte count so far.
            if ((val & sContBitFlag) != 0)
            {
                val = pData[++pOffset];
                pmc.PREVIOUS_SEQUENCE = (pmc.PREVIOUS_SEQUENCE << 7) | (val & sMask);
                if ((val & sContBitFlag) != 0)
                {
                    val = pData[++pOffset];
                    pmc.PREVIOUS_SEQUENCE = (pmc.PREVIOUS_SEQUENCE << 7) | (val & sMask);
                    if ((val & sContBitFlag) != 0)
                    {
                        val = pData[++pOffset];
                        pmc.PREVIOUS_SEQUENCE = (pmc.PREVIOUS_SEQUENCE << 7) | (val & sMask);
                        if ((val & sContBitFlag) != 0)
                        {
                            val = pData[++pOffset];
                            pmc.PREVIOUS_SEQUENCE = (pmc.PREVIOUS_SEQUENCE << 7) | (val & sMask);
                            if ((val & sContBitFlag) != 0)
                            {
                                val = pData[++pOffset];
                                pmc.PREVIOUS_SEQUENCE = (pmc.PREVIOUS_SEQUENCE << 7) | (val & sMask);
                                if ((val & sContBitFlag) != 0)
                                {
                                    val = pData[++pOffset];
                                    pmc.PREVIOUS_SEQUENCE = (pmc.PREVIOUS_SEQUENCE << 7) | (val & sMask);
                                    if ((val & sContBitFlag) != 0)
                                    {
                                        val = pData[++pOffset];
                                        pmc.PREVIOUS_SEQUENCE = (pmc.PREVIOUS_SEQUENCE << 7) | (val & sMask);
                                        if ((val & sContBitFlag) != 0)
                                        {
                                            val = pData[++pOffset];
                                            pmc.PREVIOUS_SEQUENCE = (pmc.PREVIOUS_SEQUENCE << 7) | (val & sMask);
                                            if ((val & sContBitFlag) != 0)
                                            {

                                                // After 9 bytes there are no more levels to read. A
                                                // continuation bit on the ninth byte only sets bit
                                                // 63 of the result, and the method still reports 9
                                                // bytes.
                                                pmc.PREVIOUS_SEQUENCE = (pmc.PREVIOUS_SEQUENCE) | sSign;
                                            }
                                            return 9;
                                        }
                                        return 8;
                                    }
                                    return 7;
                                }
                                return 6;
                            }
                            return 5;
                        }
                        return 4;
                    }
                    return 3;
                }
                return 2;
            }
            // Single-byte case: values 0 to 127 with the continuation bit clear.
            return 1;
        }

        /// <summary>
        /// Deflates inData at zlib's default level into a new array. finish() flushes the
        /// compressor's remaining output before ToArray, so the trailing bytes are not lost.
        /// </summary>
        public static void CompressData(byte[] inData, out byte[] outData)
        {
            using (System.IO.MemoryStream outMemoryStream = new System.IO.MemoryStream())
            using (zlib.ZOutputStream outZStream = new zlib.ZOutputStream(outMemoryStream, zlib.zlibConst.Z_DEFAULT_COMPRESSION))
            using (System.IO.Stream inMemoryStream = new System.IO.MemoryStream(inData))
            {
                inMemoryStream.CopyTo(outZStream);
                outZStream.finish();
                outData = outMemoryStream.ToArray();
            }
        }

        /// <summary>
        /// Inflates a zlib stream. A ZOutputStream built without a compression level runs in
        /// inflate mode, so bytes written to it arrive decompressed in outMemoryStream.
        /// </summary>
        public static void DecompressData(byte[] inData, out byte[] outData)
        {
            using (System.IO.MemoryStream outMemoryStream = new System.IO.MemoryStream())
            using (zlib.ZOutputStream outZStream = new zlib.ZOutputStream(outMemoryStream))
            using (System.IO.Stream inMemoryStream = new System.IO.MemoryStream(inData))
            {
                inMemoryStream.CopyTo(outZStream);
                // finish() pushes out any inflated bytes still pending before the array is taken.
                outZStream.finish();
                outData = outMemoryStream.ToArray();
            }
        }

        /// <summary>
        /// Drains Variables.DGCXFront, decoding each packet that starts with the ASCII marker XB.
        /// Compressed payloads are inflated and turned into LTPData updates, either through the
        /// blink parser when the content type is 'B' or through the text packet parser otherwise.
        /// Errors in one packet are logged and the loop continues. The method returns once the
        /// queue is empty.
        /// </summary>
        public void BcastDataProcess()
        {
            byte[] converteddata = null;
            byte[] compresseddata = null;

            MyLinkList packetptr = null;

            try
            {
                // The loop ends as soon as the front is null, so packets queued after that moment
                // wait for another call.
                while (Variables.DGCXFront != null)
                {
                    try
                    {
                        packetptr = Variables.DGCXFront;
                        // DGCXProcess counts every dequeued packet, including ones without the XB
                        // marker, which are then skipped.
                        Variables.DGCXProcess++;

                        Variables.DGCXFront = Variables.DGCXFront.link;

                        int offset = 0;
                        byte[] abyte = new byte[2];
                        Buffer.BlockCopy(packetptr.data, 0, abyte, 0, 2);
                        if (System.Text.Encoding.ASCII.GetString(abyte) == "XB")
                        {
                            // The header proper starts after the two marker bytes and one version
                            // byte.
                            offset = 3;
                            byte[] verfield = new byte[1];
                            Buffer.BlockCopy(packetptr.data, 2, verfield, 0, 1);
                            int resultoffset = 0;
                            // The third byte selects the header layout. The ASCII version '1' uses
                            // a fixed struct read from the start of the packet, and any other
                            // value uses the compact bitmask layout below.
                            if (Encoding.ASCII.GetString(verfield) == "1")
                            {
                                PmcHeader pmc = (PmcHeader)RawDeserialize(packetptr.data, 0, typeof(PmcHeader));
                            }
                            else
                            {
                                PmcHeader pmc = new PmcHeader();
                                // vf is a presence mask: each bit from 0x80 down to 0x01 says
                                // whether one header field is carried in this packet. A field that
                                // is absent keeps the value from prevpmc.
                                int vf = packetptr.data[offset++] & 0xff;
                                // sf packs four 2-bit length codes, each plus one, for session id
                                // (bits 7-6), sequence delta (5-4), subgroup (3-2) and data size
                                // (1-0). For example sf 0x41 means 2, 1, 1 and 2 bytes.
                                int sf = packetptr.data[offset++] & 0xff;
                                if ((vf & 0x80) == 0x80)
                                {
                                    // (sf >> 6) + 1 turns the top two bits into a length of 1 to 4
                                    // bytes.
                                    resultoffset = (sf >> 6) + 1;
                                    pmc.SESSIONID = parseGivenLengthInt(packetptr.data, offset, resultoffset);
                                    offset += resultoffset;
                                }
                                else
                                {
                                    pmc.SESSIONID = prevpmc.SESSIONID;
                                }

                                // Check for SEQUENCE or DELTA changes    
                                if ((vf & 0x40) == 0x40)
                                {
                                    resultoffset = ((sf >> 4) & 0x03) + 1;
                                    pmc.SEQUENCE_DELTA = parseGivenLengthInt(packetptr.data, offset, resultoffset);
                                    offset += resultoffset;
                                }
                                else
                                {
                                    pmc.SEQUENCE_DELTA = prevpmc.SEQUENCE_DELTA;
                                }

                                if ((vf & 0x20) == 0x20)
                                {
                                    resultoffset = ((sf >> 2) & 0x03) + 1;
                                    pmc.SUBGROUP = parseGivenLengthInt(packetptr.data, offset, resultoffset);
                                    offset += resultoffset;
                                }
                                else
                                {
                                    pmc.SUBGROUP = prevpmc.SUBGROUP;
                                }
                                // Get DATA_SIZE might change with sequence or delta
                                if ((vf & 0x10) == 0x10)
                                {
                                    resultoffset = ((sf) & 0x03) + 1;
                                    pmc.DATA_SIZE = parseGivenLengthInt(packetptr.data, offset, resultoffset);
                                    offset += resultoffset;
                                }
                                else
                                {
                                    pmc.DATA_SIZE = prevpmc.DATA_SIZE;
                                }

                                // Get optional PREVIOUS_SEQUENCE 
                                if ((vf & 0x08) == 0x08)
                                {
                                    resultoffset = parsePreviousSequence(packetptr.data, offset, ref pmc);
                                    offset += resultoffset;
                                }
                                else
                                {
                                    // When the previous sequence is not sent, it is derived from
                                    // the last header. For example a previous sequence of 1000
                                    // with delta 5 gives 1005.
                                    pmc.PREVIOUS_SEQUENCE = prevpmc.PREVIOUS_SEQUENCE + prevpmc.SEQUENCE_DELTA;
                                }
                                // Check for FLOW changes (adding/removing a flow)
                                if ((vf & 0x04) == 0x04)
                                {
                                    // FLOW, CONTENT_TYPE and COMPRESSION_TYPE are single raw bytes
                                    // when present.
                                    pmc.FLOW = packetptr.data[offset++];
                                }
                                else
                                {
                                    pmc.FLOW = prevpmc.FLOW;
                                }
                                // Check for CONTENT changes (TREX packets)
                                if ((vf & 0x02) == 0x02)
                                {
                                    pmc.CONTENT_TYPE = packetptr.data[offset++];
                                }
                                else
                                {
                                    pmc.CONTENT_TYPE = prevpmc.CONTENT_TYPE;
                                }
                                // Check if we have a COMPRESSION CHANGE
                                if ((vf & 0x01) == 0x01)
                                {
                                    pmc.COMPRESSION_TYPE = packetptr.data[offset++];
                                }
                                else
                                {
                                    pmc.COMPRESSION_TYPE = prevpmc.COMPRESSION_TYPE;
                                }

                                // if compressed values, decompress the data and ask for next market packet
                                // else start with the payload.
                                if (pmc.COMPRESSION_TYPE == 'Y')
                                {
                                    // Decompression only runs when DATA_SIZE is positive and fits
                                    // in the bytes left after the header. Otherwise the payload is
                                    // ignored, but the header is still remembered below.
                                    if (pmc.DATA_SIZE > 0 && pmc.DATA_SIZE <= packetptr.data.Length - offset)
                                    {
                                        compresseddata = new byte[pmc.DATA_SIZE];
                                        Buffer.BlockCopy(packetptr.data, offset, compresseddata, 0, pmc.DATA_SIZE);
                                        // The payload is inflated and not decoded in place, so
                                        // converteddata holds the plain message for both content
                                        // types.
                                        DecompressData(compresseddata, out converteddata);
                                        if (pmc.CONTENT_TYPE == 'B')
                                        {
                                            // For content type 'B' the blink parser splits the
                                            // inflated bytes into fields. Only the fields at fixed
                                            // positions are read below, and a null packet means
                                            // nothing was produced.
                                            blink.blink blinkdata = new blink.blink(converteddata, 0, converteddata.Length, 'B');



                                            LTPData ltpdata = new LTPData();


                                            if (blinkdata.packet != null)
                                            {
                                                try
                                                {


                                                    ltpdata.nToken = Convert.ToInt32(blinkdata.packet[4].FiledValue);
                                                    // Every numeric field is divided by 1,000,000. For
                                                    // example a raw 12345670000 becomes 12345.67.
                                                    ltpdata.nLtp = Convert.ToDecimal(blinkdata.packet[10].FiledValue) / 1000000;
                                                    ltpdata.nDayHigh = Convert.ToDecimal(blinkdata.packet[26].FiledValue) / 1000000;
                                                    ltpdata.nDayLow = Convert.ToDecimal(blinkdata.packet[27].FiledValue) / 1000000;
                                                    ltpdata.nTotalTradedVolume = Convert.ToDecimal(blinkdata.packet[33].FiledValue) / 1000000;
                                                    ltpdata.nTotalTradedValue = Convert.ToDecimal(blinkdata.packet[34].FiledValue) / 1000000;
                                                    ltpdata.sIndex = string.Empty;



                                                    CreateLTPUpdateNode(ltpdata);
                                                }
                                                catch (Exception ex)
                                                {
                                                    LogWriter.WriteLog(this, ex);
                                                }

                                                nTotalRecords++;
                                            }

                                        }
                                        else
                                        {
                                            // Text form: "=[" becomes "$" and every "]" is
                                            // removed, then the string is split on '$'. For
                                            // example "49=[abc]" gives ["49", "abc"], so pa[0] is
                                            // the tag and pa[1] is the body.
                                            string[] pa = System.Text.Encoding.ASCII.GetString(converteddata).Replace("=[", "$").Replace("]", "").Split('$');
                                            // Only messages whose tag is 49 are converted. Other
                                            // tags are dropped without counting.
                                            if (pa[0] == "49")
                                            {
                                                packet pak = new packet(pa[1].Replace("]", ""));


                                                LTPData ltpdata = new LTPData();

                                                try
                                                {

                                                    // The body is looked up by field keys, with key 5
                                                    // for the token and keys 24, 20, 21, 22 and 23 for
                                                    // the rate fields, all scaled as in the blink
                                                    // branch.
                                                    ltpdata.nToken = Convert.ToInt32(pak.GetstrValue("5"));
                                                    ltpdata.nLtp = Convert.ToDecimal(pak.GetstrValue("24")) / 1000000;
                                                    ltpdata.nDayHigh = Convert.ToDecimal(pak.GetstrValue("20")) / 1000000;
                                                    ltpdata.nDayLow = Convert.ToDecimal(pak.GetstrValue("21")) / 1000000;
                                                    ltpdata.nTotalTradedVolume = Convert.ToDecimal(pak.GetstrValue("22")) / 1000000;
                                                    ltpdata.nTotalTradedValue = Convert.ToDecimal(pak.GetstrValue("23")) / 1000000;
                                                    ltpdata.sIndex = string.Empty;



                                                    CreateLTPUpdateNode(ltpdata);
                                                }
                                                catch (Exception ex)
                                                {
                                                    LogWriter.WriteLog(this, ex);
                                                }

                                                nTotalRecords++;
                                            }
                                        }
                                    }

                                }



                                // offset now points just past the header, which is where the
                                // payload begins.
                                payloadoffset = offset;

                                offset += pmc.DATA_SIZE;
                                // The header is remembered only on the compact-layout path. XB
                                // version '1' packets and packets without the XB marker leave
                                // prevpmc as it was for the next packet.
                                prevpmc = pmc;
                            }

                        }
                    }
                    catch (Exception ex)
                    {
                        LogWriter.WriteLog(this, ex);
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLog(this, ex);
            }
            finally
            {
                // Runs whether the loop empties the queue or leaves through an exception, so
                // Variables.bDGCXRunning is always cleared when this method ends.
                Variables.bDGCXRunning = false;
            }
        }

        /// <summary>
        /// Target of the length-prefixed payload records written by BcastDataProcessBlink.
        /// </summary>
        BinaryWriter bw = null;

        /// <summary>
        /// Same header decoding as BcastDataProcess, but it uses a local prevpmc created at the
        /// start of each call, and the payload is handled only when the compression byte is present
        /// in this packet. Each inflated payload is tried as a text tag-49 message, then parsed as
        /// blink, written to bw with a length prefix and logged as text.
        /// </summary>
        public void BcastDataProcessBlink()
        {
            byte[] converteddata = null;
            byte[] compresseddata = null;

            MyLinkList packetptr = null;

            try
            {
                // This local shadows the prevpmc field, so this method's header state is separate
                // from BcastDataProcess and starts from defaults on every call.
                PmcHeader prevpmc = new PmcHeader();
                while (Variables.DGCXFront != null)
                {
                    try
                    {
                        packetptr = Variables.DGCXFront;
                        Variables.DGCXProcess++;

                        Variables.DGCXFront = Variables.DGCXFront.link;

                        int offset = 0;
                        byte[] abyte = new byte[2];
                        Buffer.BlockCopy(packetptr.data, 0, abyte, 0, 2);
                        if (System.Text.Encoding.ASCII.GetString(abyte) == "XB")
                        {
                            offset = 3;
                            byte[] verfield = new byte[1];
                            Buffer.BlockCopy(packetptr.data, 2, verfield, 0, 1);
                            int resultoffset = 0;
                            if (Encoding.ASCII.GetString(verfield) == "1")
                            {
                                PmcHeader pmc = (PmcHeader)RawDeserialize(packetptr.data, 0, typeof(PmcHeader));
                            }
                            else
                            {
                                PmcHeader pmc = new PmcHeader();
                                int vf = packetptr.data[offset++] & 0xff;
                                int sf = packetptr.data[offset++] & 0xff;
                                if ((vf & 0x80) == 0x80)
                                {
                                    resultoffset = (sf >> 6) + 1;
                                    pmc.SESSIONID = parseGivenLengthInt(packetptr.data, offset, resultoffset);
                                    offset += resultoffset;
                                }
                                else
                                {
                                    pmc.SESSIONID = prevpmc.SESSIONID;
                                }

                                // Check for SEQUENCE or DELTA changes    
                                if ((vf & 0x40) == 0x40)
                                {
                                    resultoffset = ((sf >> 4) & 0x03) + 1;
                                    pmc.SEQUENCE_DELTA = parseGivenLengthInt(packetptr.data, offset, resultoffset);
                                    offset += resultoffset;
                                }
                                else
                                {
                                    pmc.SEQUENCE_DELTA = prevpmc.SEQUENCE_DELTA;
                                }

                                if ((vf & 0x20) == 0x20)
                                {
                                    resultoffset = ((sf >> 2) & 0x03) + 1;
                                    pmc.SUBGROUP = parseGivenLengthInt(packetptr.data, offset, resultoffset);
                                    offset += resultoffset;
                                }
                                else
                                {
                                    pmc.SUBGROUP = prevpmc.SUBGROUP;
                                }
                                // Get DATA_SIZE might change with sequence or delta
                                if ((vf & 0x10) == 0x10)
                                {
                                    resultoffset = ((sf) & 0x03) + 1;
                                    pmc.DATA_SIZE = parseGivenLengthInt(packetptr.data, offset, resultoffset);
                                    offset += resultoffset;
                                }
                                else
                                {
                                    pmc.DATA_SIZE = prevpmc.DATA_SIZE;
                                }

                                // Get optional PREVIOUS_SEQUENCE 
                                if ((vf & 0x08) == 0x08)
                                {
                                    resultoffset = parsePreviousSequence(packetptr.data, offset, ref pmc);
                                    offset += resultoffset;
                                }
                                else
                                {
                                    pmc.PREVIOUS_SEQUENCE = prevpmc.PREVIOUS_SEQUENCE + prevpmc.SEQUENCE_DELTA;
                                }
                                // Check for FLOW changes (adding/removing a flow)
                                if ((vf & 0x04) == 0x04)
                                {
                                    pmc.FLOW = packetptr.data[offset++];
                                }
                                else
                                {
                                    pmc.FLOW = prevpmc.FLOW;
                                }
                                // Check for CONTENT changes (TREX packets)
                                if ((vf & 0x02) == 0x02)
                                {
                                    pmc.CONTENT_TYPE = packetptr.data[offset++];
                                }
                                else
                                {
                                    pmc.CONTENT_TYPE = prevpmc.CONTENT_TYPE;
                                }
                                // Check if we have a COMPRESSION CHANGE
                                if ((vf & 0x01) == 0x01)
                                {
                                    // Unlike BcastDataProcess, the payload is handled only inside
                                    // this branch, so a packet that omits the compression byte
                                    // skips decoding even if the previous header was compressed.
                                    pmc.COMPRESSION_TYPE = packetptr.data[offset++];

                                    // if compressed values, decompress the data and ask for next market packet
                                    // else start with the payload.
                                    if (pmc.COMPRESSION_TYPE == 'Y')
                                    {
                                        if (pmc.DATA_SIZE > 0 && pmc.DATA_SIZE <= packetptr.data.Length - offset)
                                        {
                                            compresseddata = new byte[pmc.DATA_SIZE];
                                            Buffer.BlockCopy(packetptr.data, offset, compresseddata, 0, pmc.DATA_SIZE);
                                            DecompressData(compresseddata, out converteddata);
                                            // Same text split as in BcastDataProcess. When the tag
                                            // is 49 an LTPData update is enqueued, and the payload
                                            // is then also parsed and saved whatever the tag.
                                            string[] pa = System.Text.Encoding.ASCII.GetString(converteddata).Replace("=[", "$").Replace("]", "").Split('$');
                                            if (pa[0] == "49")
                                            {
                                                packet pak = new packet(pa[1].Replace("]", ""));


                                                LTPData ltpdata = new LTPData();

                                                try
                                                {

                                                    ltpdata.nToken = Convert.ToInt32(pak.GetstrValue("5"));
                                                    ltpdata.nLtp = Convert.ToDecimal(pak.GetstrValue("24")) / 1000000;
                                                    ltpdata.nDayHigh = Convert.ToDecimal(pak.GetstrValue("20")) / 1000000;
                                                    ltpdata.nDayLow = Convert.ToDecimal(pak.GetstrValue("21")) / 1000000;
                                                    ltpdata.nTotalTradedVolume = Convert.ToDecimal(pak.GetstrValue("22")) / 1000000;
                                                    ltpdata.nTotalTradedValue = Convert.ToDecimal(pak.GetstrValue("23")) / 1000000;
                                                    ltpdata.sIndex = string.Empty;



                                                    CreateLTPUpdateNode(ltpdata);
                                                }
                                                catch (Exception ex)
                                                {
                                                    LogWriter.WriteLog(this, ex);
                                                }

                                                nTotalRecords++;
                                            }
                                            // The blink parse here is used only for its message
                                            // text, which is appended to a log file below.
                                            blink.blink blinkdata = new blink.blink(converteddata, 0, converteddata.Length, 'B');

                                            // Each record is five ASCII digits of length followed
                                            // by the payload. For example a 312-byte payload is
                                            // written as "00312" plus 312 bytes.
                                            byte[] bytedata = new byte[converteddata.Length + 5];

                                            int length = converteddata.Length;

                                            Buffer.BlockCopy(Encoding.ASCII.GetBytes(length.ToString("00000")), 0, bytedata, 0, 5);
                                            Buffer.BlockCopy(converteddata, 0, bytedata, 5, converteddata.Length);

                                            bw.Write(bytedata);
                                            // Appends the parsed message text, one line per
                                            // payload, to a fixed file path. AppendAllText creates
                                            // the file if it does not exist.
                                            System.IO.File.AppendAllText("d:\\rms\\ltp\\dg1.txt", blinkdata.message + "\r\n");

                                        }

                                    }
                                }
                                else
                                {
                                    // With no compression byte present, the previous value is kept
                                    // and nothing is decoded for this packet.
                                    pmc.COMPRESSION_TYPE = prevpmc.COMPRESSION_TYPE;
                                }



                                // The payload start is recorded here as in BcastDataProcess. The
                                // local header is not stored back for the next packet.
                                payloadoffset = offset;

                                offset += pmc.DATA_SIZE;
                            }

                        }
                    }
                    catch (Exception ex)
                    {
                        LogWriter.WriteLog(this, ex);
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLog(this, ex);
            }
            finally
            {
                // Clears the same running flag as BcastDataProcess, so only one of the two
                // decoders should be driving DGCXFront at a time.
                Variables.bDGCXRunning = false;
            }
        }
    }

    /// <summary>
    /// Provides a Stream.CopyTo for use where the stream type has no instance CopyTo(Stream). When
    /// such an instance method exists, C# picks it over this extension.
    /// </summary>
    public static class StreamExtensions
    {
        /// <summary>
        /// Copies input to output until Read returns 0. Neither stream is flushed or closed here,
        /// which is why the zlib callers call finish() themselves.
        /// </summary>
        public static void CopyTo(this Stream input, Stream output)
        {
            // Uses a 16 KiB buffer, so a 40 KiB input is copied in three reads of 16, 16 and 8
            // KiB.
            byte[] buffer = new byte[16 * 1024];
            int bytesRead;

            // Only the bytesRead bytes of each chunk are written, so a short final read does not
            // write stale buffer contents.
            while ((bytesRead = input.Read(buffer, 0, buffer.Length)) > 0)
            {
                output.Write(buffer, 0, bytesRead);
            }
        }
    }
}
