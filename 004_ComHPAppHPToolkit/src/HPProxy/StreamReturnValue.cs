/*
 * Carries the result of a proxy request for device content: an error code, the raw body bytes,
 * whether that body is chunked, and the HTTP response. Callers fill it through the setters and
 * read it back through the getters; values are stored as given, with no checks.
 */
namespace Com.HP.App.HPToolkit.HPProxy
{
	public class StreamReturnValue
	{
		//Member Data****************************************
		//****************************************************
		private ErrorCodesFromProxy m_errCode; //error code to return to use when something bad happens
		private byte[] m_content;//raw content from the HTTP response to a request for the
						//the log file from a device
		private bool m_chunkedFlag; //bool indicating whether the
						//content is chunked or not. If not true, the content
						//from the device is just not chunked. There needs to be code up the
						//line to handle this for the final information back to the user
		private HttpResponse m_response;	//HTTP response from the device


		/// <summary>
		/// Constructor
		/// </summary>
		public StreamReturnValue()
		{
			// Only the chunked flag is set here; content and response stay null until their
			// setters run.
			m_chunkedFlag = false;
		}
		//Get functions 
		//********************************************
		public ErrorCodesFromProxy GetErrorCode()
		{
			return m_errCode;
		}

		public byte[] GetContent()
		{
			return m_content;
		}

		public bool IsDevContentChunked()
		{
			return m_chunkedFlag;
		}

		public HttpResponse GetProxyHTTPResponse()
		{
			return m_response;
		}

		//setter functions
		//*************************************************
		public void SetErrorCode( ErrorCodesFromProxy err)
		{
			m_errCode = err;
		}

		public void SetContent( byte[] content)
		{
			m_content = content;
		}

		public void SetChunked( bool chunkedFlag)
		{
			m_chunkedFlag = chunkedFlag;
		}

		public void SetProxyHttpResponse(HttpResponse response)
		{
			m_response = response;
		}
	}//end class StreamReturnValue
}
