/*
 * Receives UDP datagrams for one market segment on a dedicated thread that the constructor starts.
 * The socket either joins a multicast group or binds to a local address. While
 * Variables.sCreateFile is "Y", each datagram is appended to a recording file named after the
 * segment. Otherwise it is appended to that segment's linked-list queue, held in static Variables
 * fields, and a thread running the segment rate object's BcastDataProcess is started when none is
 * flagged as running. A received-minus-processed gap capped by Variables.nReadingSpeed decides
 * whether a datagram is queued or dropped. Stop closes the socket, waits for the receive thread
 * and closes the recording file.
 */
using System;
using System.Linq;
using System.Text;
using System.Net.Sockets;
using System.Net;
using System.Threading;
using System.IO;
using System.ComponentModel;
using System.Windows.Forms;


namespace LTP
{
    /// <summary>
    /// One instance serves one segment string. Only the rate field that matches it is created; the
    /// other rate fields stay null.
    /// </summary>
    public class LTPBroadCastReader
    {
        #region Variable declaration & Initialisation
        //variables to receive multicast datagram from port/contract
        private Socket _Udp;
        private BackgroundWorker wb;
        /// <summary>
        /// Bind endpoint: any local address on the port in multicast mode, the given local address
        /// otherwise.
        /// </summary>
        private IPEndPoint _LocalEP;
        private IPAddress _LocalIP;
        /// <summary>
        /// Group joined in multicast mode. It is parsed in unicast mode too, so an unparsable
        /// string fails the constructor either way.
        /// </summary>
        private IPAddress _McastIP;
        /// <summary>
        /// Runs ThreadPacketReceive. It is named after the segment and joined by Stop.
        /// </summary>
        private Thread _LocalThread;
        /// <summary>
        /// Selects both the queue that datagrams go to and the recording format.
        /// </summary>
        private string _sSegment;
        /// <summary>
        /// Holds this instance so it can be passed by ref to NCDEXRate.
        /// </summary>
        private LTPBroadCastReader _LtpReference;
        /// <summary>
        /// Per-segment rate objects; at most one is created. Its BcastDataProcess, or
        /// BcastDataProcessNew for MCX and NCDEX, is the method run on the thread that the XProcess
        /// methods start.
        /// </summary>
        private NSECMRate nsecm;
        private NSEFORate nsefo;
        private BSECMRate bsecm;
        private BSEFORate bsefo;
        private BSECDRate bsecd;
        private MCXRate mcx;
        private NCDEXRate ncdex;
        private MCXCDRate mcxcd;
        private NSECDRate nsecd;
        private MCXCMRate mcxcm;
        private MCXFORate mcxfo;
        private DGCXRate dgcx;
        private NSECOMRate nsecom;
        private BSECOMRate bsecom;
        /// <summary>
        /// Recording writer, opened only when Variables.sCreateFile is "Y" at construction. In that
        /// mode datagrams are written here instead of being queued.
        /// </summary>
        private BinaryWriter bw;
        /// <summary>
        /// Holds the current datagram at its exact length. The XProcess methods read this field
        /// rather than taking a parameter, so it must be filled before they are called.
        /// </summary>
        private byte[] buffer;
        /// <summary>
        /// Receive buffer for the asynchronous path, reused by every BeginReceiveFrom.
        /// </summary>
        private byte[] tbuffer;
       
        #endregion
        // constructor
        public LTPBroadCastReader(string sLocalIp, string sMcastIP, int nPort, bool bMulticast, string sSegment, int nCommitPoint)
        {
            // A failure before Start, such as an unparsable address or a bind error, is logged and
            // swallowed. The thread is then never started and the reader receives nothing.
            try
            {
                _LocalIP = IPAddress.Parse(sLocalIp);
                _McastIP = IPAddress.Parse(sMcastIP);
                // Multicast binds to every interface on the port so group traffic is accepted;
                // _LocalIP then only picks the interface for the group join below. Unicast binds
                // to the given local address alone.
                if (bMulticast)
                {
                    _LocalEP = new IPEndPoint(IPAddress.Any, nPort);
                }
                else
                {
                    _LocalEP = new IPEndPoint(IPAddress.Parse(sLocalIp), nPort);
                }
                _Udp = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.IP);
                // ReuseAddress lets other sockets bind the same port alongside this one.
                _Udp.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                //Bind to the local address
                _Udp.Bind(_LocalEP);
                _sSegment = sSegment;
                _LtpReference = this;
                // The thread is created here but started only at the end, after the rate object,
                // the group membership and the recording file are in place.
                _LocalThread = new Thread(new ThreadStart(ThreadPacketReceive));

                #region segment class object creation
                // The names are distinct, so at most one of these independent ifs matches. An
                // unknown segment creates no rate object and leaves the thread unnamed, and the
                // dispatch in the receive loop never queues its datagrams.
                if (sSegment == "NSEEQ")
                {
                    nsecm = new NSECMRate();
                    _LocalThread.Name = "NSEEQ";
                }
                if (sSegment == "NSEFO")
                {
                    nsefo = new NSEFORate();
                    _LocalThread.Name = "NSEFO";
                }
                if (sSegment == "BSEEQ")
                {
                    bsecm = new BSECMRate();
                    _LocalThread.Name = "BSEEQ";
                }
                if (sSegment == "BSEFO")
                {
                    bsefo = new BSEFORate();
                    _LocalThread.Name = "BSEFO";
                }
                if (sSegment == "BSECD")
                {
                    bsecd = new BSECDRate();
                    _LocalThread.Name = "BSECD";
                }
                if (sSegment == "MCX")
                {
                    mcx = new MCXRate();
                    _LocalThread.Name = "MCX";
                }
                if (sSegment == "NCDEX")
                {
                    // NCDEXRate alone receives a reference to this reader.
                    ncdex = new NCDEXRate(ref _LtpReference);
                    _LocalThread.Name = "NCDEX";
                }
                if (sSegment == "MCXCD")
                {
                    mcxcd = new MCXCDRate();
                    _LocalThread.Name = "MCXCD";
                }
                if (sSegment == "NSECD")
                {
                    nsecd = new NSECDRate();
                    _LocalThread.Name = "NSECD";
                }
                if (sSegment == "MCXEQ")
                {
                    mcxcm = new MCXCMRate();
                    _LocalThread.Name = "MCXEQ";
                }
                if (sSegment == "MCXFO")
                {
                    mcxfo = new MCXFORate();
                    _LocalThread.Name = "MCXFO";
                }
                if (sSegment == "DGCX")
                {
                    dgcx = new DGCXRate();
                    _LocalThread.Name = "DGCX";
                }
                if (sSegment == "NSECOM")
                {
                    nsecom = new NSECOMRate();
                    _LocalThread.Name = "NSECOM";
                }
                if (sSegment == "BSECOM")
                {
                    bsecom = new BSECOMRate();
                    _LocalThread.Name = "BSECOM";
                }
                #endregion
                if (bMulticast)
                {
                    // Joins _McastIP on the interface whose address is _LocalIP, so group
                    // datagrams arrive at the port bound above.
                    _Udp.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, new MulticastOption(_McastIP, _LocalIP));
                }
                // The recording file is opened before the thread starts, so the first packet
                // already finds bw.
                if (Variables.sCreateFile == "Y")
                {
                    // FileMode.Create truncates an existing file, so each run starts a fresh
                    // <segment>.dat in the current directory.
                    bw = new BinaryWriter(File.Open(sSegment+".dat", FileMode.Create, FileAccess.Write));
                }
                //start the thread that reads UDP data
                _LocalThread.Start();
            }
            catch (Exception a)
            {
                // Logged with this reader as sender. The instance remains usable by callers only
                // as far as construction got.
                LogWriter.WriteLog(this, a);
            }

        }
        #region packet process function
        /// <summary>
        /// Appends the current datagram to the NSECM queue and starts a processor if none is
        /// flagged as running. Join makes the receive thread wait until BcastDataProcess returns,
        /// so no further datagram is read in the meantime.
        /// </summary>
        private void NSECMProcess()
        {
            // Wraps the buffer field, which the receive loop has just filled with a fresh array.
            MyLinkList ptr_object = new MyLinkList(buffer);

            // A null Front means the queue is empty, so the node becomes both Front and Rear.
            // Otherwise it is linked after Rear and becomes the new Rear, which keeps arrival
            // order.
            if (Variables.NSECMFront == null)
            {
                Variables.NSECMFront = ptr_object;
                Variables.NSECMRear = Variables.NSECMFront;
            }
            else
            {
                Variables.NSECMRear.link = ptr_object;
                Variables.NSECMRear = ptr_object;
            }
            // Counts queued datagrams only, not dropped ones. The receive loop compares this with
            // NSECMProcess for back-pressure.
            Variables.NSECMReceive++;
            if (!Variables.bNSECMRunning)
            {
                // Set before the thread starts so that later datagrams do not start a second
                // processor while the flag stays true.
                Variables.bNSECMRunning = true;
                Thread thd = new Thread(new ThreadStart(nsecm.BcastDataProcess));
                thd.IsBackground = true;
                thd.Start();
                thd.Join();
            }

        }
        /// <summary>
        /// Same queue-and-start pattern as NSECMProcess, using the NSEFO queue, counter and flag.
        /// </summary>
        private void NSEFOProcess()
        {

            MyLinkList ptr_object = new MyLinkList(buffer);

            if (Variables.NSEFOFront == null)
            {
                Variables.NSEFOFront = ptr_object;
                Variables.NSEFORear = Variables.NSEFOFront;
            }
            else
            {
                Variables.NSEFORear.link = ptr_object;
                Variables.NSEFORear = ptr_object;
            }
            Variables.NSEFOReceive++;
            if (!Variables.bNSEFORunning)
            {
                Variables.bNSEFORunning = true;
                Thread thd = new Thread(new ThreadStart(nsefo.BcastDataProcess));
                thd.IsBackground = true;
                thd.Start();
                thd.Join();
            }

        }
        /// <summary>
        /// Unlike the other segments, the append, the count and the running check happen under
        /// BSECMRate.sync. The processor thread is neither joined nor marked background, so
        /// receiving continues while it runs, and it keeps the process alive until it returns.
        /// </summary>
        private void BSECMProcess()
        {
            MyLinkList ptr_object = new MyLinkList(buffer);

            lock (BSECMRate.sync)
            {
                if (Variables.BSECMFront == null)
                {
                    Variables.BSECMFront = ptr_object;
                    Variables.BSECMRear = Variables.BSECMFront;
                }
                else
                {
                    Variables.BSECMRear.link = ptr_object;
                    Variables.BSECMRear = ptr_object;
                }
                Variables.BSECMReceive++;
                if (!Variables.bBSECMRunning)
                {
                    Variables.bBSECMRunning = true;
                    Thread thd = new Thread(new ThreadStart(bsecm.BcastDataProcess));
                    thd.Start();
                }
            }

        }
        /// <summary>
        /// Same queue-and-start pattern as NSECMProcess, using the BSEFO fields.
        /// </summary>
        private void BSEFOProcess()
        {

            MyLinkList ptr_object = new MyLinkList(buffer);

            if (Variables.BSEFOFront == null)
            {
                Variables.BSEFOFront = ptr_object;
                Variables.BSEFORear = Variables.BSEFOFront;
            }
            else
            {
                Variables.BSEFORear.link = ptr_object;
                Variables.BSEFORear = ptr_object;
            }
            Variables.BSEFOReceive++;
            if (!Variables.bBSEFORunning)
            {
                Variables.bBSEFORunning = true;
                Thread thd = new Thread(new ThreadStart(bsefo.BcastDataProcess));
                thd.IsBackground = true;
                thd.Start();
                thd.Join();
            }

        }
        /// <summary>
        /// Same queue-and-start pattern as NSECMProcess, using the BSECD fields.
        /// </summary>
        private void BSECDProcess()
        {

            MyLinkList ptr_object = new MyLinkList(buffer);

            if (Variables.BSECDFront == null)
            {
                Variables.BSECDFront = ptr_object;
                Variables.BSECDRear = Variables.BSECDFront;
            }
            else
            {
                Variables.BSECDRear.link = ptr_object;
                Variables.BSECDRear = ptr_object;
            }
            Variables.BSECDReceive++;
            if (!Variables.bBSECDRunning)
            {
                Variables.bBSECDRunning = true;
                Thread thd = new Thread(new ThreadStart(bsecd.BcastDataProcess));
                thd.IsBackground = true;
                thd.Start();
                thd.Join();
            }
        }
        /// <summary>
        /// Queues like NSECMProcess. When a processor has to be started, Variables.FIX == "Y" picks
        /// BcastDataProcessNew instead of BcastDataProcess; the choice is made only at start.
        /// </summary>
        private void MCXProcess()
        {

            MyLinkList ptr_object = new MyLinkList(buffer);

            if (Variables.MCXFront == null)
            {
                Variables.MCXFront = ptr_object;
                Variables.MCXRear = Variables.MCXFront;
            }
            else
            {
                Variables.MCXRear.link = ptr_object;
                Variables.MCXRear = ptr_object;
            }
            Variables.MCXReceive++;
            if (!Variables.bMCXRunning)
            {
                Variables.bMCXRunning = true;
                if (Variables.FIX == "Y")
                {
                    Thread thd = new Thread(new ThreadStart(mcx.BcastDataProcessNew));
                    thd.IsBackground = true;
                    thd.Start();
                    thd.Join();
                }
                else
                {
                    Thread thd = new Thread(new ThreadStart(mcx.BcastDataProcess));
                    thd.IsBackground = true;
                    thd.Start();
                    thd.Join();
                }
            }
        }
        /// <summary>
        /// Queues like NSECMProcess. When a processor has to be started, Variables.FIX == "Y" picks
        /// BcastDataProcessNew.
        /// </summary>
        private void NCDEXProcess()
        {
            MyLinkList ptr_object = new MyLinkList(buffer);

            if (Variables.NCDEXFront == null)
            {
                Variables.NCDEXFront = ptr_object;
                Variables.NCDEXRear = Variables.NCDEXFront;
            }
            else
            {
                Variables.NCDEXRear.link = ptr_object;
                Variables.NCDEXRear = ptr_object;
            }
            Variables.NCDEXReceive++;
            if (!Variables.bNCDEXRunning)
            {
                Variables.bNCDEXRunning = true;
                if (Variables.FIX == "Y")
                {
                    Thread thd = new Thread(new ThreadStart(ncdex.BcastDataProcessNew));
                    thd.IsBackground = true;
                    thd.Start();
                    thd.Join();
                }
                else
                {
                    Thread thd = new Thread(new ThreadStart(ncdex.BcastDataProcess));
                    thd.IsBackground = true;
                    thd.Start();
                    thd.Join();
                }
            }

        }
        /// <summary>
        /// Same queue-and-start pattern as NSECMProcess, using the MCXCD fields.
        /// </summary>
        private void MCXCDProcess()
        {

            MyLinkList ptr_object = new MyLinkList(buffer);

            if (Variables.MCXCDFront == null)
            {
                Variables.MCXCDFront = ptr_object;
                Variables.MCXCDRear = Variables.MCXCDFront;
            }
            else
            {
                Variables.MCXCDRear.link = ptr_object;
                Variables.MCXCDRear = ptr_object;
            }
            Variables.MCXCDReceive++;
            if (!Variables.bMCXCDRunning)
            {
                Variables.bMCXCDRunning = true;
                Thread thd = new Thread(new ThreadStart(mcxcd.BcastDataProcess));
                thd.IsBackground = true;
                thd.Start();
                thd.Join();
            }
        }
        /// <summary>
        /// Same queue-and-start pattern, using the MCXCM fields; the segment string for it is
        /// "MCXEQ".
        /// </summary>
        private void MCXCMProcess()
        {

            MyLinkList ptr_object = new MyLinkList(buffer);

            if (Variables.MCXCMFront == null)
            {
                Variables.MCXCMFront = ptr_object;
                Variables.MCXCMRear = Variables.MCXCMFront;
            }
            else
            {
                Variables.MCXCMRear.link = ptr_object;
                Variables.MCXCMRear = ptr_object;
            }
            Variables.MCXCMReceive++;
            if (!Variables.bMCXCMRunning)
            {
                Variables.bMCXCMRunning = true;
                Thread thd = new Thread(new ThreadStart(mcxcm.BcastDataProcess));
                thd.IsBackground = true;
                thd.Start();
                thd.Join();
            }
        }
        /// <summary>
        /// Same queue-and-start pattern as NSECMProcess, using the MCXFO fields.
        /// </summary>
        private void MCXFOProcess()
        {

            MyLinkList ptr_object = new MyLinkList(buffer);

            if (Variables.MCXFOFront == null)
            {
                Variables.MCXFOFront = ptr_object;
                Variables.MCXFORear = Variables.MCXFOFront;
            }
            else
            {
                Variables.MCXFORear.link = ptr_object;
                Variables.MCXFORear = ptr_object;
            }
            Variables.MCXFOReceive++;
            if (!Variables.bMCXFORunning)
            {
                Variables.bMCXFORunning = true;
                Thread thd = new Thread(new ThreadStart(mcxfo.BcastDataProcess));
                thd.IsBackground = true;
                thd.Start();
                thd.Join();
            }
        }
        /// <summary>
        /// Same queue-and-start pattern as NSECMProcess, using the NSECD fields.
        /// </summary>
        private void NSECDProcess()
        {

            MyLinkList ptr_object = new MyLinkList(buffer);

            if (Variables.NSECDFront == null)
            {
                Variables.NSECDFront = ptr_object;
                Variables.NSECDRear = Variables.NSECDFront;
            }
            else
            {
                Variables.NSECDRear.link = ptr_object;
                Variables.NSECDRear = ptr_object;
            }
            Variables.NSECDReceive++;
            if (!Variables.bNSECDRunning)
            {
                Variables.bNSECDRunning = true;
                Thread thd = new Thread(new ThreadStart(nsecd.BcastDataProcess));
                thd.IsBackground = true;
                thd.Start();
                thd.Join();
            }
        }
        /// <summary>
        /// Same queue-and-start pattern as NSECMProcess, using the DGCX fields.
        /// </summary>
        private void DGCXProcess()
        {

            MyLinkList ptr_object = new MyLinkList(buffer);

            if (Variables.DGCXFront == null)
            {
                Variables.DGCXFront = ptr_object;
                Variables.DGCXRear = Variables.DGCXFront;
            }
            else
            {
                Variables.DGCXRear.link = ptr_object;
                Variables.DGCXRear = ptr_object;
            }
            Variables.DGCXReceive++;
            if (!Variables.bDGCXRunning)
            {
                Variables.bDGCXRunning = true;
                Thread thd = new Thread(new ThreadStart(dgcx.BcastDataProcess));
                thd.IsBackground = true;
                thd.Start();
                thd.Join();
            }
        }
        /// <summary>
        /// Same queue-and-start pattern as NSECMProcess, using the NSECOM fields.
        /// </summary>
        private void NSECOMProcess()
        {

            MyLinkList ptr_object = new MyLinkList(buffer);

            if (Variables.NSECOMFront == null)
            {
                Variables.NSECOMFront = ptr_object;
                Variables.NSECOMRear = Variables.NSECOMFront;
            }
            else
            {
                Variables.NSECOMRear.link = ptr_object;
                Variables.NSECOMRear = ptr_object;
            }
            Variables.NSECOMReceive++;
            if (!Variables.bNSECOMRunning)
            {
                Variables.bNSECOMRunning = true;
                Thread thd = new Thread(new ThreadStart(nsecom.BcastDataProcess));
                thd.IsBackground = true;
                thd.Start();
                thd.Join();
            }
        }
        /// <summary>
        /// Same queue-and-start pattern as NSECMProcess, using the BSECOM fields.
        /// </summary>
        private void BSECOMProcess()
        {

            MyLinkList ptr_object = new MyLinkList(buffer);

            if (Variables.BSECOMFront == null)
            {
                Variables.BSECOMFront = ptr_object;
                Variables.BSECOMRear = Variables.BSECOMFront;
            }
            else
            {
                Variables.BSECOMRear.link = ptr_object;
                Variables.BSECOMRear = ptr_object;
            }
            Variables.BSECOMReceive++;
            if (!Variables.bBSECOMRunning)
            {
                Variables.bBSECOMRunning = true;
                Thread thd = new Thread(new ThreadStart(bsecom.BcastDataProcess));
                thd.IsBackground = true;
                thd.Start();
                thd.Join();
            }
        }
        #endregion

        //this thread receives UDP data till socket object is disposed
        private void ThreadPacketReceive()
        {
            // Reused for every receive; only the first iRead bytes are copied out of it. A
            // datagram of up to 4096 bytes fits whole.
            byte[] rbuffer = new byte[4096];
            int iRead = 0;
            try
            {
                // Only a SocketException is caught per pass. Any other exception, including one
                // from a queue method or a processor run joined from it, reaches the outer catch
                // and ends the thread.
                while (true)
                {
                    // Cleared so that a pass that reads nothing leaves no stale datagram in the
                    // field.
                    buffer = null;
                    iRead = 0;
                    // Clears only the first byte. ReceiveFrom writes from index 0 and iRead bounds
                    // what is used, so the rest needs no clearing.
                    Buffer.SetByte(rbuffer, 0, 0);

                    // ReceiveFrom reports the sender through this ref endpoint; the sender is not
                    // used afterwards.
                    EndPoint _EP = new IPEndPoint(IPAddress.Any, 0);
                    try
                    {
                        iRead = _Udp.ReceiveFrom(rbuffer, ref _EP);
                    }
                    catch (System.Net.Sockets.SocketException ex)
                    {
                        // Logged, and the loop goes on to the next receive.
                        LogWriter.Log(ex);
                    }
                    // iRead is reset on every pass, so a receive that throws queues nothing.
                    if (iRead > 0)
                    {
                        // A fresh array per datagram, so what is handed to the queue is never the
                        // rbuffer that the next receive overwrites.
                        buffer = new byte[iRead];
                        Buffer.BlockCopy(rbuffer, 0, buffer, 0, iRead);
                        // Recording and processing exclude each other: while recording, nothing is
                        // queued and no processor is started.
                        if (Variables.sCreateFile == "Y")
                        {
                            // BSE segments and NCDEX get a five-digit ASCII length before each
                            // datagram so the file can be split again. A 312-byte datagram is
                            // written as "00312" followed by its 312 bytes, 317 bytes in all.
                            // Other segments are written back to back without any delimiter.
                            if (_sSegment.Substring(0, 3) == "BSE")
                            {
                                byte[] blen = new byte[buffer.Length + 5];
                                Buffer.BlockCopy(Encoding.ASCII.GetBytes(buffer.Length.ToString("00000")), 0, blen, 0, 5);
                                Buffer.BlockCopy(buffer, 0, blen, 5, buffer.Length);
                                bw.Write(blen);
                            }
                            else if (_sSegment == "NCDEX")
                            {
                                byte[] blen = new byte[buffer.Length + 5];
                                Buffer.BlockCopy(Encoding.ASCII.GetBytes(buffer.Length.ToString("00000")), 0, blen, 0, 5);
                                Buffer.BlockCopy(buffer, 0, blen, 5, buffer.Length);
                                bw.Write(blen);
                            }
                            else
                            {
                                bw.Write(buffer);
                            }
                        }
                        else
                        {
                            // Back-pressure: a datagram is queued only while received minus
                            // processed is at most nReadingSpeed. With nReadingSpeed 500, Receive
                            // 1500 and Process 1000, the gap is 500, so the datagram is queued.
                            // The next gives 501 and is dropped until the processed count catches
                            // up.
                            if (_sSegment == "NSEEQ")
                            {
                                if ((Variables.NSECMReceive - Variables.NSECMProcess) <= Variables.nReadingSpeed)
                                {
                                    NSECMProcess();
                                }
                            }
                            else if (_sSegment == "NSEFO")
                            {
                                if ((Variables.NSEFOReceive - Variables.NSEFOProcess) <= Variables.nReadingSpeed)
                                {
                                    NSEFOProcess();
                                }
                            }
                            else if (_sSegment == "BSEEQ")
                            {
                                // BSEEQ uses the BSECM counters and queue.
                                if ((Variables.BSECMReceive - Variables.BSECMProcess) <= Variables.nReadingSpeed)
                                {
                                    BSECMProcess();
                                }
                            }
                            else if (_sSegment == "BSEFO")
                            {
                                if ((Variables.BSEFOReceive - Variables.BSEFOProcess) <= Variables.nReadingSpeed)
                                {
                                    BSEFOProcess();
                                }
                            }
                            else if (_sSegment == "BSECD")
                            {
                                if ((Variables.BSECDReceive - Variables.BSECDProcess) <= Variables.nReadingSpeed)
                                {
                                    BSECDProcess();
                                }
                            }
                            else if (_sSegment == "MCX")
                            {
                                if ((Variables.MCXReceive - Variables.MCXProcess) <= Variables.nReadingSpeed)
                                {
                                    MCXProcess();
                                }
                            }
                            else if (_sSegment == "NCDEX")
                            {
                                if ((Variables.NCDEXReceive - Variables.NCDEXProcess) <= Variables.nReadingSpeed)
                                {
                                    NCDEXProcess();
                                }
                            }
                            else if (_sSegment == "MCXCD")
                            {
                                if ((Variables.MCXCDReceive - Variables.MCXCDProcess) <= Variables.nReadingSpeed)
                                {
                                    MCXCDProcess();
                                }
                            }
                            else if (_sSegment == "NSECD")
                            {
                                if ((Variables.NSECDReceive - Variables.NSECDProcess) <= Variables.nReadingSpeed)
                                {
                                    NSECDProcess();
                                }
                            }
                            else if (_sSegment == "MCXEQ")
                            {
                                // MCXEQ uses the MCXCM counters and queue.
                                if ((Variables.MCXCMReceive - Variables.MCXCMProcess) <= Variables.nReadingSpeed)
                                {
                                    MCXCMProcess();
                                }
                            }
                            else if (_sSegment == "MCXFO")
                            {
                                if ((Variables.MCXFOReceive - Variables.MCXFOProcess) <= Variables.nReadingSpeed)
                                {
                                    MCXFOProcess();
                                }
                            }
                            else if (_sSegment == "DGCX")
                            {
                                if ((Variables.DGCXReceive - Variables.DGCXProcess) <= Variables.nReadingSpeed)
                                {
                                    DGCXProcess();
                                }
                            }
                            else if (_sSegment == "NSECOM")
                            {
                                if ((Variables.NSECOMReceive - Variables.NSECOMProcess) <= Variables.nReadingSpeed)
                                {
                                    NSECOMProcess();
                                }
                            }
                            else if (_sSegment == "BSECOM")
                            {
                                if ((Variables.BSECOMReceive - Variables.BSECOMProcess) <= Variables.nReadingSpeed)
                                {
                                    BSECOMProcess();
                                }
                            }
                        }

                    }
                }
            }
            catch (Exception a)
            {
                LogWriter.WriteLog(this, a);
            }
        }

        #region new ThreadPacketReceiveAsync
        /// <summary>
        /// Asynchronous receive path. It posts one BeginReceiveFrom into tbuffer, with recvData as
        /// callback and the socket as state, and every completion posts the next receive.
        /// </summary>
        void ThreadPacketReceiveAsync()
        {
            tbuffer = new byte[4096];
            try
            {

                buffer = null;
                Buffer.SetByte(tbuffer, 0, 0);
                EndPoint _EP = new IPEndPoint(IPAddress.Any, 0);

                // Only one receive is outstanding at a time, so tbuffer is not overwritten while
                // recvData copies from it.
                _Udp.BeginReceiveFrom(tbuffer, 0, tbuffer.Length, SocketFlags.Multicast, ref _EP, new AsyncCallback(recvData), _Udp);
            }
            catch (Exception a)
            {
                LogWriter.WriteLog(this, a);
            }
        }

        /// <summary>
        /// Completion callback, run on a thread-pool thread. Any exception, including one from
        /// EndReceiveFrom once the socket is closed, is logged, and then no further receive is
        /// posted, so the chain ends.
        /// </summary>
        void recvData(IAsyncResult result)
        {
            int iRead = 0;
            try
            {
                // packets received data.
                Socket s = (Socket)result.AsyncState;
                EndPoint _EP = new IPEndPoint(IPAddress.Any, 0);
                iRead = s.EndReceiveFrom(result, ref _EP);
                if (iRead > 0)
                {
                    buffer = new byte[iRead];
                    Buffer.BlockCopy(tbuffer, 0, buffer, 0, iRead);
                    // Unlike the blocking loop, this path also gives MCX and MCXFO recordings the
                    // five-digit length prefix.
                    if (Variables.sCreateFile == "Y")
                    {
                        if (_sSegment.Substring(0, 3) == "BSE")
                        {
                            byte[] blen = new byte[buffer.Length + 5];
                            Buffer.BlockCopy(Encoding.ASCII.GetBytes(buffer.Length.ToString("00000")), 0, blen, 0, 5);
                            Buffer.BlockCopy(buffer, 0, blen, 5, buffer.Length);
                            bw.Write(blen);
                        }
                        else if (_sSegment == "NCDEX")
                        {
                            byte[] blen = new byte[buffer.Length + 5];
                            Buffer.BlockCopy(Encoding.ASCII.GetBytes(buffer.Length.ToString("00000")), 0, blen, 0, 5);
                            Buffer.BlockCopy(buffer, 0, blen, 5, buffer.Length);
                            bw.Write(blen);
                        }
                        else if (_sSegment == "MCX")
                        {
                            byte[] blen = new byte[buffer.Length + 5];
                            Buffer.BlockCopy(Encoding.ASCII.GetBytes(buffer.Length.ToString("00000")), 0, blen, 0, 5);
                            Buffer.BlockCopy(buffer, 0, blen, 5, buffer.Length);
                            bw.Write(blen);
                        }
                        else if (_sSegment == "MCXFO")
                        {
                            byte[] blen = new byte[buffer.Length + 5];
                            Buffer.BlockCopy(Encoding.ASCII.GetBytes(buffer.Length.ToString("00000")), 0, blen, 0, 5);
                            Buffer.BlockCopy(buffer, 0, blen, 5, buffer.Length);
                            bw.Write(blen);
                        }

                        else
                        {
                            bw.Write(buffer);
                        }
                    }
                    else
                    {
                        // Same back-pressure test and segment dispatch as in ThreadPacketReceive.
                        if (_sSegment == "NSEEQ")
                        {
                            if ((Variables.NSECMReceive - Variables.NSECMProcess) <= Variables.nReadingSpeed)
                            {
                                NSECMProcess();
                            }
                        }
                        else if (_sSegment == "NSEFO")
                        {
                            if ((Variables.NSEFOReceive - Variables.NSEFOProcess) <= Variables.nReadingSpeed)
                            {
                                NSEFOProcess();
                            }
                        }
                        else if (_sSegment == "BSEEQ")
                        {
                            if ((Variables.BSECMReceive - Variables.BSECMProcess) <= Variables.nReadingSpeed)
                            {
                                BSECMProcess();
                            }
                        }
                        else if (_sSegment == "BSEFO")
                        {
                            if ((Variables.BSEFOReceive - Variables.BSEFOProcess) <= Variables.nReadingSpeed)
                            {
                                BSEFOProcess();
                            }
                        }
                        else if (_sSegment == "BSECD")
                        {
                            if ((Variables.BSECDReceive - Variables.BSECDProcess) <= Variables.nReadingSpeed)
                            {
                                BSECDProcess();
                            }
                        }
                        else if (_sSegment == "MCX")
                        {
                            if ((Variables.MCXReceive - Variables.MCXProcess) <= Variables.nReadingSpeed)
                            {
                                MCXProcess();
                            }
                        }
                        else if (_sSegment == "NCDEX")
                        {
                            if ((Variables.NCDEXReceive - Variables.NCDEXProcess) <= Variables.nReadingSpeed)
                            {
                                NCDEXProcess();
                            }
                        }
                        else if (_sSegment == "MCXCD")
                        {
                            if ((Variables.MCXCDReceive - Variables.MCXCDProcess) <= Variables.nReadingSpeed)
                            {
                                MCXCDProcess();
                            }
                        }
                        else if (_sSegment == "NSECD")
                        {
                            if ((Variables.NSECDReceive - Variables.NSECDProcess) <= Variables.nReadingSpeed)
                            {
                                NSECDProcess();
                            }
                        }
                        else if (_sSegment == "MCXEQ")
                        {
                            if ((Variables.MCXCMReceive - Variables.MCXCMProcess) <= Variables.nReadingSpeed)
                            {
                                MCXCMProcess();
                            }
                        }
                        else if (_sSegment == "MCXFO")
                        {
                            if ((Variables.MCXFOReceive - Variables.MCXFOProcess) <= Variables.nReadingSpeed)
                            {
                                MCXFOProcess();
                            }
                        }
                        else if (_sSegment == "DGCX")
                        {
                            if ((Variables.DGCXReceive - Variables.DGCXProcess) <= Variables.nReadingSpeed)
                            {
                                DGCXProcess();
                            }
                        }
                        else if (_sSegment == "NSECOM")
                        {
                            if ((Variables.NSECOMReceive - Variables.NSECOMProcess) <= Variables.nReadingSpeed)
                            {
                                NSECOMProcess();
                            }
                        }
                        else if (_sSegment == "BSECOM")
                        {
                            if ((Variables.BSECOMReceive - Variables.BSECOMProcess) <= Variables.nReadingSpeed)
                            {
                                BSECOMProcess();
                            }
                        }
                    }
                }
                // Re-armed only after the datagram has been queued or written, so tbuffer is free
                // again.
                EndPoint _EP2 = new IPEndPoint(IPAddress.Any, 0);
                Buffer.SetByte(tbuffer, 0, 0);
                s.BeginReceiveFrom(tbuffer, 0, tbuffer.Length, SocketFlags.Multicast, ref _EP2, new AsyncCallback(recvData), s);
            }
            catch (System.Exception a)
            {
                LogWriter.WriteLog(this, a);
            }
        }
        #endregion


        /// <summary>
        /// Closing the socket makes the blocking ReceiveFrom throw, which ends the receive thread.
        /// Every segment closes its socket, and the recording file is closed once the thread has
        /// ended.
        /// </summary>
        public void Stop()
        {
            try
            {
                _Udp.Close();
                _LocalThread.Join();
                // bw exists only when recording was enabled at construction.
                if (bw != null)
                {
                    bw.Close();
                }
            }
            catch (System.Exception ex)
            {
                // Any failure while closing or joining is logged instead of being thrown to the
                // caller.
                LogWriter.WriteLog(this, ex);
            }
        }
    }
}
