/*
 * Exception that RESTService turns into an HTTP response with the given status code, plus an XML
 * error body when a description is set.
 */
using System;

using System.Net;

 

namespace GALVONIA.ZalmetroDRV.CMC.REST

{

    class RESTException : Exception

    {

        public HttpStatusCode Code;

        public string Description;

        public RESTException(HttpStatusCode code, string description)

        {

            this.Code = code;

            this.Description = description;

        }

        public RESTException(HttpStatusCode code)

            : this(code, null)

        {

        }

    }

}
