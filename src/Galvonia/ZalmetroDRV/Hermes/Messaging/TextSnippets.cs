/*
 * Keeps an ordered list of single-line text snippets and serializes them into a UTF-8 text file
 * that the device stores as MessageTexts.txt. Every way of adding or replacing an item goes
 * through the InsertItem and SetItem overrides. These reject snippets containing a newline, so
 * each snippet occupies exactly one line of the file. SourceStream builds the file content anew on
 * each read.
 */
using System;
using System.Collections.Generic;
using System.Text;
using GALVONIA.ZalmetroDRV.Hermes.Data;
using System.IO;
using System.Collections.ObjectModel;

namespace GALVONIA.ZalmetroDRV.Hermes.Messaging
{
    /// <summary>
    /// Holds a list of snippets that can be used in device menu messaging
    /// </summary>
    internal class TextSnippets : System.Collections.ObjectModel.Collection<string>, IDataObject
    {

        public TextSnippets() { }
        public TextSnippets(IEnumerable<string> snippets)
        {
            foreach (string s in snippets)
            {
                Add(s);
            }
        }

        #region IDataObject Members

        /// <summary>
        /// Get the data object as stream which can be saved on the device
        /// </summary>
        /// <returns></returns>
        public Stream SourceStream
        {
            get
            {
                // Each access builds a fresh stream from the current items, and rewinding it lets
                // the caller read from the start.
                MemoryStream data = new MemoryStream();
                Save(data);
                data.Position = 0;
                return data;
            }
        }

        public string DeviceDataPath
        {
            get { return "MessageTexts.txt"; }
        }

        #endregion

        #region Management

        protected override void InsertItem(int index, string item)
        {
            VerifySnippet(item);
            base.InsertItem(index, item);
        }
        protected override void SetItem(int index, string item)
        {
            VerifySnippet(item);
            base.SetItem(index, item);
        }

        private void VerifySnippet(string item)
        {
            // Only '\n' is rejected; a carriage return passes.
            if (!(item.IndexOf('\n') == -1))
            {
                throw new InvalidOperationException("A text snippet must not contain a newline character");
            }
        }
        #endregion

        #region Serializing
        const string HEADER = "V1.0\n";

        private void Save(MemoryStream stream)
        {

            Encoding enc = Encoding.UTF8;

            WriteString(stream, enc, HEADER);
            foreach (string snippet in this.Items)
            {
                // For ["Hi", "Bye"] the stream holds "V1.0\nHi\nBye\n"; Encoding.GetBytes writes
                // no byte order mark.
                WriteString(stream, enc, snippet + "\n");
            }

            stream.Flush();
        }

        private void WriteString(MemoryStream stream, Encoding enc, string str)
        {
            byte[] data = enc.GetBytes(str);
            stream.Write(data, 0, data.Length);
        }
        #endregion
    }

}
