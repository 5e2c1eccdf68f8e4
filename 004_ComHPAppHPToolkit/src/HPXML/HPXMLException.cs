using System;

namespace Com.HP.App.HPToolkit.HPXML
{
    /// <summary>
    /// Exception raised when device xml or its xpath mappings can not be processed.
    /// </summary>
    public class HPXMLException : DevKitBaseException
    {
        /// <summary>
        /// Constructs a new HPXMLException object with a message string.
        /// </summary>
        /// <param name="msg">The message.</param>
        public HPXMLException(string msg) : base(msg)
        {
        }

        /// <summary>
        /// Constructs a new HPXMLException object with a format string and its parameters.
        /// </summary>
        /// <param name="msg">The message format.</param>
        /// <param name="formatParams">The values placed into the message format.</param>
        public HPXMLException(string msg, params object[] formatParams) : base(msg, formatParams)
        {
        }
    }
}
