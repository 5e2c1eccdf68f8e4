using System;

using Com.HP.App.HPToolkit.HPProxy;

namespace Com.HP.App.HPToolkit.HPProxy
{
	public class HttpException : Exception
	{
		private ErrorCodesFromProxy errorCode = ErrorCodesFromProxy.errUnknown;

        /// <summary>
        /// Creates a new HTTP exception from a string.
        /// </summary>
        /// <param name="msg">The error message.</param>
		public HttpException(string msg) : base (msg) {}
        
        /// <summary>
        /// Creates a new HTTP exception from an ErrorCodesFromProxy code.
        /// </summary>
        /// <param name="err">The proxy error code.</param>
		public HttpException (ErrorCodesFromProxy err)
		{
			errorCode = err;
		}
        
        /// <summary>
        /// Returns the ProxyErrorsCodes code if set.
        /// </summary>
        /// <returns>The proxy error code.</returns>
		public ErrorCodesFromProxy GetProxyErrorCode()
		{
			return errorCode;
		}
	}

    public class Http301Exception : HttpException
    {
        /// <summary>
        /// Generate a Http301Exception.
        /// </summary>
        /// <param name="msg">The error message from the 301.</param>
        public Http301Exception(string msg) : base(msg)
        {
        }
        
        /// <summary>
        /// Generate a Http301Exception.
        /// </summary>
        /// <param name="err">The error code from the 301.</param>
        public Http301Exception(ErrorCodesFromProxy err) : base(err)
        {
        }
    }
}
