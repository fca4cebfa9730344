using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace LTP
{
    /// <summary>
    /// Relays queued LTP nodes over one shared UDP socket; the queue is a singly linked list
    /// guarded by sync.
    /// </summary>
    public static class Broadcast
    {
        #region Variables
        public static IPEndPoint _LocalEP = null;
        public static IPEndPoint _RemotEP = null;
        static UdpClient _Udp = null;

        static MyLinkList Front = null;
        static MyLinkList Rear = null;
        static volatile bool bRunning = false;
        static readonly Object sync = new Object();
        static Thread _Thread = null;      
        #endregion

        #region Packet Receive Process
        /// <summary>
        /// Initiate Send Thread
        /// </summary>
        /// <param name="pkt"></param>
        public static void SendPacket(MyLinkList pkt)
        {
            // Several segment threads call this at once, so append and worker start share one lock
            // to keep Front/Rear consistent.
            lock (sync)
            {
                try
                {
                    #region Prepare Queue
                    // The node arrives from a segment's update queue; its old link must not lead
                    // the sender on to nodes that are still to be queued here.
                    pkt.link = null;
                    if (Front == null)
                    {
                        Front = pkt;
                        Rear = Front;
                    }
                    else 
                    {
                        // Appending at Rear keeps packets in arrival order across all segments.
                        Rear.link = pkt;
                        Rear = pkt;
                    }
                    #endregion

                    // Only one sender thread runs at a time; bRunning is set under the lock so two
                    // callers cannot both start one.
                    if (!bRunning)
                    {
                        bRunning = true;
                        _Thread = new Thread(ResendData);
                        _Thread.Start();
                    }
                }
                catch (Exception ex) { LogWriter.WriteLog(ex); }
            }
        }

        /// <summary>
        /// Send Packet
        /// </summary>
        static void ResendData()
        {
            try
            {
                MyLinkList TempNode = null;

                // Dequeues under the lock that SendPacket appends under: a packet comes either
                // before the queue is seen empty and is sent here, or after bRunning is cleared and
                // starts a new thread.
                while (true)
                {
                    #region Reset Node
                    lock (sync)
                    {
                        if (Front == null) { bRunning = false; break; }
                        TempNode = Front;
                        Front = Front.link;
                    }
                    #endregion
                   
                    try
                    {
                        // Packets dequeued before StartServer has set the endpoint and socket are
                        // dropped, not kept.
                        if (_RemotEP != null && _Udp != null)
                        {
                            Byte[] data = TempNode.GetBytes();
                            if (data != null)
                            {
                                // Each node becomes one datagram; a send failure is logged and the
                                // loop moves on to the next node.
                                _Udp.Send(data, data.Length, _RemotEP);
                            }
                        }

                    }
                    catch (Exception ex) { LogWriter.WriteLog(ex); }
                }
            }
            catch (Exception ex)
            {
                GC.Collect();
                LogWriter.WriteLog(ex);
                // Cleared here only when the loop ends by an exception; after a clean end another
                // sender may already own the flag.
                lock (sync) { bRunning = false; }
            }
        }
        #endregion

        #region Broadcast Setup
        /// <summary>
        /// Start New Thread for UDP Im Alive
        /// </summary>
        public static void StartServer(string sRemotIP, Int32 nRemotPort, Int32 nLocalPort)
        {
            try
            {
                // IPAddress.Parse throws on a malformed address, and the exception is rethrown to
                // the caller.
                _RemotEP = new IPEndPoint(IPAddress.Parse(sRemotIP), nRemotPort);
                _LocalEP = new IPEndPoint(IPAddress.Any, nLocalPort);

                _Udp = new UdpClient();
                // ReuseAddress is set before Bind so the local port can be bound even if another
                // socket already holds it.
                _Udp.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                // Binding to IPAddress.Any fixes the source port of outgoing datagrams to
                // nLocalPort.
                _Udp.Client.Bind(_LocalEP);
            }
            catch (Exception ex) { throw ex; }
        }
        #endregion
    }
}
