/*
 * Turns BSE currency broadcast packets into LTP updates and hands them on to Broadcast for
 * sending. BcastDataProcess drains the Variables.BSECDFront packet queue and reads each packet's
 * big-endian message type. For types 2023 and 2020 it lets PACKET2023 extract records and gives
 * each record that passes a token and price check to CreateLTPUpdateNode. That method appends the
 * record to the Variables.BSECDUpdateFront queue under a static lock and starts a SendUpdates
 * thread when none is running. The sender tags each node with segment BSECD and gives it to
 * Broadcast.SendPacket until the queue is empty. bBSECDRunning is cleared whenever the packet loop
 * ends, normally or by an exception.
 */
using System;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading;

namespace LTP
{
    /// <summary>
     /// Class To Process BSECD Data
     /// </summary>
    public class BSECDRate
    {
        #region Variables
        /// <summary>
        /// Replaced by each new sender; a SendUpdates run ends by itself once the update queue is
        /// empty, and a later append starts another.
        /// </summary>
        private Thread _SendThread = null;
        /// <summary>
        /// Set before a sender starts and cleared when it finds the queue empty, both under sync,
        /// so at most one SendUpdates loop drains BSECDUpdateFront at a time.
        /// </summary>
        private volatile bool bSendRunning = false;
        /// <summary>
        /// Static, so every BSECDRate instance shares one lock over the static update queue held in
        /// Variables.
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
                    if (Variables.BSECDUpdateFront == null) { bSendRunning = false; break; }
                    TempList = Variables.BSECDUpdateFront;
                    // Front is advanced while still holding the lock and before the hand-off,
                    // because Broadcast.SendPacket sets the node's link to null; reading the link
                    // after sending would lose the rest of the queue.
                    Variables.BSECDUpdateFront = Variables.BSECDUpdateFront.link;
                }

                try
                {
                    // The segment tag is set just before sending, so every node this class queues
                    // goes out as BSECD.
                    TempList.sSegment = "BSECD";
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
                // A null Front means empty even though Rear may still point at the last node the
                // sender took, so both ends are reset to the new node.
                if (Variables.BSECDUpdateFront == null)
                {
                    Variables.BSECDUpdateFront = TempList;
                    Variables.BSECDUpdateRear = Variables.BSECDUpdateFront;
                }
                else
                {
                    Variables.BSECDUpdateRear.link = TempList;
                    Variables.BSECDUpdateRear = TempList;
                }

                if (!bSendRunning)
                {
                    _SendThread = new Thread(SendUpdates);
                    // The flag is set inside the lock and before Start, so an append that arrives
                    // while the thread spins up sees it and does not start a second sender.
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
                // Loops until the packet queue's front is null; BSECDProcess counts every dequeued
                // packet, including those of types ignored below.
                while (Variables.BSECDFront != null)
                {
                    #region Get Data From Queue
                    TempList = Variables.BSECDFront;
                    Variables.BSECDProcess++;

                    Variables.BSECDFront = Variables.BSECDFront.link;
                    #endregion

                    // The first four bytes hold the type in network order; e.g. bytes 00 00 07 E7
                    // become 2023 after NetworkToHostOrder. A packet under four bytes makes
                    // RawDeserialize return null, the unboxing cast throws, and the catch ends the
                    // loop.
                    Int32 nMessageType = (Int32)RawDeserialize(TempList.data, 0, typeof(int));
                    nMessageType = IPAddress.NetworkToHostOrder(nMessageType);

                    #region Currency - BSE
                    // Only types 2023 and 2020 are handled; any other packet is dropped without
                    // counting a record.
                    if (nMessageType == 2023)
                    {
                        //1)create object for BSE currency packet 2023
                        PACKET2023 pk = new PACKET2023(TempList.data, 2023, "BSECD");
                        LTPData[] tt = pk.Process2023();
                        if (tt != null)
                        {
                            for (int count = 0; count < tt.Length; count++)
                            {
                                // Only positive tokens of up to 8 digits with a positive LTP are
                                // forwarded; rejected records still increment nTotalRecords.
                                if (tt[count].nToken > 0 && tt[count].nToken.ToString().Length <= 8 && tt[count].nLtp > 0)//Skip Invalid Token Or LTP
                                {
                                    CreateLTPUpdateNode(tt[count]);
                                }
                                nTotalRecords++;
                            }
                        }
                    }
                    else if (nMessageType == 2020)
                    {
                        //2)create object for BSE currency packet 2020
                        PACKET2023 pk = new PACKET2023(TempList.data, 2020, "BSECD");
                        // Type 2020 goes through the same PACKET2023 class, built with code 2020
                        // and read with Process2020.
                        LTPData[] tt = pk.Process2020();
                        if (tt != null)
                        {
                            for (int count = 0; count < tt.Length; count++)
                            {
                                // E.g. token 123456789 has nine digits and is skipped, while token
                                // 12345678 with LTP 1.25 is queued.
                                if (tt[count].nToken > 0 && tt[count].nToken.ToString().Length <= 8 && tt[count].nLtp > 0)//Skip Invalid Token Or LTP
                                {
                                    CreateLTPUpdateNode(tt[count]);
                                }
                                nTotalRecords++;
                            }
                        }
                    }
                    #endregion
                }
            }
            catch (Exception ex) { LogWriter.WriteLog(this, ex); }
            finally { Variables.bBSECDRunning = false; }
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
                // A buffer smaller than the struct yields null instead of an exception, and any
                // marshalling error is logged and also yields null, so callers that cast the
                // result must expect it.
                if (rawsize > rawData.Length)
                {
                    return null;
                }
                // The bytes are copied to unmanaged memory so PtrToStructure can build the object
                // from the type's marshalled layout; the memory is freed once the object exists.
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
