namespace Com.HP.App.HPToolkit.HPProxy
{
	/// <summary>
	/// The <see cref="ProxyReturnValue"/> class is returned from the proxy object
	/// after a request.
	/// </summary>
	public class ProxyReturnValue
	{
		private ErrorCodesFromProxy m_errCode;
		private byte[] m_content;
		private bool m_chunkedFlag;
		private HttpResponse m_response;
 
		/// <summary>
		/// Constructor for <see cref="ProxyReturnValue"/>.
		/// </summary>
		public ProxyReturnValue()
		{
			this.m_chunkedFlag = false;
		}
 
		/// <summary>
		/// Retreives the error code from the proxy request.
		/// </summary>
		/// <returns>The ErrorCodesFromProxy</returns>
		public ErrorCodesFromProxy GetErrorCode()
		{
			return m_errCode;
		}//End GetErrorCode
 
		/// <summary>
		/// Retrieves content that was possibly returned from the request.
		/// </summary>
		/// <returns>An array of bytes</returns>
		public byte[] GetContent()
		{
			return m_content;
		}//End GetContent
 
		/// <summary>
		/// Indicates whether the content was chunked.
		/// </summary>
		/// <returns>True if chunked, false otherwise.</returns>
		public bool IsDevContentChunked()
		{
			return m_chunkedFlag;
		}//End IsDevContentChunked
 
		/// <summary>
		/// Retrieves the http response object.
		/// </summary>
		/// <returns>The http response</returns>
		public HttpResponse GetProxyHTTPResponse() 
		{
			return m_response;
		}
 
		/// <summary>
		/// Sets the error code.
		/// </summary>
		/// <param name="err">Proxy error code</param>
		public void SetErrorCode(ErrorCodesFromProxy err)
		{
			m_errCode = err;
		}//End SetErrorCode
 
		/// <summary>
		/// Sets the content.
		/// </summary>
		/// <param name="content">An array of bytes</param>
		public void SetContent(byte[] content)
		{
			m_content = content;
		}//End SetContent
 
		/// <summary>
		/// Indicates whether the content was chunked.
		/// </summary>
		/// <param name="chunkedFlag">Whether content is chunked</param>
		public void SetChunked(bool chunkedFlag)
		{
			m_chunkedFlag = chunkedFlag;
		}//End SetChunked
 
		/// <summary>
		/// Sets the Http response.
		/// </summary>
		/// <param name="response">The http response</param>
		public void SetProxyHttpResponse(HttpResponse response)
		{
			m_response = response;
		}
	}
}
