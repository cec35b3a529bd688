/*
 * A small HTTP/1.1 server built on TcpListener and NLog. Each accept thread takes one client,
 * starts a replacement accept thread, and then calls ProcessClient in a loop on that connection,
 * so requests on one connection are handled in order. ProcessClient parses the request line,
 * headers and body from a per-connection byte buffer. It then raises RequestReceivedEvent with an
 * HttpResponse bound to the same stream. The handler fills in the response and calls PushResponse,
 * which adds Content-Length and has the server write the status line, headers and body.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.IO;
using System.Text;
using System.Collections.Generic;

using NLog;

namespace GALVONIA.ZalmetroDRV.CMC.HTTPd
{
    class HttpRequest
    {
        public string Method;
        public string URL;

        public Dictionary<string, string> Headers;
        public byte[] Body;

        /// <summary>
        /// Returns 0 when the header is absent, which is the case for requests other than POST and
        /// PUT. It relies on ProcessClient storing header names in lowercase, and a non-numeric
        /// value throws from long.Parse.
        /// </summary>
        public long ContentLength {
            get {
                if (!Headers.ContainsKey("content-length"))
                    return 0;
                return long.Parse(Headers["content-length"]);
            }
        }

        /// <summary>
        /// Decodes the body as UTF-8, and returns null when the request carried no body.
        /// </summary>
        public string BodyAsString {
            get {
                if (Body != null)
                    return System.Text.Encoding.UTF8.GetString(Body);
                return null;
            }
        }
    }
    class HttpResponse
    {
        private Stream _stream;
        private HttpServer _server;

        public int StatusCode {
            get { return _statusCode; }
            set { _statusCode = value; }
        }
        public string StatusText {
            get { return _statusText; }
            set { _statusText = value; }
        }
        public byte[] ResponseBody {
            get { return _body;  }
            set { _body = value; }
        }
        public Dictionary<string, string> Headers {
            get { return _headers; }
        }

        private Dictionary<string, string> _headers = new Dictionary<string, string>();
        private byte[] _body = null;
        private int _statusCode = 200;
        private string _statusText = "OK";

        /// <summary>
        /// Every response starts with a Server header and the defaults of status 200 and "OK".
        /// </summary>
        public HttpResponse(HttpServer server, Stream stream)
        {
            _server = server;
            _stream = stream;
            
            AddHeader("Server", "ZalmetroDRV");
        }

        /// <summary>
        /// Names are stored in lowercase, and Dictionary.Add throws ArgumentException on a
        /// duplicate, so the same header cannot be added twice in any letter case.
        /// </summary>
        public void AddHeader(string name, string value) {
            _headers.Add(name.ToLower(), value);
        }
        /// <summary>
        /// Content-Length is taken from the body at push time, so the body must be set first. A
        /// second call throws, because the Content-Length header already exists.
        /// </summary>
        public void PushResponse() {
            if (_body != null)
                AddHeader("Content-Length", _body.Length.ToString());
            else
                AddHeader("Content-Length", "0");

            _server.PushResponse(_stream, this);
        }
    }

    class HttpServer
    {
        public event RequestReceivedEvent RequestReceivedEvent;

        private static Logger _logger = LogManager.GetLogger("GALVONIA.ZalmetroDRV.CMC.HTTPd.HttpServer");

        /// <summary>
        /// AcceptThread counts itself before this check, so at most this many threads get past the
        /// wait at once.
        /// </summary>
        private static readonly int MAX_ALLOWED_THREADS = 10;               // Max number of threads allowed to run simultainously
        /// <summary>
        /// The limit covers every byte held in the connection buffer during header parsing,
        /// including lines already parsed and any body bytes that arrived with the headers.
        /// </summary>
        private static readonly int MAX_REQUEST_HEADERS_LENGTH = 512 * 1024; // 512 kb max allowed headers length
        /// <summary>
        /// 40 * 1024 * 1024 = 41,943,040 bytes.
        /// </summary>
        private static readonly int MAX_REQUEST_BODY_LENGTH = 40 * 1024 *1024; // Max Req. Body length (40 mb * 1024 * 1024)
        /// <summary>
        /// Measured from the start of ProcessClient, and covers both header and body reading.
        /// </summary>
        private static readonly int MAX_TOTAL_REQUEST_SECONDS = 60;         // Max total time (seconds) allowed while processing a HTTP request
        private static readonly int SOCKET_TIMEOUT = 10000;                 // Socket read/write timeout (milliseconds)

        private TcpListener _listener = null;
        /// <summary>
        /// Only the newest accept thread is kept, so Stop joins that thread alone.
        /// </summary>
        private Thread _currentAcceptThread = null;
        private int _threadsRunning = 0;
        private bool _terminating = false;

        public HttpServer(int port)
        {
            _listener = new TcpListener(IPAddress.Any, port);
        }
        /// <summary>
        /// Clearing the flag lets the server start again after Stop.
        /// </summary>
        public void Start()
        {
            _terminating = false;
            _listener.Start();

            StartNewThread();
        }
        private void StartNewThread()
        {
            _currentAcceptThread = new Thread(new ThreadStart(AcceptThread));
            _currentAcceptThread.IsBackground = true; // Make sure the thread does not block our application from closing
            _currentAcceptThread.Start();
        }

        /// <summary>
        /// The listener is stopped first so that a thread blocked in AcceptTcpClient throws and
        /// exits through the catch. Threads serving clients keep running until their loop sees the
        /// flag or a read fails.
        /// </summary>
        public void Stop()
        {
            _listener.Stop();
            _terminating = true;
            if (_currentAcceptThread != null)
                _currentAcceptThread.Join();
        }

        private void AcceptThread()
        {
            // Incrementing before the wait means waiting threads are counted too. With 10 threads
            // already counted, the 11th brings the count to 11, which is over the limit, so it
            // sleeps until another thread decrements.
            Interlocked.Increment(ref _threadsRunning);

            while (_threadsRunning > MAX_ALLOWED_THREADS && !_terminating)
                Thread.Sleep(100);

            try
            {
                // The buffer lives for the whole connection, so bytes of a following request that
                // arrived early stay available for the next ProcessClient call.
                List<byte> buffer = new List<byte>();
                if (_terminating)
                    return;

                // Accept a TCP request
                TcpClient client = _listener.AcceptTcpClient();
                // The replacement is started only after a client is accepted, so an accept is
                // always pending while this thread serves its client.
                StartNewThread(); // Client accepted, let a new Thread start accepting right away
                // Create a Stream
                using (NetworkStream ns = client.GetStream())
                {
                    // A read that waits more than 10 seconds throws IOException, which ends an
                    // idle connection.
                    ns.ReadTimeout = SOCKET_TIMEOUT;
                    ns.WriteTimeout = SOCKET_TIMEOUT;

                    // The connection ends only through an exception, for example
                    // EndOfStreamException when the client closes it or a timeout.
                    while (!_terminating)
                        ProcessClient(ns, ref buffer);
                }
            }
            catch (Exception e)
            {
                // Normal client disconnects also land here, so they are logged only at debug
                // level.
                _logger.DebugException("Exception while processing an HTTP request", e);
            }
            finally
            {
                // This also runs for the early return on _terminating, which keeps the thread
                // count balanced.
                Interlocked.Decrement(ref _threadsRunning);
            }
        }

        /// <summary>
        /// Header names go out in the lowercase form they were stored in. ASCII encoding turns
        /// non-ASCII characters into '?'.
        /// </summary>
        internal void PushResponse(Stream stream, HttpResponse resp)
        {
            string statusline = "HTTP/1.1 " + resp.StatusCode + " " + resp.StatusText + "\r\n";
            byte[] bytes = Encoding.ASCII.GetBytes(statusline);
            stream.Write(bytes, 0, bytes.Length);

            foreach (string name in resp.Headers.Keys)
            {
                string value = resp.Headers[name];
                string line = name + ": " + value + "\r\n";

                bytes = Encoding.ASCII.GetBytes(line);
                stream.Write(bytes, 0, bytes.Length);
            }

            stream.Write(new byte[] { 13, 10 }, 0, 2);
            if (resp.ResponseBody != null)
            {
                stream.Write(resp.ResponseBody, 0, resp.ResponseBody.Length);
            }
        }

        /// <summary>
        /// Parses exactly one request and raises RequestReceivedEvent synchronously on this thread,
        /// so the next request is not read until the handler returns. The client gets no response
        /// unless the handler calls PushResponse.
        /// </summary>
        internal void ProcessClient(Stream stream, ref List<byte> buffer)
        {
            // Start of the next unparsed line. Header lines stay in the buffer until the blank
            // line is reached.
            int readptr = 0;
            int linesRead = 0;
            HttpRequest req = new HttpRequest();
            DateTime startTime = DateTime.Now;

            byte[] bytes = new byte[4096];

            req.Headers = new Dictionary<string, string>();

            string line;
            while (true)
            {
                line = null;

                int idx = buffer.IndexOf(10, readptr);
                if (idx == -1)	// Wait for more data
                {
                    // Elapsed time is only checked between reads, and a single blocked Read is
                    // bounded by SOCKET_TIMEOUT instead.
                    if ((DateTime.Now - startTime).TotalSeconds > MAX_TOTAL_REQUEST_SECONDS)
                        throw new Exception("Request is taking too long, MAX_TOTAL_REQUEST_SECONDS exceeded");

                    int len = stream.Read(bytes, 0, bytes.Length);
                    if (len == 0)
                        throw new EndOfStreamException("Connection closed by client");
                    // With 521,000 bytes buffered and a full 4096-byte read, 525,096 is more than
                    // 524,288, so this throws.
                    if (len + buffer.Count > MAX_REQUEST_HEADERS_LENGTH)
                        throw new Exception("MAX_REQUEST_HEADERS_LENGTH exceeded");

                    buffer.AddRange(new List<byte>(bytes).GetRange(0, len));
                }
                else
                {
                    // The line excludes the LF, and a trailing CR is dropped, so both CRLF and
                    // bare LF line endings work.
                    List<byte> lineBuff = buffer.GetRange(readptr, idx - readptr);
                    if (lineBuff.Count > 0 && lineBuff[lineBuff.Count - 1] == 13)
                        lineBuff.RemoveAt(lineBuff.Count - 1);

                    byte[] lineBytes = lineBuff.ToArray();
                    line = Encoding.ASCII.GetString(lineBytes, 0, lineBytes.Length);
                    readptr = idx + 1;

                    if (line.Length == 0)
                        break;

                    if (linesRead == 0)
                    {
                        // "GET /a HTTP/1.1" splits into 3 parts. A URL containing a space, or a
                        // doubled space anywhere in the line, gives another count and throws.
                        string[] parts = line.Split(new char[] { ' ' });
                        if (parts.Length != 3) throw new Exception("Unexpected request line: " + line);

                        req.Method = parts[0];
                        req.URL = parts[1];
                        if (!parts[2].StartsWith("HTTP")) throw new Exception("Unexpected protocol: " + parts[2]);
                    }
                    else
                    {
                        // Lines without ": " are skipped. A repeated header name throws from
                        // Dictionary.Add.
                        int p = line.IndexOf(": ");
                        if (p == -1) continue;

                        req.Headers.Add(line.Substring(0, p).ToLower(), line.Substring(p + 2));
                    }

                    linesRead++;
                }
            }

            // Drops the header bytes. What remains is the start of the body or of the next
            // request.
            buffer.RemoveRange(0, readptr);
            readptr = 0;

            bool hasContentLength = req.Headers.ContainsKey("content-length");
            // Content-Length is required for POST and PUT and rejected for every other method, so
            // even a GET carrying "Content-Length: 0" throws.
            bool requiresContentLength = req.Method == "POST" || req.Method == "PUT";
            if (hasContentLength != requiresContentLength)
                throw new Exception("Unexpected or missing Content-Length with HTTP method " + req.Method);

            if (hasContentLength)
            {
                // A non-numeric value throws FormatException, which ends the connection.
                int contentLength = int.Parse(req.Headers["content-length"]);
                MemoryStream ms = null;

                if (contentLength > MAX_REQUEST_BODY_LENGTH)
                    throw new Exception("Request body too long: " + contentLength);

                // Sent before the body is read, because such clients wait for it before sending
                // the body.
                if (req.Headers.ContainsKey("expect") && string.Compare(req.Headers["expect"], "100-continue", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    // The client expects a response, send it directly
                    byte[] responseBytes = Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n");
                    stream.Write(responseBytes, 0, responseBytes.Length);
                }

                ms = new MemoryStream(contentLength);
                Stream s = ms;

                // Body bytes already buffered are used first. Bytes past contentLength stay in the
                // buffer for the next request.
                int count = Math.Min(contentLength, buffer.Count);
                s.Write(buffer.ToArray(), 0, count);
                buffer.RemoveRange(0, count);

                readptr = 0;

                // Read the request body
				while (s.Position < contentLength)
				{
					if ((DateTime.Now - startTime).TotalSeconds > MAX_TOTAL_REQUEST_SECONDS)
						throw new Exception("Request is taking too long, MAX_TOTAL_REQUEST_SECONDS exceeded");

					// Never asks for more than the bytes still missing, so a following request is
					// left unread on the socket.
					int len = Math.Min((int)(contentLength - s.Position), bytes.Length);
					len = stream.Read(bytes, 0, len);
					if (len == 0)
						throw new EndOfStreamException("Connection closed by client");
					s.Write(bytes, 0, len);
				}

                req.Body = ms.ToArray();
            }

            // Generate the response
            if (RequestReceivedEvent != null)
                RequestReceivedEvent(req, new HttpResponse(this, stream));
        }
    }
}
