namespace IBM.Taltavel.TTAPI
{
	using System;

	/// <summary>
	/// This exception is thrown when a TTAPI error is encountered during track
	/// message submission or by the Server class.  The code returned
	/// from the Code property indicates the cause of the problem.
	/// </summary>
	[Serializable]
	public class TTAPIException : Exception
	{
        /// <summary>
        /// Creates an instance of TTAPIException.
        /// </summary>
        ///
        /// <param name="code">
        /// Error Code
        /// </param>
        ///
        /// <param name="message">
        /// Error Message
        /// </param>
        public TTAPIException(int code, string message) : base(message)
        {
            // The code is the native library's error number, kept so callers can branch on it; the
            // message text comes from the library.
            m_Code = code;
        }
        private int m_Code;

        /// <value>
        /// TTAPI Error Code
        /// </value>
        public int Code
        {
            get { return m_Code; }
        }
    }
}
