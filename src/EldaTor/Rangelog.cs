/*
 * Appends plain text lines to the file named by Support.RangelogFile: a startup line, start and
 * stop lines when a device enters or leaves range checking, and one line per range entry. Every
 * write goes through appendRangeLogEntry, which serialises access with a shared lock.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Net.NetworkInformation;
using EldaTor.Properties;
using AlroVo;
using System.Globalization;

namespace EldaTor
{
    /// <summary>
    /// Writes startup, range check state changes and range entries to the range log file
    /// </summary>
    internal class Rangelog
    {
        /// <summary>
        /// Shared by all callers, so concurrent appends within the process take turns on the file.
        /// </summary>
        static private object lockObject = new object();

        public static void notifyDordaDexStartup()
        {
            string line = "OMSC started at " + String.Format("{0:MM-dd-yyyy,HH:mm:ss}", DateTime.Now);
            appendRangeLogEntry(line);
        }

        /// <summary>
        /// Only the normal-to-rangechecking and rangechecking-to-normal transitions produce a line;
        /// any other pair is ignored.
        /// </summary>
        public static void notifyStatusChange(Device dev, Device.Stati oldState, Device.Stati newState)
        {
            string line;

            if ((oldState == Device.Stati.normal) && (newState == Device.Stati.rangechecking))
            {
                line = "RangeLog started for snr " + dev.Serialnumber + " at " + String.Format("{0:MM-dd-yyyy,HH:mm:ss}", DateTime.Now);
                appendRangeLogEntry(line);
            }

            if ((oldState == Device.Stati.rangechecking) && (newState == Device.Stati.normal))
            {
                line = "RangeLog stopped for snr " + dev.Serialnumber + " at " + String.Format("{0:MM-dd-yyyy,HH:mm:ss}", DateTime.Now);
                appendRangeLogEntry(line);
            }
        }

        /// <summary>
        /// Logs the serial number, the seconds since local midnight and the date. E.g. at
        /// 13:05:07.456 the span is 47107.456 s, which is rounded to 47107.46 and printed with a
        /// '.' separator whatever the current culture.
        /// </summary>
        public static void reportRangeEntry(Device dev)
        {
            DateTime date = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);
            TimeSpan period = DateTime.Now - date;
            NumberFormatInfo numberFormat = new NumberFormatInfo();
            numberFormat.NumberDecimalSeparator = ".";
            double  seconds = Math.Round(period.TotalMilliseconds / 1000, 2);
            string periodAsString = seconds.ToString("0.00", numberFormat);
            string line = dev.Serialnumber + ", " + periodAsString + ", " + String.Format("{0:MM-dd-yyyy}", DateTime.Now);
            appendRangeLogEntry(line);
        }

        /// <summary>
        /// Opens the file in append mode for each entry, creating it if absent, and closes it
        /// before releasing the lock.
        /// </summary>
        public static void appendRangeLogEntry(string text)
        {
            lock (lockObject)                                         
            {                                                         
            
                StreamWriter logFile = new StreamWriter(Support.RangelogFile, true);
                logFile.Write(text + System.Environment.NewLine);
                logFile.Close();
            }
        }
    }
}
