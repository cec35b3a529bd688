/*
 * Static helpers that build telegram log lines in a StringBuilder. A direction arrow, a timestamp
 * and a barred name form the header. The data bytes follow as hex values separated by bars, or a
 * placeholder text when the data is marked sensitive. AppendLog writes the header and then the
 * plain data; the four-argument AppendLogData is the overload that hides sensitive bytes.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Runtime.CompilerServices;


namespace GALVONIA.ZalmetroDRV.Utils.Logging
{
	abstract class OMTeleLogFormater
	{
        internal static void AppendLogDirection(StringBuilder sbTarget, bool input)
        {
            if (input)
                sbTarget.Append("---> ");
            else
                sbTarget.Append("<--- ");
        }

        /// <summary>
        /// Synchronized on a static method locks on the type, so concurrent callers format their
        /// timestamps one at a time.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        internal static void AppendLogTime(StringBuilder sbTarget)
        {
            DateTime now = new DateTime(DateTime.Now.Ticks);
            // Abbreviated day and month names come first, then the day number and the time. The
            // quoted colons stay literal whatever the culture's time separator is, and
            // milliseconds follow after a dot.
            sbTarget.Append(now.ToString("ddd MMM dd HH':'mm':'ss"));
            sbTarget.Append(".");
            sbTarget.Append(now.Millisecond.ToString());
        }

        internal static void AppendLogName(StringBuilder sbTarget, string name)
        {
            sbTarget.Append(" |--");
            sbTarget.Append(name);
            sbTarget.Append("--|");
        }

        internal static void AppendLogData(StringBuilder sbTarget, IList<byte> data)
        {
            // Null data adds nothing, leaving the header as the whole line.
            if (data == null) return;
            
            for (int i = 0; i < data.Count; i++)
                {
                    // Bytes print as uppercase hex without padding, so 0x0A shows as "A|" and 0xFF
                    // as "FF|".
                    sbTarget.Append(data[i].ToString("X"));
                    sbTarget.Append("|");
                }                
        }

        internal static void AppendLogData(StringBuilder sbTarget, IList<byte> data, bool isSensitive, bool isCompressed)
        {
            // For sensitive data the bytes are never read; only a placeholder is written, noting
            // compression when that flag is set.
            if (isSensitive)
                AppendLogDataSensitive(sbTarget, isCompressed);
            else
                AppendLogData(sbTarget, data);
        }

        internal static void AppendLogDataSensitive(StringBuilder sbTarget, bool compressed)
        {
            if (compressed)
                sbTarget.Append("Sensitive data compressed");
            else
                sbTarget.Append("Sensitive data");
        }

        internal static void AppendLogHeader(StringBuilder sbTarget, bool input, string name)
        {
            OMTeleLogFormater.AppendLogDirection(sbTarget, input);
            OMTeleLogFormater.AppendLogTime(sbTarget);
            OMTeleLogFormater.AppendLogName(sbTarget, name);
        }

        internal static void AppendLog(StringBuilder sbTarget, bool input, string name, IList<byte> data)
        {
            OMTeleLogFormater.AppendLogHeader(sbTarget, input, name);
            OMTeleLogFormater.AppendLogData(sbTarget, data);
        }
	}
}
