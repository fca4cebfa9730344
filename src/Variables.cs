/*
 * Holds process-wide static state with no locking of its own: settings that Main fills from
 * appSettings, OpenFAST template state, and the same seven fields for each of fourteen segment
 * prefixes. As NSECMRate shows for its segment, a decoder drains the packet queue from Front and
 * appends to the update queue under its own lock, and a sender thread empties that queue. The
 * Receive and Process counters measure how far decoding lags reception.
 */
using OpenFAST;
using OpenFAST.Template.Loader;

namespace LTP
{
    /// <summary>
    /// Settings read at start and, per segment, the packet queue (Front/Rear), the update queue
    /// (UpdateFront/UpdateRear), the received and processed counters and the processor's running
    /// flag.
    /// </summary>
    public static class Variables
    {
        /// <summary>
        /// These defaults apply only until Main assigns the FIX, XceedKey, CreateFile and
        /// ReadingSpeed settings. A missing ReadingSpeed makes int.Parse throw there.
        /// </summary>
        public static string FIX = "N";
        public static string XceedKey = string.Empty;
        public static string sCreateFile = "N";
        public static int nReadingSpeed = 500;

        /// <summary>
        /// Each Context owns a TemplateRegistry, which MessageInputStream.ReadMessage uses to look
        /// up template ids. Each loader fills its own registry from template XML, and RegisterAll
        /// can copy those templates into a context.
        /// </summary>
        public static Context context;
        public static Context contextmcx;
        public static XmlMessageTemplateLoader templateLoader;
        public static XmlMessageTemplateLoader templateLoadermcx;

        /// <summary>
        /// NSECMRate.BcastDataProcess drains the packet queue from NSECMFront. The update queue is
        /// appended at NSECMUpdateRear and drained from NSECMUpdateFront, both under NSECMRate's
        /// lock.
        /// </summary>
        public static MyLinkList NSECMFront, NSECMRear, NSECMUpdateFront, NSECMUpdateRear;
        /// <summary>
        /// NSECMProcess advances once per packet taken. When NSECMReceive exceeds it by more than
        /// 10000, BcastDataProcess drops the queue and copies NSECMReceive into NSECMProcess.
        /// </summary>
        public static long NSECMReceive, NSECMProcess;
        /// <summary>
        /// BcastDataProcess clears this in its finally block, so it reads false once no drain is in
        /// progress.
        /// </summary>
        public static volatile bool bNSECMRunning;

        /// <summary>
        /// Every other segment repeats the NSECM layout under its own prefix, and no field is
        /// shared between segments.
        /// </summary>
        public static MyLinkList NSEFOFront, NSEFORear, NSEFOUpdateFront, NSEFOUpdateRear;
        public static long NSEFOReceive, NSEFOProcess;
        public static volatile bool bNSEFORunning;

        public static MyLinkList NSECDFront, NSECDRear, NSECDUpdateFront, NSECDUpdateRear;
        public static long NSECDReceive, NSECDProcess;
        public static volatile bool bNSECDRunning;

        public static MyLinkList NSECOMFront, NSECOMRear, NSECOMUpdateFront, NSECOMUpdateRear;
        public static long NSECOMReceive, NSECOMProcess;
        public static volatile bool bNSECOMRunning;

        public static MyLinkList BSECMFront, BSECMRear, BSECMUpdateFront, BSECMUpdateRear;
        public static long BSECMReceive, BSECMProcess;
        public static volatile bool bBSECMRunning;

        public static MyLinkList BSEFOFront, BSEFORear, BSEFOUpdateFront, BSEFOUpdateRear;
        public static long BSEFOReceive, BSEFOProcess;
        public static volatile bool bBSEFORunning;

        public static MyLinkList BSECDFront, BSECDRear, BSECDUpdateFront, BSECDUpdateRear;
        public static long BSECDReceive, BSECDProcess;
        public static volatile bool bBSECDRunning;

        public static MyLinkList BSECOMFront, BSECOMRear, BSECOMUpdateFront, BSECOMUpdateRear;
        public static long BSECOMReceive, BSECOMProcess;
        public static volatile bool bBSECOMRunning;

        public static MyLinkList MCXFront, MCXRear, MCXUpdateFront, MCXUpdateRear;
        public static long MCXReceive, MCXProcess;
        public static volatile bool bMCXRunning;

        public static MyLinkList MCXCMFront, MCXCMRear, MCXCMUpdateFront, MCXCMUpdateRear;
        public static long MCXCMReceive, MCXCMProcess;
        public static volatile bool bMCXCMRunning;

        public static MyLinkList MCXFOFront, MCXFORear, MCXFOUpdateFront, MCXFOUpdateRear;
        public static long MCXFOReceive, MCXFOProcess;
        public static volatile bool bMCXFORunning;

        public static MyLinkList MCXCDFront, MCXCDRear, MCXCDUpdateFront, MCXCDUpdateRear;
        public static long MCXCDReceive, MCXCDProcess;
        public static volatile bool bMCXCDRunning;

        public static MyLinkList NCDEXFront, NCDEXRear, NCDEXUpdateFront, NCDEXUpdateRear;
        public static long NCDEXReceive, NCDEXProcess;
        public static volatile bool bNCDEXRunning;

        public static MyLinkList DGCXFront, DGCXRear, DGCXUpdateFront, DGCXUpdateRear;
        public static long DGCXReceive, DGCXProcess;
        public static volatile bool bDGCXRunning;
    }
}
