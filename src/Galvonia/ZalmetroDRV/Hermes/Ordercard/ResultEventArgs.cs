using System;

namespace GALVONIA.ZalmetroDRV.Hermes.Ordercard
{
    /// <summary>
    /// EventArgs for ResultReceived event
    /// </summary>
    internal class ResultEventArgs : EventArgs
    {
        /// <summary>
        /// Enumeration for the result of the ReadOrderCard operation
        /// </summary>
        public enum ReadOrdercardResult
        {
            /// <summary>
            /// The ordercard has been read correctly
            /// </summary>
            DataReady,
            /// <summary>
            /// The given timeout has been reached
            /// </summary>
            Timeout,
            /// <summary>
            /// ReadOrdercard has been cancelled
            /// </summary>
            Cancelled
        }

        private ReadOrdercardResult m_Result;
        private byte[] m_TransponderId;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="result">Result of the ReadOrderCard operation</param>
        /// <param name="transponderId">ID of the transponder which the ordercard contains</param>
        public ResultEventArgs(ReadOrdercardResult result, byte[] transponderId)
        {
            // A null transponder ID is not rejected.
            Result = result;
            TransponderId = transponderId;
        }

        /// <summary>
        /// Gets the result of the ReadOrderCard operation
        /// </summary>
        public ReadOrdercardResult Result
        { 
            get { return m_Result; }
            private set { m_Result = value; }
        }

        /// <summary>
        /// Gets the transponder ID of the inserted/detected ordercard
        /// </summary>
        public byte[] TransponderId
        { 
            get { return m_TransponderId; }
            private set { m_TransponderId = value; }
        }

        /// <summary>
        /// Indicates if an timeout occurred
        /// </summary>
        [Obsolete("use Result property instead")]
        public bool TimeoutOccurred
        {
            get
            {
                // Cancelled also reports true here, not only Timeout.
                return (this.Result != ReadOrdercardResult.DataReady);
            }
        }
    }
}
