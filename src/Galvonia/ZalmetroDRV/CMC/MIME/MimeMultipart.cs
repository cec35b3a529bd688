/*
 * Splits a multipart body, given as raw bytes and its boundary string, into parts whose data are
 * slices of the original array. Parse scans for '--' plus the boundary, and each boundary closes
 * the part that began after the previous one. ProcessPart then reads that part's header lines up
 * to the blank line. Parse replaces the parts list on each call and must run before Parts,
 * PartsByName or FindPartWithContentType are used.
 */
using System;

using System.Collections.Generic;

using System.Text;

using System.Text.RegularExpressions;

 

namespace GALVONIA.ZalmetroDRV.CMC.MIME

{

    class MimeMultipart

    {

        IList<MimePart> _mimeParts;

        static readonly byte[] bdoubledash = { (byte)'-', (byte)'-' };

        static readonly byte[] bcrlf = { 0x0d, 0x0a };

 

        /// <summary>

        /// Get a list of all the parts in this message

        /// </summary>

        public IList<MimePart> Parts { get { return _mimeParts; } }

 

        /// <summary>

        /// Get a IDictionary mapping the 'name' attribute of the parts to the part itself

        /// </summary>

        public Dictionary<string, MimePart> PartsByName

        {

            // Builds a new dictionary on every call from the name attribute of each part's
            // content-disposition header. Parts without that header or attribute are left out, and
            // for a repeated name the first part wins.
            get

            {

                Dictionary<string, MimePart> ret= new Dictionary<string,MimePart>();

                foreach(MimePart part in _mimeParts)

                {

                    if (!part.headers.ContainsKey("content-disposition")) continue;

                    string headerLine = part.headers["content-disposition"];

                    string nameAttrib= ParseNameFromHeaderLine(headerLine);

                    if(nameAttrib!=null && !ret.ContainsKey(nameAttrib)) ret.Add(nameAttrib, part);

                }

                return ret;

            }

        }

 

        /// <summary>

        /// Find the first part that has the 'content-type' header value that

        /// starts with given contentType

        /// </summary>

        /// <param name="contentType">content-type value to search for</param>

        /// <returns></returns>

        public MimePart? FindPartWithContentType(string contentType)

        {

            foreach (MimePart part in _mimeParts)

            {

                if (!part.headers.ContainsKey("content-type")) continue;

                string contentTypeHdr = part.headers["content-type"];

                // StartsWith(string) is a case-sensitive, culture-aware comparison, so 'text/xml'
                // does not match a header value of 'Text/XML'.
                if (contentTypeHdr.StartsWith(contentType)) return part;

            }

 

            return null;

        }

 

        /// <summary>
        /// Example with boundary 'xyz' and bytes '--xyz\r\nA: b\r\n\r\nhello\r\n--xyz--': the
        /// boundary at 0 is followed by CRLF, so partstart becomes 7. The boundary at 22 closes
        /// that part at 20, after the CRLF in front of it is dropped, so ProcessPart gets start 7
        /// and length 13. The '--' at 27 then ends parsing.
        /// </summary>
        public void Parse(string boundary, byte[] stream)

        {

            if (boundary == null) throw new ArgumentNullException("boundary cannot be null");

 

            _mimeParts = new List<MimePart>();

 

            int partstart = 0;

            byte[] bBoundary = Encoding.ASCII.GetBytes("--"+boundary);

 

            int startpos = 0;

            while (startpos < stream.Length)

            {

                int dashpos = Array.IndexOf<byte>(stream, (byte)'-', startpos);

                if (dashpos == -1) throw new Exception("MIME parse error: boundary prefix not found");

 

                // partstart stays 0 until the first boundary line is read, so any preamble before
                // it never becomes a part.
                if (ArrayMatch(stream, dashpos, bBoundary))

                {

                    // Boundary found...

                    if (partstart!=0)

                    {

                        // process a part

                        int partend = ArrayMatch(stream, dashpos - 2, bcrlf) ? dashpos - 2 : dashpos;
                        // The CRLF before a boundary belongs to the delimiter, so partend is
                        // pulled back two bytes when it is present, and the part data does not end
                        // with it.
                        ProcessPart(stream, partstart, partend - partstart);

                    }

 

                    // Only a CRLF directly after the boundary opens a new part; anything other
                    // than CRLF or '--' falls through to the exception below.
                    if (ArrayMatch(stream,dashpos+bBoundary.Length,bcrlf))

                    {

                        // carrier return line break

                        partstart = dashpos + bBoundary.Length + 2;

                        startpos = partstart;

                        continue;

                    }

 

                    if (ArrayMatch(stream, dashpos + bBoundary.Length, bdoubledash))

                    {

                        // double dash at the end, the end has been reached

                        return;

                    }

 

                    throw new Exception("MIME parse error: unexpected data after boundary");

                }

                else

                {

                    // A dash that does not begin the boundary, such as one inside part data, is
                    // skipped and the search resumes just after it.
                    startpos = dashpos + 1;

                    continue;

                }

            }

        }

 

        /// <summary>
        /// Reads header lines from start, each ending at the next CR and assumed to be followed by
        /// LF. A line without a colon is ignored, and a name seen twice makes Dictionary.Add throw.
        /// The first empty line ends the headers, and the rest up to start+length becomes data. In
        /// the Parse example, header a = b is stored, the empty line moves startloc to 15, and data
        /// is 'hello' with length 5.
        /// </summary>
        private void ProcessPart(byte[] stream, int start, int length)

        {

            MimePart part=new MimePart();

            part.headers = new Dictionary<string, string>();

            int startloc = start;

            while(startloc < start+length)

            {

                int lfpos=Array.IndexOf<byte>(stream, (byte)0x0d, startloc);

                if (lfpos == -1) throw new Exception("Parse error when reading MIME part headers");

 

                string line = Encoding.ASCII.GetString(stream, startloc, lfpos - startloc);

                string[] lineparts = line.Split(new char[] { ':' }, 2);

                if (lineparts.Length == 2)

                {

                    part.headers.Add(lineparts[0].ToLower(), lineparts[1].Trim());

                }

 

                startloc = lfpos + 2;

 

                if (line.Length == 0) break; // this is end of headers and start of data

            }

 

            part.data = new ArraySegment<byte>(stream, startloc, (start + length) - startloc);

            _mimeParts.Add(part);

        }

 

        /// <summary>
        /// Returns false, instead of reading past the end, when fewer than bmatch.Length bytes
        /// remain from pos.
        /// </summary>
        private static bool ArrayMatch(byte[] array, int pos, byte[] bmatch)

        {

            if (array.Length - pos < bmatch.Length) return false;

            for (int i = 0; i < bmatch.Length;i++)

            {

                if (array[i + pos] != bmatch[i]) return false;

            }

            return true;

        }

 

        /// <summary>

        /// Parse attribute value from a MIME-like header line, for example:

        /// multipart/alternative; boundary="--xxx-ABC--" , would return "--xxx-ABC--" if attribName=boundary

        /// </summary>

        /// <param name="headerLine">The header line to be parsed</param>

        /// <param name="attribName">Name of the attribute to return (boundary)</param>

        /// <returns>null if cannot find the attribute, attribute value if success.</returns>

        public static string ParseAttributeFromHeaderLine(string headerLine, string attribName)

        {

            // attribName goes into the pattern as regex text. The unquoted form needs a first
            // character that is not a quote plus at least one more character before ';' or
            // whitespace, so 'boundary=abc123;' yields 'abc123'. A quoted value fails here and is
            // matched by the second form, so 'name="file1"' yields 'file1'.
            Regex nonQuotedBoundaryRegex = new Regex(attribName+"=([^\"][^;\\s]+)",RegexOptions.IgnoreCase);

            Regex quotedBoundaryRegex = new Regex(attribName + "=\"([^\"]+)\"", RegexOptions.IgnoreCase); ;

 

            Match m = nonQuotedBoundaryRegex.Match(headerLine);

            if (m.Success)

            {

                return m.Groups[1].Value;

            }

            else

            {

                m = quotedBoundaryRegex.Match(headerLine);

                if (m.Success)

                {

                    return m.Groups[1].Value;

                }

                else

                {

                    return null;

                }

            }

        }

 

        public static string ParseBoundaryFromHeaderLine(string headerLine)

        {

            return ParseAttributeFromHeaderLine(headerLine, "boundary");

        }

        public static string ParseNameFromHeaderLine(string headerLine)

        {

            return ParseAttributeFromHeaderLine(headerLine, "name");

        }

 

    }

}
