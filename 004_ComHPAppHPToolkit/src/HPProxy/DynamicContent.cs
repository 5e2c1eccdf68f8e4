using System.Collections.Specialized;
using Com.HP.App.HPTools.HPDebug;
using Com.HP.App.HPToolkit.HPStreams;

namespace Com.HP.App.HPToolkit.HPProxy
{
	/// <summary>
	/// The <see cref="DynamicContent"/> class provides methods responsible
	/// for making different types of cgi requests.
	/// </summary>
	public class DynamicContent
	{
		protected ConnectionStreams _connection;
		protected HttpProxy _ewsProxy;
		protected ProxyReturnValue _response;

		/// <summary>
		/// Constructor for <see cref="DynamicContent"/>.
		/// </summary>
		/// <param name="connection">The way to communicate with the device.</param>
		public DynamicContent(ConnectionStreams connection)
		{
			this._connection = connection;
			this._ewsProxy = new HttpProxy();
		}

		/// <summary>
		/// Processes an http GET cgi request.  This method is used to update device resources.
		/// </summary>
		/// <param name="updateTarget">the cgi target</param>
		/// <param name="timeout">The connection timeout</param>
		/// <returns>True if successful, false otherwise</returns>
		public bool Update(string updateTarget, int timeout)
		{
			bool returnValue = false;

			// Process Request.
			HttpRequest request = new HttpRequest(updateTarget);
			this._response = this._ewsProxy.ProcessRequest(this._connection, request.Request, timeout);

			// Test to see if it succeeded.
			if ( this._response.GetErrorCode() == ErrorCodesFromProxy.errOK )
			{
				returnValue = true;
			}

			return returnValue;
		}

		/// <summary>
		/// Processes an http GET cgi request where multiple configurations can
		/// be set given a collection of keys and values.
		/// </summary>
		/// <param name="target">The target to set.</param>
		/// <param name="elements">A name/value pair collection of key/values for http submission.</param>
		/// <param name="timeout">The connection timeout</param>
		/// <returns>True if successful, false otherwise</returns>
		public bool SetMultipleElements(string target, NameValueCollection elements, int timeout)
		{
			bool returnValue = false;
			
			// Process Request.
			HttpRequest request = new HttpRequest(target, elements, true);
			string req = request.Request;
			DebugOutput.WriteLine("Target request = {0}", DebugOutput.VMAX, new object[]{req});

			this._response = this._ewsProxy.ProcessRequest(this._connection, req, timeout);

			// Test to see if it succeeded.
			if ( this._response.GetErrorCode() == ErrorCodesFromProxy.errOK )
			{
				returnValue = true;
			}

			return returnValue;
		}

		/// <summary>
		/// A property that gets the HTTP response.
		/// </summary>
		/// <value>The HTTP response.</value>
		public HttpResponse HttpResponse
		{
			// Accessor
			get { return this._response.GetProxyHTTPResponse(); }
		}//End HttpResponse

		/// <summary>
		/// A property that gets the Proxy response.
		/// </summary>
		/// <value>The Proxy response.</value>
		public ProxyReturnValue ProxyResponse
		{
			// Accessor
			get { return this._response; }
		}//End ProxyResponse

		/// <summary>
		/// A property that gets the content from the device.
		/// </summary>
		/// <value>A byte array containing bits.</value>
		public byte[] DeviceContent
		{
			// Accessor
			get { return this._response.GetContent(); }
		}
	}
}
