/*
 * Proxy exception that carries either a message or an ErrorCodesFromProxy code; the message
 * constructor leaves the code at errUnknown.
 */
using System;

namespace Com.HP.App.HPToolkit.HPProxy
{
	/// <summary>
	/// Exception class for HTTPProxy
	/// </summary>
	public class ProxyException : Exception
	{
        private ErrorCodesFromProxy errorCode = ErrorCodesFromProxy.errUnknown;

        public ProxyException(string msg) : base(msg) { }

        /// <summary>
        /// No message reaches the base, so Message holds Exception's default text.
        /// </summary>
        public ProxyException(ErrorCodesFromProxy err)
        {
            errorCode = err;
        }
		
        public ErrorCodesFromProxy GetProxyErrorCode() 
        {
            return errorCode;
        }

	}
}
