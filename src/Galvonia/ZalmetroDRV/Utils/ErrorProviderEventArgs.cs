using System;

namespace GALVONIA.ZalmetroDRV.Utils
{
    public class ErrorProviderEventArgs : EventArgs
    {
        private Exception _ex;
        private string _errorMessage = "none";

        /// <summary>
        /// Initializes a new instance of the <see cref="ErrorProviderEventArgs"/> class.
        /// </summary>
        public ErrorProviderEventArgs(Exception exception)
        {
            Init(exception, "");
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ErrorProviderEventArgs"/> class.
        /// </summary>
        public ErrorProviderEventArgs(Exception exception, string ErrorMessage)
        {
            Init(exception, ErrorMessage);
        }

        private void Init(Exception exception, string ErrorMessage)
        {
            // A missing exception is replaced with an empty one, so Exception and ToString never
            // dereference null.
            if (exception == null)
                exception = new Exception();
            _ex = exception;

            // An empty message falls back to the exception's own message. A null ErrorMessage
            // throws here.
            if (ErrorMessage.Length == 0)
                _errorMessage = exception.Message;
            else
                _errorMessage = ErrorMessage;
        }

        /// <summary>
        /// Gets the error message.
        /// </summary>
        /// <value>The error message.</value>
        public string ErrorMessage
        {
            get
            {
                return _errorMessage;
            }           
        }

        /// <summary>
        /// Gets the exception.
        /// </summary>
        /// <value>The exception.</value>
        public Exception Exception
        {
            get
            {
                return _ex;
            }           
        }

        /// <summary>
        /// Result looks like "Error: &lt;message&gt;|&lt;exception message&gt;|&lt;inner
        /// message&gt;". The inner part is present only when an inner exception exists.
        /// </summary>
        public override string ToString()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append("Error: ");
            sb.Append(ErrorMessage);
            sb.Append('|');
            sb.Append(Exception.Message);
            if (Exception.InnerException != null)
            {
                sb.Append('|');
                sb.Append(Exception.InnerException.Message);
            }
            return sb.ToString();
        }
    }
}
