/*
 * Serves HTTP requests by routing them to methods of this class, or of a subclass, that carry the
 * Handler attribute. The constructor collects those methods by HTTP verb. Start creates the
 * HttpServer on Port and attaches ProcessRequest, which picks the best matching handler, passes it
 * the URL captures, and turns its return value or exception into a response. Port is read only in
 * Start, so it must be set before then.
 */
using System;

using System.Collections.Generic;

using System.IO;

using System.Text;

using System.Text.RegularExpressions;

using System.Reflection;

using System.Xml;

using System.Xml.Serialization;

using System.Net;

 

using GALVONIA.ZalmetroDRV.CMC.REST.Attributes;

using GALVONIA.ZalmetroDRV.CMC.HTTPd;

 

namespace GALVONIA.ZalmetroDRV.CMC.REST

{

    public class RESTService

    {

        HttpServer _server;

 

        public int Port = 8080;

        struct MethodType

        {

            public string methodName;

            public Type attributeType;

            public MethodType(string methodName, Type attributeType) { this.methodName = methodName; this.attributeType = attributeType; }

        }

 

        /// <summary>
        /// Keyed by the Handler's MethodType name, 'GET' or 'POST', which must equal request.Method
        /// exactly for a request to find any handler.
        /// </summary>
        private Dictionary<string, IList<MethodInfo>> _handlers = new Dictionary<string, IList<MethodInfo>>();

 

        public RESTService()

        {

            FindHandlers();

        }

 

        /// <summary>
        /// GetType() is the runtime type, so handlers declared on a subclass are found;
        /// GetMethods() with no binding flags returns only public methods.
        /// </summary>
        private void FindHandlers()

        {

            MethodInfo[] methods = GetType().GetMethods();

            foreach (MethodInfo m in methods)

            {

                if (Attribute.IsDefined(m, typeof(Handler)))

                {

                    Handler attrib=(Handler)Attribute.GetCustomAttribute(m, typeof(Handler));

                    string methodName=attrib.methodType.ToString();

                

                    if (_handlers.ContainsKey(methodName)) _handlers[methodName].Add(m);

                    else

                    {

                        List<MethodInfo> lst=new List<MethodInfo>();

                        lst.Add(m);

                        _handlers.Add(methodName,lst);

                    }

                }

            }

        }

 

        public void Start()

        {

            _server = new HttpServer(Port);

            _server.RequestReceivedEvent += ProcessRequest;

            _server.Start();

        }

        public void Stop()

        {

            if (_server != null)

            {

                _server.Stop();

                _server = null;

            }

        }

        public bool IsStarted { get { return _server!=null; } }

 

 

        private void ProcessRequest(HttpRequest request, HttpResponse response)

        {

            try

            {

                MethodInfo method = null;

                int correctUrlLen = 0;

                Match correctMatch = null;

 

                IList<MethodInfo> getMethods;

                // TryGetValue leaves getMethods null for a verb with no handlers, which becomes a
                // 405.
                _handlers.TryGetValue(request.Method, out getMethods);

                if (getMethods == null) throw new RESTException(HttpStatusCode.MethodNotAllowed);

 

                foreach (MethodInfo met in getMethods)

                {

                    Handler h = (Handler)Attribute.GetCustomAttribute(met, typeof(Handler));

                    // Among the handlers whose pattern matches, the one with the longest pattern
                    // text wins. With ^/items (7 characters) and ^/items/(\d+) (13), the URL
                    // '/items/5' goes to the second. On equal lengths the first one seen is kept.
                    int urlLen = h.regexp.ToString().Length;

                    Match m = h.regexp.Match(request.URL);

                    if (m.Success && urlLen > correctUrlLen)

                    {

                        method = met;

                        correctUrlLen = urlLen;

                        correctMatch = m;

                    }

                }

                if (method == null) throw new RESTException(HttpStatusCode.NotFound);

 

                string responseContent = null;

                bool requestParam=false;

                ParameterInfo[] prs = method.GetParameters();

                // A handler may take the HttpRequest as its first parameter; all its other
                // arguments are capture groups passed as strings.
                if (prs.Length>0 && prs[0].ParameterType==typeof(HttpRequest)) 

                    requestParam=true;

 

                object[] methodParams;

                // Group 0 is the whole match and is not passed, so ^/items/(\d+) gives an array
                // with one slot, or two when the request comes first.
                if (!requestParam)

                    methodParams = new object[correctMatch.Groups.Count - 1];

                else

                {

                    methodParams = new object[correctMatch.Groups.Count];

                    methodParams[0] = request;

                }

                // Captures are copied in order, shifted by one when slot 0 holds the request. If
                // the handler's parameter count differs from this array, Invoke throws and the
                // request ends in a 500.
                for (int i = 1; i < correctMatch.Groups.Count; i++)

                {

                    int methind = requestParam ? i : i - 1;

                    methodParams[methind] = correctMatch.Groups[i].ToString();

                }

 

 

                Object result;

                try

                {

                    result = method.Invoke(this, methodParams);

                }

                catch (TargetInvocationException e)

                {

                    // Reflection wraps handler exceptions; rethrowing the inner one lets a
                    // RESTException from a handler reach its own catch below and set its status.
                    throw e.InnerException;

                }

                // A handler that returns null, or is void, produces a 204 with no body.
                if (result==null)

                {

                    response.StatusCode = 204; //good response but nothing to return.
                    response.PushResponse();

                }

                else

                {

                    HttpStatusCode code=HttpStatusCode.OK;

                    string ctype="text/xml";

                    // A RESTResponse replaces the status, body and content type; a null
                    // ContentType means no Content-Type header is sent, and null Data means no
                    // body.
                    if(result is RESTResponse)

                    {

                        RESTResponse restResp=(RESTResponse)result;

                        code=restResp.HttpCode;

                        result=restResp.Data;

                        ctype=restResp.ContentType;

                    }

                    if (result is XmlDocument)

                        responseContent = XmlToString((XmlDocument)result);

                    else if (result != null)

                        responseContent = result.ToString();

 

                    SendHttpResponse(response, code, ctype, responseContent);

 

                }

            }

            catch (RESTException e)

            {

                SendXmlErrorResponse(response, e);

            }

            catch (Exception)

            {

 

                // Any other exception gets a generic HTML 500 page with no detail.
                string page = generateErrorPage(500);

                SendHttpResponse(response, HttpStatusCode.InternalServerError, "text/html", page);

            }

        }

 

        /// <summary>
        /// The status comes from the exception. Only a non-null Description adds a Content-Type and
        /// an XML body, and the text is placed between the error-string tags as given.
        /// </summary>
        private void SendXmlErrorResponse(HttpResponse response, RESTException e)

        {

            response.StatusCode = (int)e.Code;

            response.StatusText = e.Code.ToString();

 

            if (e.Description != null)

            {

                response.AddHeader("Content-Type", "text/xml");

 

                string content = @"<?xml version=""1.0"" encoding=""UTF-8""?><error><error-string>" + e.Description + "</error-string></error>";

                response.ResponseBody = Utf8StringNoBOM(content);

            }

            response.PushResponse();

        }

 

        /// <summary>
        /// When data is null only the status is sent; ctype is applied only when there is data.
        /// </summary>
        private static void SendHttpResponse(HttpResponse response, HttpStatusCode code, string ctype, string data)

        {

            response.StatusCode = (int)code;

            response.StatusText = code.ToString();

            if (data != null)

            {

                if (ctype != null) response.AddHeader("Content-Type", ctype);

 

                response.ResponseBody = Utf8StringNoBOM(data);

            }

            response.PushResponse();

        }

 

        private static string generateErrorPage(int p)

        {

            return "<html><head><title>Error " + p + "</title></head><body><h1>HTTP Error " + p + "</h1></body></html>";

        }

 

 

        static UTF8Encoding _encoding = new UTF8Encoding();

 

        /// <summary>

        /// Return the utf8 encoded data bytes, remove BOM from output if it exists

        /// </summary>

        /// <param name="data">Data</param>

        /// <returns></returns>

        private static byte[] Utf8StringNoBOM(string data)

        {

            // When the first byte is 0xEF, the first three bytes are taken as a byte-order mark
            // and dropped; a leading U+FEFF character encodes to EF BB BF and is removed this way.
            byte[] encbytes = System.Text.Encoding.UTF8.GetBytes(data);

            if (encbytes.Length > 0 && encbytes[0] == 0xef)

            {

                byte[] communicationsMD5Bin = new byte[encbytes.Length - 3];

                System.Buffer.BlockCopy(encbytes, 3, communicationsMD5Bin, 0, encbytes.Length - 3);

                return communicationsMD5Bin;

 

            }

            else

            {

                return encbytes;

            }

        }

 

        public static string XmlToString(XmlDocument xmlDocument)

        {

            MemoryStream stream = new MemoryStream();

            XmlWriterSettings settings = new XmlWriterSettings();

            settings.Encoding = Encoding.UTF8;

            XmlWriter writer = XmlWriter.Create(stream);

            xmlDocument.Save(writer);

 

            byte[] bytes = stream.ToArray();

            return Encoding.UTF8.GetString(bytes, 0, bytes.Length);

             

        }

        /// <summary>
        /// The namespace set with a single empty mapping keeps XmlSerializer from adding xsi and
        /// xsd declarations to the root element; the bytes are decoded as UTF-8 in the same way as
        /// the XmlDocument overload.
        /// </summary>
        protected static string XmlToString(XmlSerializer ser,object o)

        {

            MemoryStream stream = new MemoryStream();

            XmlWriterSettings settings = new XmlWriterSettings();

            XmlSerializerNamespaces ns = new XmlSerializerNamespaces();

            ns.Add("", "");

            settings.Encoding = Encoding.UTF8;

            XmlWriter writer = XmlWriter.Create(stream);

            ser.Serialize(writer, o, ns);

 

            byte[] bytes = stream.ToArray();

            return Encoding.UTF8.GetString(bytes, 0, bytes.Length);

        }

    }

}
