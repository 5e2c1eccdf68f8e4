/*
 * Shared error values for proxy outcomes, each wrapping a message text taken from
 * IHPToolkit_ErrorConstants or, for success, the literal OK. The static instances are created once
 * with the type, and ToString returns the wrapped text.
 */
namespace Com.HP.App.HPToolkit.HPProxy
{
	public class ErrorCodesFromProxy
	{
        /// <summary>
        /// This is the only value built from a literal instead of a constant.
        /// </summary>
        public static ErrorCodesFromProxy errOK = new ErrorCodesFromProxy ("OK");
        public static ErrorCodesFromProxy errUnknown = new ErrorCodesFromProxy (IHPToolkit_ErrorConstants.ProxyUnknown);
        public static ErrorCodesFromProxy errConnection = new ErrorCodesFromProxy(IHPToolkit_ErrorConstants.ProxyNoConnection);
        public static ErrorCodesFromProxy errWriting = new ErrorCodesFromProxy(IHPToolkit_ErrorConstants.ProxyWriteError);
        public static ErrorCodesFromProxy errReading = new ErrorCodesFromProxy(IHPToolkit_ErrorConstants.ProxyReadError);
        public static ErrorCodesFromProxy errClose = new ErrorCodesFromProxy(IHPToolkit_ErrorConstants.ProxyCloseConnectionError);
        public static ErrorCodesFromProxy errHttp301 = new ErrorCodesFromProxy(IHPToolkit_ErrorConstants.ProxyHTTP301);
        public static ErrorCodesFromProxy errHttp400 = new ErrorCodesFromProxy(IHPToolkit_ErrorConstants.ProxyHTTP400);
        public static ErrorCodesFromProxy errHttp401 = new ErrorCodesFromProxy(IHPToolkit_ErrorConstants.ProxyHTTP401);
        public static ErrorCodesFromProxy errHttp403 = new ErrorCodesFromProxy(IHPToolkit_ErrorConstants.ProxyHTTP403);
        public static ErrorCodesFromProxy errHttp404 = new ErrorCodesFromProxy(IHPToolkit_ErrorConstants.ProxyHTTP404);
        public static ErrorCodesFromProxy errHttp406 = new ErrorCodesFromProxy(IHPToolkit_ErrorConstants.ProxyHTTP406);
        public static ErrorCodesFromProxy errHttp407 = new ErrorCodesFromProxy(IHPToolkit_ErrorConstants.ProxyHTTP407);
        public static ErrorCodesFromProxy errHttp408 = new ErrorCodesFromProxy(IHPToolkit_ErrorConstants.ProxyHTTP408);
        public static ErrorCodesFromProxy errHttp410 = new ErrorCodesFromProxy(IHPToolkit_ErrorConstants.ProxyHTTP410);

        /// <summary>
        /// Set once in the constructor and never changed afterwards.
        /// </summary>
        protected string _errMessage;

        /// <summary>
        /// The constructor is public, so further codes can be built outside the predefined set; two
        /// instances with the same text are still distinct objects, because equality is not
        /// overridden.
        /// </summary>
        public ErrorCodesFromProxy(string err)
        {
            _errMessage = err;
        }

        public override string ToString()
        {
            return _errMessage;
        }
	}
}
