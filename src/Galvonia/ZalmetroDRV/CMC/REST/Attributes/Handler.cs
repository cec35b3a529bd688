/*
 * Marks a method as a request handler; its URL regular expression and HTTP method decide which
 * requests RESTService sends to it.
 */
using System;

 

namespace GALVONIA.ZalmetroDRV.CMC.REST.Attributes

{

   [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]

   class Handler : Attribute

   {

      public readonly System.Text.RegularExpressions.Regex regexp;

      public enum MethodType { GET,POST };

      public readonly MethodType methodType;

      /// <summary>
      /// Capture groups in url become the handler's string arguments.
      /// </summary>
      public Handler(string url, MethodType methodType) { regexp = new System.Text.RegularExpressions.Regex(url); this.methodType = methodType;  }

      public Handler(string url) : this(url, MethodType.GET) { }

   }

}
