/*
 * Turns queued NCDEX broadcast packets into last-traded-price records and sends them through
 * Broadcast.SendPacket on a background thread. The constructor loads FAST templates into
 * Variables.templateLoader and Variables.context when Variables.FIX is "Y". BcastDataProcess reads
 * binary packets, LZO-decompresses up to two sub-packets and maps market-by-price records, while
 * BcastDataProcessNew decodes FAST messages. Both drain Variables.NCDEXFront, build LTPData and
 * pass it to CreateLTPUpdateNode, which queues it under a static lock and starts SendUpdates when
 * no sender runs; SendUpdates sends until the queue is empty and then exits.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Net;
using System.IO;
using System.Runtime.InteropServices;
using System.Xml.Xsl;
using System.Xml.XPath;

using OpenFAST;
using OpenFAST.Template;
using OpenFAST.Template.Loader;

using System.Linq;


namespace LTP
{
    public class NCDEXRate
    {
        Thread _SendThread;
        /// <summary>
        /// Set before a sender starts and cleared by SendUpdates under sync once the queue is
        /// empty, so each instance has at most one sender draining at a time.
        /// </summary>
        volatile bool bSendRunning = false;
        /// <summary>
        /// Static lock shared by all instances over the NCDEXUpdateFront/NCDEXUpdateRear queue.
        /// </summary>
        static readonly Object sync = new Object();
        /// <summary>
        /// Counts decoded trade records; BcastDataProcessNew counts a trade entry whether or not it
        /// carries a price.
        /// </summary>
        long nTotalRecords = 0;
        List<string> ls;

        /// <summary>
        /// When Variables.FIX is "Y", loads FastGWMsgConfig.xml into the shared
        /// Variables.templateLoader and Variables.context. Any failure, such as a missing file, is
        /// logged and the object is still built.
        /// </summary>
        public NCDEXRate(ref LTPBroadCastReader LtpReceiver)
        {
            try
            {
                if (Variables.FIX == "Y")
                {
                    Variables.templateLoader = new XmlMessageTemplateLoader();
                    Variables.templateLoader.LoadTemplateIdFromAuxId = true;
                    Variables.context = new Context();
                    using (FileStream stream = File.OpenRead("FastGWMsgConfig.xml"))
                    {
                        Variables.templateLoader.Load(stream);
                        Variables.context.TemplateRegistry.RegisterAll(Variables.templateLoader.TemplateRegistry);
                    }
                }    
            }
            catch (Exception e)
            {
                LogWriter.WriteLog(this, e);
            }
        }

        /// <summary>
        /// Sender loop: removes one node from NCDEXUpdateFront under sync, then tags it "NCDEX" and
        /// sends it outside the lock so appends are not held up by sending. A failed send is logged
        /// and the next node follows.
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
                    if (Variables.NCDEXUpdateFront == null) { bSendRunning = false; break; }
                    node = Variables.NCDEXUpdateFront;
                    Variables.NCDEXUpdateFront = Variables.NCDEXUpdateFront.link;
                }
                try
                {
                    node.sSegment = "NCDEX";
                    Broadcast.SendPacket(node);
                }
                catch (Exception ex)
                {
                    LogWriter.WriteLog(this, ex);
                }
            }
        }

        /// <summary>
        /// Binary path: each node is copied into a 512-byte buffer and read as NCDEX_BCAST_PACKET;
        /// when its first byte is 1 and it declares one or two packets, each length-prefixed
        /// sub-packet in its 508 compressed bytes is LZO-decompressed and parsed. Only transaction
        /// code 7208 with error code 0 yields updates. An exception anywhere ends the pass with
        /// later nodes left queued, and the finally clears bNCDEXRunning.
        /// </summary>
        public void BcastDataProcess()
        {
            // LastTradeTime is counted in seconds from this midnight epoch and only the time of
            // day is printed, so 3661 gives "01:01:01".
            DateTime dt = new DateTime(1980, 1, 1);
            MyLinkList node = null;
            // Holds the 508 compressed bytes of the current packet and is reused for every node.
            byte[] cComp = new byte[508];
            byte[] cCompIp = null;
            byte[] cCompOp = null;
            int nMovetrack = 0;
            short nOutBytes = 0;
            LZOCompressor LZO;
            short nPacketsPerMessage = 0;
            short nTransCode = 0;
            object objLTP = null;
            // Receive buffer reused for every node; node data must fit in its 512 bytes, since the
            // copy below throws otherwise.
            byte[] cRecieve = new byte[512];
            try
            {
                LZO = new LZOCompressor();
                while (Variables.NCDEXFront != null)
                {
                    node = Variables.NCDEXFront;
                    Variables.NCDEXProcess = (Variables.NCDEXProcess + 1);
                    Variables.NCDEXFront = Variables.NCDEXFront.link;

                    Buffer.SetByte(cRecieve, 0, 0);
                    Buffer.BlockCopy(node.data, 0, cRecieve, 0, node.data.Length);

                    objLTP = RawDeserialize(cRecieve, 0, typeof(NCDEX_BCAST_PACKET));
                    if (objLTP != null)
                    {
                        NCDEX_BCAST_PACKET bcastPacket = (NCDEX_BCAST_PACKET)objLTP;
                        Buffer.BlockCopy(bcastPacket.cCompData, 0, cComp, 0, 508);

                        // Multi-byte fields arrive big-endian and are swapped with
                        // NetworkToHostOrder; any packet count outside 1 to 2 drops the packet.
                        nPacketsPerMessage = IPAddress.NetworkToHostOrder(bcastPacket.NoOfPacket);
                        if (nPacketsPerMessage >= 1 && nPacketsPerMessage <= 2)
                        {
                            // Only packets whose first byte is 1 are decoded; others are counted
                            // in NCDEXProcess but produce nothing.
                            if (node.data[0] == 1)
                            {
                                #region With Compression
                                nMovetrack = 0;
                                // Sub-packets lie back to back in cComp, each a two-byte
                                // big-endian length followed by that many LZO bytes; a first
                                // length of 200 puts the second length at offset 202.
                                for (int i = 0; i < nPacketsPerMessage; i++)
                                {
                                    cCompOp = null;
                                    nOutBytes = IPAddress.NetworkToHostOrder(BitConverter.ToInt16(cComp, nMovetrack));
                                    // A zero or negative length skips the sub-packet and leaves
                                    // nMovetrack where it is.
                                    if (nOutBytes > 0)
                                    {
                                        cCompIp = new byte[nOutBytes];
                                        Buffer.BlockCopy(cComp, (nMovetrack + 2), cCompIp, 0, nOutBytes);

                                        cCompOp = LZO.Decompress(cCompIp);

                                        if (cCompOp != null)
                                        {
                                            objLTP = RawDeserialize(cCompOp, 0, typeof(NCDEX_BCAST_HEAD));
                                            if (objLTP != null)
                                            {
                                                NCDEX_BCAST_HEAD head = (NCDEX_BCAST_HEAD)objLTP;
                                                nTransCode = IPAddress.NetworkToHostOrder(head.TransCode);
                                                // The header comes from offset 0 of the decompressed
                                                // bytes, and the same bytes are reread as
                                                // NCDEX_BCAST_ONLY_MBP once code 7208 and error 0
                                                // are confirmed.
                                                if (IPAddress.NetworkToHostOrder(head.ErrorCode) == 0 && nTransCode == 7208)
                                                {
                                                    objLTP = RawDeserialize(cCompOp, 0, typeof(NCDEX_BCAST_ONLY_MBP));
                                                    if (objLTP != null)
                                                    {
                                                        NCDEX_BCAST_ONLY_MBP ltpData = (NCDEX_BCAST_ONLY_MBP)objLTP;
                                                        short nMbpDataCount = IPAddress.NetworkToHostOrder(ltpData.NoOfRecord);

                                                        // A record count outside 1 to 2 yields no update for
                                                        // this sub-packet.
                                                        if (nMbpDataCount >= 1 && nMbpDataCount <= 2)
                                                        {
                                                            for (int j = 0; j < nMbpDataCount; j++)
                                                            {
                                                                LTPData ltp = new LTPData();
                                                                // Price is in hundredths: 12345 becomes 123.45, and
                                                                // with a volume of 10 the traded value below is
                                                                // 1234.50.
                                                                ltp.nLtp = ((decimal)IPAddress.NetworkToHostOrder(ltpData.data[j].LastTradedPrice) / 100);
                                                                ltp.nToken = IPAddress.NetworkToHostOrder(ltpData.data[j].Token);
                                                                ltp.nTotalTradedVolume = IPAddress.NetworkToHostOrder(ltpData.data[j].VolumeTradedToday);
                                                                ltp.nTotalTradedValue = ltp.nLtp * ltp.nTotalTradedVolume;
                                                                ltp.sLastUpdate = dt.AddSeconds(IPAddress.NetworkToHostOrder(ltpData.data[j].LastTradeTime)).ToString("HH:mm:ss");
                                                                CreateLTPUpdateNode(ltp);
                                                                nTotalRecords++;
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        if (nPacketsPerMessage > 1) { nMovetrack = nMovetrack + nOutBytes + 2; }
                                    }
                                }
                                #endregion
                            }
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
                Variables.bNCDEXRunning = false;
            }
        }
        /// <summary>
        /// FAST path: strips a leading header, decodes one message with the shared
        /// Variables.context, and queues a price update for each trade entry of template "20".
        /// Every entry is also written to the log. Failures within one packet are logged and the
        /// loop goes on; the finally clears bNCDEXRunning.
        /// </summary>
        public void BcastDataProcessNew()
        {
            MyLinkList node = null;
            try
            {
                while (Variables.NCDEXFront != null)
                {
                    node = Variables.NCDEXFront;
                    Variables.NCDEXProcess = (Variables.NCDEXProcess + 1);
                    Variables.NCDEXFront = Variables.NCDEXFront.link;
                    try
                    {
                        byte[] rawForDecode;
                        // How many bytes are stripped depends on the first byte: above 128 drops
                        // one byte, otherwise two, e.g. a first byte of 200 leaves Length - 1
                        // bytes to decode.
                        if (node.data[0] > 128)
                        {
                            rawForDecode = new byte[node.data.Length - 1];
                            Array.Copy(node.data, 1, rawForDecode, 0, rawForDecode.Length);
                        }
                        else
                        {
                            rawForDecode = new byte[node.data.Length - 2];
                            Array.Copy(node.data, 2, rawForDecode, 0, rawForDecode.Length);
                        }

                        //decode part
                        Stream inputStream = new MemoryStream(rawForDecode);

                        // With no context, one is created and filled from
                        // Variables.templateLoader, which the constructor sets only when
                        // Variables.FIX is "Y".
                        if (Variables.context == null)
                        {
                            Variables.context = new OpenFAST.Context();
                            if (Variables.context.TemplateRegistry.Templates.Count() == 0)
                            {
                                Variables.context.TemplateRegistry.RegisterAll(Variables.templateLoader.TemplateRegistry);
                            }
                        }
                        OpenFAST.Message fastMessage = null;
                        try
                        {
                            // Any decode failure, OverflowException included, is swallowed and
                            // leaves fastMessage null, so the packet is skipped without a log
                            // entry.
                            fastMessage = new MessageInputStream(inputStream, Variables.context).ReadMessage();
                        }
                        catch (System.OverflowException) { }
                        catch (System.Exception) { }
                        //0 - bid
                        //1 - offer
                        //2 - trade
                        //3 - open
                        //4 - close
                        //5 - high
                        //6 - low
                        //7 - open interest
                        //8 - settlement price
                        if (fastMessage != null)
                        {
                            if (fastMessage.Template.Id == "20")
                            {
                                GroupValue group = (GroupValue)fastMessage;
                                SequenceValue seq = group.GetSequence("NoMDEntries");
                                if (ls == null)
                                {
                                    ls = new List<string>();
                                }
                                foreach (GroupValue temp in seq.Elements)
                                {
                                    // Keeps entries whose Values[2] string occurs within "2"; no
                                    // numeric token is read, so nToken is 0 and Values[3] becomes
                                    // sIndex while Values[5] gives the price.
                                    if ("2".Contains(temp.Values[2].ToString()))
                                    {
                                        LTPData ltp = new LTPData();
                                        if (temp.Values[5] != null)
                                        {
                                            ltp.nLtp = Convert.ToDecimal(temp.Values[5].ToString());
                                            ltp.nToken = 0;
                                            ltp.nTotalTradedVolume = 0.00M;
                                            ltp.nTotalTradedValue = 0.0M;
                                            ltp.sIndex = temp.Values[3].ToString();
                                            ltp.sLastUpdate = System.DateTime.Now.ToString("HH:mm:ss");
                                            CreateLTPUpdateNode(ltp);
                                        }
                                        nTotalRecords++;
                                    }
                                    // Runs for every entry in the sequence; a null among Values[1]
                                    // to Values[4] throws here and ends this packet through the
                                    // per-packet catch.
                                    LogWriter.WriteLog(temp.Values[1].ToString() + " " + temp.Values[2].ToString() + " " + temp.Values[3].ToString() + " " + temp.Values[4].ToString() + " " + temp.Values[5]);
                                }
                            }
                        }
                        inputStream.Close();
                    }
                    catch (Exception ex)
                    {
                        LogWriter.WriteLog(ex);
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLog(this, ex);
            }

            finally
            {
                Variables.bNCDEXRunning = false;
            }
        }

        /// <summary>
        /// Appends to NCDEXUpdateFront/NCDEXUpdateRear under sync and starts SendUpdates if no
        /// sender runs. An empty queue may leave Rear on an already-sent node, so both ends are set
        /// to the new node. bSendRunning is set before Start inside the lock, so only one thread is
        /// started each time the queue goes from empty to non-empty.
        /// </summary>
        private void CreateLTPUpdateNode(LTPData ltp)
        {
            MyLinkList node = new MyLinkList(ltp);
            lock (sync)
            {
                if (Variables.NCDEXUpdateFront == null)
                {
                    Variables.NCDEXUpdateFront = node;
                    Variables.NCDEXUpdateRear = Variables.NCDEXUpdateFront;
                }
                else
                {
                    Variables.NCDEXUpdateRear.link = node;
                    Variables.NCDEXUpdateRear = node;
                }
                if (bSendRunning == false)
                {

                    _SendThread = new Thread(new ThreadStart(SendUpdates));
                    bSendRunning = true;
                    _SendThread.Start();
                }
            }
        }

        #region Marshal
        /// <summary>
        /// Marshals Marshal.SizeOf(anyType) bytes from position in rawData through a temporary
        /// unmanaged buffer into a new structure. Returns null when the structure is longer than
        /// rawData or when a step throws, after logging; callers test for null before casting.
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
        #endregion
    }
}
