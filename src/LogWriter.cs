/*
 * Appends timestamped text lines to one log file per run, logs\<dd-MM-yyyy>\<HHmmss>.log below the
 * current directory. The path is fixed when the class is first used. The three WriteLog overloads
 * share one lock so lines from different threads don't interleave, and each opens the file, writes
 * one ASCII line and closes it. Log turns an exception and its inner exceptions into one text
 * block and passes it to WriteLog(string).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

namespace LTP
{
    public static class LogWriter
    {
        private static object _syncObject = new object();
        private static string vsLogFileName;
        /// <summary>
        /// Runs once, before first use, so a run that crosses midnight keeps writing into the
        /// folder of its start date.
        /// </summary>
        static LogWriter()
        {
            vsLogFileName = GetLogFileName();
        }
        private static string GetLogFileName()
        {
            // "HH" is the 24-hour clock, so runs started twelve hours apart get files of their own.
            return GetLogPath() + "\\" + DateTime.Now.ToString("HHmmss") + ".log";
        }
        /// <summary>
        /// Creates each folder level only when it is missing. The date folder uses the date at the
        /// time of the call.
        /// </summary>
        public static string GetLogPath()
        {
            string sLogPath = Directory.GetCurrentDirectory();
            sLogPath = sLogPath + "\\" + "logs";
            if (!Directory.Exists(sLogPath))
            {
                Directory.CreateDirectory(sLogPath);
            }
            sLogPath = sLogPath + "\\" + DateTime.Now.ToString("dd-MM-yyyy");
            if (!Directory.Exists(sLogPath))
            {
                Directory.CreateDirectory(sLogPath);
            }
            return sLogPath;
        }
        public static void WriteLog(System.Object sender, System.Exception ex)
        {
            lock (_syncObject)
            {
                if (vsLogFileName == null)
                {
                    vsLogFileName = GetLogFileName();
                }
                // FileMode.Append creates the file if it is missing. The file is opened and closed
                // for each line, so no handle stays open between writes.
                FileStream fs = File.Open(vsLogFileName, FileMode.Append, FileAccess.Write);
                string sLine = DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss") + "            " + sender.ToString() + "                    " + ex.Message + "         " + ex.StackTrace + "\r\n";
                // ASCII encoding turns any non-ASCII character in the message or stack trace into
                // '?'.
                Byte[] bt = System.Text.Encoding.ASCII.GetBytes(sLine);
                fs.Write(bt, 0, bt.Length);
                fs.Close();
            }
        }
        public static void WriteLog(System.Exception ex)
        {
            lock (_syncObject)
            {
                if (vsLogFileName == null)
                {
                    vsLogFileName = GetLogFileName();
                }
                FileStream fs = File.Open(vsLogFileName, FileMode.Append, FileAccess.Write);
                string sLine = DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss") + "                    " + ex.Message + "         " + ex.StackTrace + "\r\n";
                Byte[] bt = System.Text.Encoding.ASCII.GetBytes(sLine);
                fs.Write(bt, 0, bt.Length);
                fs.Close();
            }
        }
        public static void WriteLog(string ex)
        {
            lock (_syncObject)
            {
                if (vsLogFileName == null)
                {
                    vsLogFileName = GetLogFileName();
                }
                FileStream fs = File.Open(vsLogFileName, FileMode.Append, FileAccess.Write);
                string sLine = DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss") + "                    " + ex + "\r\n";
                Byte[] bt = System.Text.Encoding.ASCII.GetBytes(sLine);
                fs.Write(bt, 0, bt.Length);
                fs.Close();
            }
        }
        /// <summary>
        /// Each level is written as type, message and stack trace blocks, outermost first. Any
        /// exception from formatting or writing is swallowed, so this never throws to its caller.
        /// </summary>
        public static void Log(Exception exception)
        {
            try
            {
                if (exception != null)
                {
                    var sb = new StringBuilder();
                    sb.Append("Exception Type" + Environment.NewLine);
                    sb.Append(exception.GetType().Name);
                    sb.Append(Environment.NewLine + Environment.NewLine);

                    sb.Append("Message" + Environment.NewLine);
                    sb.Append(exception.Message + Environment.NewLine + Environment.NewLine);

                    sb.Append("Stack Trace" + Environment.NewLine);
                    sb.Append(exception.StackTrace + Environment.NewLine + Environment.NewLine);

                    // Follows InnerException until it is null and appends one block per level.
                    for (Exception inner = exception.InnerException; inner != null; inner = inner.InnerException)
                    {
                        sb.Append("Exception Type" + Environment.NewLine);
                        sb.Append(inner.GetType().Name);
                        sb.Append(Environment.NewLine + Environment.NewLine);
                        sb.Append("Message" + Environment.NewLine);
                        sb.Append(inner.Message + Environment.NewLine + Environment.NewLine);

                        sb.Append("Stack Trace" + Environment.NewLine);
                        sb.Append(inner.StackTrace + Environment.NewLine + Environment.NewLine);
                    }

                    WriteLog(sb.ToString());
                }
            }
            catch (Exception)
            {
            }
        }

    }

}
