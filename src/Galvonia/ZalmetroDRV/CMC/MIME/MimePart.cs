/*
 * Holds one parsed multipart part, its headers and a slice of the source bytes, and turns that
 * slice into plain bytes according to its transfer encoding.
 */
using System;

using System.Collections.Generic;

using System.Text;

 

namespace GALVONIA.ZalmetroDRV.CMC.MIME

{

    struct MimePart

    {

        public IDictionary<string, string> headers;

        public ArraySegment<byte> data;

        /// <summary>

        /// Get the decoded data from this mime part, taking into account the Content-Transfer-Encoding header set

        /// </summary>

        /// <returns></returns>

        public ArraySegment<byte> GetDecoded()

        {

            string contentEncodingKey="content-transfer-encoding";

            // The lowercase key matches how MimeMultipart stores header names; with no encoding
            // header the raw slice is returned unchanged.
            if (!headers.ContainsKey(contentEncodingKey)) return data;

            string contentEncoding = headers[contentEncodingKey].ToLower();

            if (contentEncoding == "base64") return Base64.Decode(data);

            else if (contentEncoding == "8bit" || contentEncoding=="binary") return data;

            // The value is lowercased first, so 'BASE64' decodes, but any other value, such as
            // '7bit', throws.
            throw new NotImplementedException("Encoding "+contentEncoding+" is not implemented");

        }

    }

}
