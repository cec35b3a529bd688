using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace AlroVo
{
    /// <summary>
    /// The program's log: every line goes, with its time, to ZalmetroLog.txt in the
    /// documents folder of the program.
    /// </summary>
    internal static class ZalmetroLog
    {
        /// <summary>
        /// The topics a line may be filed under.
        /// </summary>
        internal enum LogType
        {
            Statechange,
            ConnectionDetails,
            ChannelChanging,
            FirmwareVersionInfo,
            FirmewareUpdateInfo,
            FirmewareWriteDatagramm,
            FirmewareFileInfo,
            FirmwareUpdateFinishedMessage,
            FileIO,
            RouterDetails
        }

        private static readonly object lockObject = new object();

        public static string LogFile
        {
            get { return Path.Combine(Support.SystemCenterInMyDocuments, "ZalmetroLog.txt"); }
        }

        public static void WriteLine(string text)
        {
            lock (lockObject)
            {
                try
                {
                    File.AppendAllText(LogFile, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + text + Environment.NewLine);
                }
                catch (IOException)
                {
                    // a log line that cannot be written must not stop the program
                }
            }
        }

        public static void log(LogType type, string text)
        {
            WriteLine(type + ": " + text);
        }

        public static void log(LogType type, byte[] data)
        {
            log(type, ByteArrayToString(data));
        }

        /// <summary>
        /// The bytes as hex pairs separated by blanks, e.g. "1B FB 00".
        /// </summary>
        public static string ByteArrayToString(byte[] data)
        {
            if (data == null) return String.Empty;
            StringBuilder sb = new StringBuilder();
            foreach (byte b in data)
            {
                if (sb.Length > 0) sb.Append(' ');
                sb.Append(b.ToString("X2"));
            }
            return sb.ToString();
        }

        public static string GetStackTrace()
        {
            return new StackTrace(1, true).ToString();
        }
    }
}
