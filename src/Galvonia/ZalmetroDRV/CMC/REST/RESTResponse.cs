/*
 * Lets a handler pick the status code, body object and content type that RESTService sends back;
 * the body is written as XML text for an XmlDocument and through ToString otherwise.
 */
using System.Net;

 

namespace GALVONIA.ZalmetroDRV.CMC.REST

{
    /// <summary>

    /// REST Response. Implemented methods can return this type to communicate to the caller what

    /// HTTP response code / description etc. gets returned back to caller.

    /// </summary>

    class RESTResponse

    {

        public HttpStatusCode HttpCode;

        public object Data;

        public string ContentType;

        public RESTResponse(HttpStatusCode httpCode, object data, string contentType)

        {

            this.HttpCode = httpCode;

            this.Data = data;

            this.ContentType = contentType;

        }

        /// <summary>
        /// With no data, RESTService sends only the status and no body or Content-Type.
        /// </summary>
        public RESTResponse(HttpStatusCode httpCode)

            : this(httpCode, null, null)

        {

 

        }

    }

}
