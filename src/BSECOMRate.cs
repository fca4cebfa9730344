/*
 * Turns BSECOM broadcast packets into LTP updates and hands them to Broadcast under the segment
 * tag BSECOM. BcastDataProcess drains Variables.BSECOMFront and decodes each big-endian message
 * type. For types 2023 and 2020 it lets PACKET2023 extract records and queues each record with a
 * positive token of up to eight digits and a positive LTP. CreateLTPUpdateNode appends to the
 * BSECOMUpdate queue under a static lock and starts a SendUpdates thread when none runs. That
 * thread forwards nodes to Broadcast.SendPacket until the queue empties. bBSECOMRunning is cleared
 * when the packet loop ends by either path.
 */
using System;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading;

namespace LTP
{
    /// <summary>
     /// Class To Process BSECOM Data
     /// </summary>
    public class BSECOMRate
    {
        #region Variables
        private Thread _SendThread = null;
        /// <summary>
        /// Set before a sender starts and cleared when it finds the queue empty, both under sync,
        /// so one sender drains the queue at a time.
        /// </summary>
        private volatile bool bSendRunning = false;
        /// <summary>
        /// Static, so all instances share the lock over the static BSECOMUpdate queue.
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
                    if (Variables.BSECOMUpdateFront == null) { bSendRunning = false; break; }
                    TempList = Variables.BSECOMUpdateFront;
                    // Front advances before the hand-off because Broadcast.SendPacket sets the
                    // node's link to null.
                    Variables.BSECOMUpdateFront = Variables.BSECOMUpdateFront.link;
                }

                try
                {
                    // Every node from this class is sent tagged BSECOM.
                    TempList.sSegment = "BSECOM";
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
                // Rear can still point at a node already sent, so an empty Front resets both ends.
                if (Variables.BSECOMUpdateFront == null)
                {
                    Variables.BSECOMUpdateFront = TempList;
                    Variables.BSECOMUpdateRear = Variables.BSECOMUpdateFront;
                }
                else
                {
                    Variables.BSECOMUpdateRear.link = TempList;
                    Variables.BSECOMUpdateRear = TempList;
                }

                if (!bSendRunning)
                {
                    _SendThread = new Thread(SendUpdates);
                    // Set under the lock before Start so a concurrent append does not launch a
                    // second sender.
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
                // Drains until the front is null; BSECOMProcess counts each dequeued packet,
                // handled or not.
                while (Variables.BSECOMFront != null)
                {
                    #region Get Data From Queue
                    TempList = Variables.BSECOMFront;
                    Variables.BSECOMProcess++;

                    Variables.BSECOMFront = Variables.BSECOMFront.link;
                    #endregion

                    // The type sits in the first four bytes in network order; a shorter packet
                    // leaves null, the cast throws, and the catch ends the loop.
                    Int32 nMessageType = (Int32)RawDeserialize(TempList.data, 0, typeof(int));
                    nMessageType = IPAddress.NetworkToHostOrder(nMessageType);

                    if (nMessageType == 2023)
                    {
                        //1)create object for BSE capmarket packet 2023
                        PACKET2023 pk = new PACKET2023(TempList.data, 2023, "BSECOM");
                        LTPData[] tt = pk.Process2023();
                        if (tt != null)
                        {
                            for (int count = 0; count < tt.Length; count++)
                            {
                                // E.g. token 98765432 with LTP 3.10 is queued; token 0, a
                                // nine-digit token or LTP 0 is skipped but still counted.
                                if (tt[count].nToken > 0 && tt[count].nToken.ToString().Length <= 8 && tt[count].nLtp > 0)//New Condition Added for BSE COMMODITY LTP Invalid
                                {
                                    CreateLTPUpdateNode(tt[count]);
                                }
                                nTotalRecords++;
                            }
                        }
                    }
                    else if (nMessageType == 2020)
                    {
                        //2)create object for BSE capmarket packet 2020
                        PACKET2023 pk = new PACKET2023(TempList.data, 2020, "BSECOM");
                        // Type 2020 reuses PACKET2023, built with code 2020 and read through
                        // Process2020.
                        LTPData[] tt = pk.Process2020();
                        if (tt != null)
                        {
                            for (int count = 0; count < tt.Length; count++)
                            {
                                if (tt[count].nToken > 0 && tt[count].nToken.ToString().Length <= 8 && tt[count].nLtp > 0)//New Condition Added for BSE COMMODITY LTP Invalid
                                {
                                    CreateLTPUpdateNode(tt[count]);
                                }
                                nTotalRecords++;
                            }
                        }
                    }
                }
            }
            catch (Exception ex) { LogWriter.WriteLog(this, ex); }
            finally { Variables.bBSECOMRunning = false; }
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
                // Too small a buffer yields null, and any marshalling error is logged and also
                // yields null.
                if (rawsize > rawData.Length)
                {
                    return null;
                }
                // Copying to unmanaged memory lets PtrToStructure apply the marshalled layout; the
                // block is freed once the object is built.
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
