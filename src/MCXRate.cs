/*
 * Turns queued MCX broadcast packets into last-traded-price records and sends them through
 * Broadcast.SendPacket on a background thread. The constructor loads FAST templates into shared
 * Variables state when Variables.FIX is "Y". BcastDataProcessNew decodes FAST messages, while
 * BcastDataProcess reads a length-prefixed compressed payload and maps it onto MCX_MARKET_PICTURE.
 * Both drain Variables.MCXFront, build LTPData and pass it to CreateLTPUpdateNode, which appends
 * to the MCXUpdateFront/MCXUpdateRear queue and starts SendUpdates when no sender runs.
 * SendUpdates empties that queue and then exits, so a sender thread lives only while updates are
 * pending.
 */
using System;
using System.Text;
using System.Threading;
using System.Net.Sockets;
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
    public class MCXRate
    {
        /// <summary>
        /// Sender thread created by CreateLTPUpdateNode; a fresh one replaces it each time a new
        /// sender is needed after the previous one has exited.
        /// </summary>
        Thread _SendThread;
        /// <summary>
        /// Set to true just before a sender starts and back to false by SendUpdates when the queue
        /// is empty, both under sync, so an instance never starts a second sender while one is
        /// draining.
        /// </summary>
        volatile bool bSendRunning = false;
        /// <summary>
        /// Static, so every MCXRate instance shares this one lock over the
        /// MCXUpdateFront/MCXUpdateRear queue.
        /// </summary>
        static readonly Object sync = new Object();
        /// <summary>
        /// Compression object recreated at the start of each BcastDataProcess call.
        /// </summary>
        XceedZipLib.XceedCompression Xceed;
        long nTotalRecords = 0;

        /// <summary>
        /// When Variables.FIX is "Y", builds the template loader and context in Variables from
        /// MDIFastTemplates-1.1.xml; BcastDataProcessNew decodes against that context.
        /// LoadTemplateIdFromAuxId is set before Load so it applies to the templates being read. A
        /// missing or malformed file is logged and the constructor still returns normally.
        /// </summary>
        public MCXRate()
        {
            try
            {
                if (Variables.FIX == "Y")
                {
                    Variables.templateLoadermcx = new XmlMessageTemplateLoader();
                    Variables.templateLoadermcx.LoadTemplateIdFromAuxId = true;
                    Variables.contextmcx = new Context();
                    using (FileStream stream = File.OpenRead("MDIFastTemplates-1.1.xml"))
                    {
                        Variables.templateLoadermcx.Load(stream);
                        Variables.contextmcx.TemplateRegistry.RegisterAll(Variables.templateLoadermcx.TemplateRegistry);
                    }
                    if (Variables.contextmcx == null)
                    {
                        Variables.contextmcx = new OpenFAST.Context();
                        if (Variables.contextmcx.TemplateRegistry.Templates.Count() == 0)
                        {
                            Variables.contextmcx.TemplateRegistry.RegisterAll(Variables.templateLoadermcx.TemplateRegistry);
                        }
                    }   
                }
            }
            catch (Exception ex)
            {
                LogWriter.Log(ex);
            }
        }

        /// <summary>
        /// Runs on _SendThread: takes one node at a time off MCXUpdateFront under sync, then tags
        /// and sends it outside the lock so appends are not held up by a slow send. A send that
        /// throws is logged and the loop moves on, so a failing packet loses only itself.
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
                    if (Variables.MCXUpdateFront == null) { bSendRunning = false; break; }
                    node = Variables.MCXUpdateFront;
                    Variables.MCXUpdateFront = Variables.MCXUpdateFront.link;
                }
                try
                {
                    node.sSegment = "MCX";
                    Broadcast.SendPacket(node);
                }
                catch (Exception ex)
                {
                    LogWriter.WriteLog(this, ex);
                }
            }
        }

        /// <summary>
        /// Drains Variables.MCXFront and decodes each packet as one FAST message with the shared
        /// contextmcx. Failures inside one packet are logged by the per-packet catch and the loop
        /// continues; the finally clears bMCXRunning however the loop ends.
        /// </summary>
        public void BcastDataProcessNew()
        {
            MyLinkList node = null;
            try
            {
                while (Variables.MCXFront != null)
                {
                    node = Variables.MCXFront;
                    // MCXProcess counts every node taken off the queue, whether or not it yields
                    // an update.
                    Variables.MCXProcess = (Variables.MCXProcess + 1);
                    Variables.MCXFront = Variables.MCXFront.link;
                    try
                    {
                        // Decoding starts at byte 19, skipping the first 19 bytes of each packet;
                        // a packet shorter than that makes the MemoryStream constructor throw,
                        // which the per-packet catch logs.
                        Stream inputStream = new MemoryStream(node.data, 19, node.data.Length - 19);

                        OpenFAST.Message fastMessage = null;
                        try
                        {
                            MessageInputStream messageInputStream = new MessageInputStream(inputStream, Variables.contextmcx);
                            fastMessage = messageInputStream.ReadMessage();
                            messageInputStream.Reset();
                        }
                        catch (System.OverflowException) { }
                        catch (System.Exception ex)
                        {
                            LogWriter.Log(ex);
                        }
                        

                        // An OverflowException leaves fastMessage null without logging, other
                        // decode errors are logged; either way the packet produces no update.
                        if (fastMessage != null)
                        {
                            // Only template id "102" is handled; in each entry of its "MDIncGrp"
                            // sequence, Values[2] is the entry type, Values[3] the token and
                            // Values[5] the price read below.
                            if (fastMessage.Template.Id == "102")
                            {
                                GroupValue group = (GroupValue)fastMessage;
                                SequenceValue seq = group.GetSequence("MDIncGrp");
                                foreach (GroupValue temp in seq.Elements)
                                {
                                    try
                                    {
                                        // An entry of type "2" or "6" that carries a token becomes
                                        // one LTPData; an exception while reading an entry is
                                        // logged and the next entry is tried.
                                        if (temp.Values[2] != null)
                                        {
                                            if (temp.Values[2].ToString() == "2" || temp.Values[2].ToString() == "6")
                                            //2	Trade Value i.e, last traded price
                                            //3	Index Value, only if sent in Message
                                            //8	High Price of the day
                                            //19	Last traded (FILL) Quantity
                                            //31	Low Price of the day
                                            //56	Traded Value
                                            //74	Open Price of the day
                                            //83	Trade (FILL) Number -> Sequential Number
                                            //202	BestBid price
                                            //225	Best Ask price
                                            //204	BestBidQty -> Order quantity of first order in each singleton list
                                            //227	BestAskQty -> Order quantity of first order in each singleton list
                                            //102217	BestBidOrder -> Order Number of first order in each singleton list
                                            //102218	BestAskOrder -> Order Number of first order in each singleton list
                                            {
                                                if (temp.Values[3] != null)
                                                {
                                                    LTPData ltp = new LTPData();
                                                    ltp.nLtp = Convert.ToDecimal(temp.Values[5].ToString());
                                                    ltp.nToken = Convert.ToInt32(temp.Values[3].ToString());
                                                    // The FAST entry supplies only price and token, so
                                                    // volume and value are zero and the time is the
                                                    // local clock at decoding, e.g. "14:05:09".
                                                    ltp.nTotalTradedVolume = 0.00M;
                                                    ltp.nTotalTradedValue = 0.00M;
                                                    ltp.sLastUpdate = System.DateTime.Now.ToString("HH:mm:ss");
                                                    ltp.sIndex = string.Empty;
                                                    CreateLTPUpdateNode(ltp);
                                                    nTotalRecords++;
                                                }
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        LogWriter.WriteLog(ex.Message);
                                    }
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
                Variables.bMCXRunning = false;
            }
        }

        /// <summary>
        /// Compressed path: each node holds a five-character text length, then that many compressed
        /// bytes, which Xceed inflates into a structure read with RawDeserialize. A parse or copy
        /// failure throws to the outer catch, ending the whole pass with the rest of MCXFront left
        /// queued; the finally then clears bMCXRunning.
        /// </summary>
        public void BcastDataProcess()
        {
            // LastTradeTime is counted in seconds from this midnight epoch and only the time of
            // day is kept, so 90061 seconds gives "01:01:01".
            DateTime dt = new DateTime(1970, 1, 1);
            byte[] cComp = null;
            byte[] cUnCompOp = null;
            short nOutBytes = 0;
            byte[] s = null;
            object objLTP = null;
            object LTPobj = null;
            Xceed = new XceedZipLib.XceedCompressionClass();
            MyLinkList node = null;
            try
            {
                s = new byte[5];
                while (Variables.MCXFront != null)
                {
                    node = Variables.MCXFront;
                    Variables.MCXProcess = (Variables.MCXProcess + 1);
                    Variables.MCXFront = Variables.MCXFront.link;

                    Buffer.BlockCopy(node.data, 0, s, 0, 5);
                    if (s != null)
                    {
                        // The prefix is parsed as decimal text, e.g. "00312" means 312 compressed
                        // bytes copied from offset 5; text that is not a number or exceeds
                        // Int16.MaxValue throws.
                        nOutBytes = Int16.Parse(Encoding.Default.GetString(s));
                        if (nOutBytes > 0)
                        {
                            cComp = new byte[nOutBytes];
                            Buffer.BlockCopy(node.data, 5, cComp, 0, nOutBytes);
                            // The license is checked for every packet; when it fails a message box
                            // is shown for that packet and it is skipped.
                            if (Xceed.License(Variables.XceedKey))
                            {
                                LTPobj = cComp;
                                cUnCompOp = null;
                                objLTP = null;
                                if (Xceed.Uncompress(ref LTPobj, out objLTP, true) == XceedZipLib.xcdCompressionError.xceSuccess)
                                {
                                    cUnCompOp = ((byte[])objLTP);
                                    objLTP = RawDeserialize(cUnCompOp, 0, typeof(MCX_BCAST_HEAD));
                                    // The header is read first to test MessageCode 31038, and the
                                    // buffer must be at least as long as MCX_MARKET_PICTURE before
                                    // it is reread from offset 0 as that structure.
                                    if (objLTP != null && ((MCX_BCAST_HEAD)objLTP).MessageCode == 31038 && cUnCompOp.Length >= Marshal.SizeOf(typeof(MCX_MARKET_PICTURE)))
                                    {
                                        objLTP = RawDeserialize(cUnCompOp, 0, typeof(MCX_MARKET_PICTURE));
                                        if (objLTP != null)
                                        {
                                            MCX_MARKET_PICTURE ltpData = (MCX_MARKET_PICTURE)objLTP;
                                            LTPData ltp = new LTPData();
                                            // Prices arrive as integers in hundredths, e.g. 123450
                                            // becomes 1234.50.
                                            ltp.nLtp = ((decimal)ltpData.LastTradePrice / 100);
                                            ltp.nToken = (Int32)ltpData.InstrumentIdentifier;
                                            ltp.nTotalTradedVolume = ltpData.TotalQuantityTraded;
                                            ltp.nTotalTradedValue = ltpData.TotalTradedValue;
                                            ltp.sLastUpdate = dt.AddSeconds(ltpData.LastTradeTime).ToString("HH:mm:ss");
                                            ltp.sIndex = string.Empty;
                                            CreateLTPUpdateNode(ltp);
                                            nTotalRecords++;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                System.Windows.Forms.MessageBox.Show("Dll Licence Fail.");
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
                Variables.bMCXRunning = false;
            }
        }

        /// <summary>
        /// Appends one update to the queue and, inside the same lock, starts a sender when none
        /// runs. bSendRunning is set before Start so a later append under the lock cannot start a
        /// second thread.
        /// </summary>
        private void CreateLTPUpdateNode(LTPData ltp)
        {
            MyLinkList node = new MyLinkList(ltp);
            lock (sync)
            {
                // After the queue empties Rear can still point at an already-sent node, so an
                // empty queue sets both ends to the new node instead of linking onto Rear.
                if (Variables.MCXUpdateFront == null)
                {
                    Variables.MCXUpdateFront = node;
                    Variables.MCXUpdateRear = Variables.MCXUpdateFront;
                }
                else
                {
                    Variables.MCXUpdateRear.link = node;
                    Variables.MCXUpdateRear = node;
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
        /// Copies Marshal.SizeOf(anyType) bytes from position into unmanaged memory and marshals
        /// them into a new structure. Returns null when the structure is longer than the whole
        /// array or when a step throws, after logging, so callers test for null before casting.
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
