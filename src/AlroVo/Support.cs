using System;
using System.IO;

namespace AlroVo
{
    /// <summary>
    /// Where the program keeps its files.
    /// </summary>
    internal static class Support
    {
        /// <summary>
        /// The program's folder in the user's documents; made when it is missing.
        /// </summary>
        public static string SystemCenterInMyDocuments
        {
            get
            {
                string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "SystemCenter");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static string RangelogFile
        {
            get { return Path.Combine(SystemCenterInMyDocuments, "rangelog.csv"); }
        }
    }
}
