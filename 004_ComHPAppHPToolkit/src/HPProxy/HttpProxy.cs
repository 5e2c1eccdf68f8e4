/*
 * Sends one raw HTTP request over a ConnectionStreams connection and reads the response back,
 * returning the body and an error code in a ProxyReturnValue. ProcessRequest drives
 * HandleHttpRequest, which runs InitProxy (open the connection, split the request line),
 * SendHttpRequest and ReceiveHttpResponse. ReceiveHttpResponse parses the headers into an
 * HttpResponse, records bit flags in _actionResult, checks the status code, and then picks a body
 * reader from those flags. Every step passes its state through instance fields, and each call
 * overwrites them, so calls on one instance must not overlap. A ProxyException gets one retry on a
 * fresh connection, and a 301 status gets one resend to the Location target.
 */
using System;
using System.IO;
using System.Text;
using Com.HP.App.HPTools;
using Com.HP.App.HPTools.HPDebug;
using Com.HP.App.HPToolkit.HPStreams;
using Com.HP.App.HPToolkit.HPDevice;

namespace Com.HP.App.HPToolkit.HPProxy
{
	public class HttpProxy
	{
		public HttpProxy()
		{
			// One ProxyReturnValue is created here and refilled by every ProcessRequest, so each
			// call returns the same object with its contents replaced.
			_returnVal = new ProxyReturnValue();
            _charEncoding = Encoding.UTF8;
            _secureConnection = false;
		}

		public static string ProxyVersion
		{
			get
			{
				return _proxyVersion;
			}
		}

		/// <summary>
		/// Bit flags ORed into _actionResult by the header tests. They are distinct powers of two
		/// so several can be set together; for example, Content-Length plus "Connection: close"
		/// gives 2 | 4 = 6.
		/// </summary>
		private static readonly short ACTION_CHUNKED =				1;
		private static readonly short ACTION_CONTENT_LENGTH =		2;
		private static readonly short ACTION_CLOSE_CONNECTION =		4;

		private static readonly string _proxyVersion = "hp Proxy/3.0";

		protected ConnectionStreams _connection;
		protected BufferedStream _streams;
		protected String _theRequest;
		protected bool _bHttp1_0;

        protected ProxyReturnValue _returnVal;
		protected String _requestMethod;
		protected String _requestURL;
		protected HttpResponse _theResponse;
		protected Encoding _charEncoding;

		protected string _address;
		protected bool _secureConnection;
        protected int _connectionTimeout;
		/// <summary>
		/// _actionResult holds the ACTION_ flags of the latest response. _contentLengthValue stays
		/// -1 until a Content-Length header is parsed.
		/// </summary>
		protected int _actionResult;
        protected int _contentLengthValue;

        #region Proxy Request Processing

        public ProxyReturnValue ProcessRequest(ConnectionStreams connection, string theRequest, int timeout)
		{
            // The timeout is kept in a field because both OpenConnection and the re-open after an
            // HTTP error status need it.
            _connectionTimeout = timeout;
			byte[] content = null;

            try
            {
                content = HandleHttpRequest(connection, theRequest);
                SetReturnValue(content, ErrorCodesFromProxy.errOK);
            }
            catch (ProxyException pe)
            {
                // The failed connection is closed first so the retry's InitProxy opens a fresh
                // one. Only ProxyException gets this single retry; HttpException and other
                // exceptions go straight to the outer catches.
                EndProcessing();

                byte[] retryContent = null;

                try
                {
                    DebugOutput.WriteLine("-----> HttpProxy.ProcessRequest(): (" + _address + ") ProxyException caught, re-trying: " + pe.GetProxyErrorCode(), DebugOutput.VMIN);
                    retryContent = HandleHttpRequest(connection, theRequest);
                    SetReturnValue(retryContent, ErrorCodesFromProxy.errOK);
                }
                catch (ProxyException pExc)
                {
					DebugOutput.WriteLine("-----> HttpProxy.ProcessRequest(): (" + _address + ") ProxyException caught again after re-try, bailing: " + pExc.GetProxyErrorCode(), DebugOutput.VMIN);
					// retryContent is still null when the retry threw, so the result carries only
					// the error code, while the chunked flag comes from whatever headers the retry
					// parsed.
					SetReturnValue(retryContent, pExc.GetProxyErrorCode());
                }
                catch (HttpException he)
                {
                    DebugOutput.WriteLine("-----> HttpProxy.ProcessRequest(): (" + _address + ") Http Exception caught: " + he.GetProxyErrorCode(), DebugOutput.VMIN);
					SetReturnValue(retryContent, he.GetProxyErrorCode());
                }
                catch (Exception e)
                {
                    DebugOutput.WriteLine("-----> HttpProxy.ProcessRequest(): (" + _address + ") General Exception caught: " + e.Message, DebugOutput.VMIN);
					SetReturnValue(retryContent, ErrorCodesFromProxy.errConnection);
                }
            }
            catch (HttpException he)
            {
                DebugOutput.WriteLine("-----> HttpProxy.ProcessRequest(): (" + _address + ") Http Exception caught: " + he.GetProxyErrorCode(), DebugOutput.VMIN);
                SetReturnValue(content, he.GetProxyErrorCode());
            }
            catch (Exception e)
            {
                DebugOutput.WriteLine("-----> HttpProxy.ProcessRequest(): (" + _address + ") General Exception caught: " + e.Message, DebugOutput.VMIN);
                SetReturnValue(content, ErrorCodesFromProxy.errConnection);
            }
            finally
            {
                // Runs on every path, including after a retry. A close failure here replaces any
                // earlier error code with errClose but keeps the content.
                try
                {
                    EndProcessing();
                }
                catch (ConnectionException ce)
                {
					DebugOutput.WriteLine("-----> HttpProxy.ProcessRequest(): {0}", DebugOutput.VMIN, ce.Message);
					SetReturnValue(content, ErrorCodesFromProxy.errClose);
                }
            }
		
            return _returnVal;
		}

		protected byte[] HandleHttpRequest(ConnectionStreams connection, String request)
		{
            // Each attempt starts here, so a retry reopens the connection, re-parses the request
            // and resets the header flags.
            InitProxy(connection, request);
            SendHttpRequest(request);
			byte[] content = null;

			try
			{
				content = ReceiveHttpResponse();
			}
			catch (Http301Exception e)
			{
				DebugOutput.WriteLine("-----> HttpProxy.ProcessRequest: {0}", DebugOutput.VMAX, e.Message);
                // By the time the 301 exception arrives here, AnalyzeHttpResponseHeaders has
                // already rewritten _theRequest to the Location target and reopened the
                // connection. Only one redirect is followed; a second 301 from this
                // ReceiveHttpResponse propagates to ProcessRequest.
                SendHttpRequest(_theRequest);
                content = ReceiveHttpResponse();
			}

			return content;
		}

        protected void SetReturnValue(byte[] content, ErrorCodesFromProxy errCode)
        {
            _returnVal.SetContent(content);
			_returnVal.SetErrorCode(errCode);
            // The chunked flag is false for a Content-Length response or a chunked reply to an
            // HTTP/1.0 request. It is true otherwise, which includes bodies read until the stream
            // ends.
            if (IsActionContentLength() || (IsActionChunked() && IsHttp1_0()))
            {
                _returnVal.SetChunked(false);
            }
            else
            {
                _returnVal.SetChunked(true);
            }
            _returnVal.SetProxyHttpResponse(_theResponse);
       }


        #endregion

        #region Initializing operations

        protected void InitProxy(ConnectionStreams connection, string request)
        {
			// These are reset on each attempt so flags from a failed try do not carry into the
			// retry.
			_actionResult = 0;
			_contentLengthValue = -1;

			_address = connection.Address;

            try
            {
                // A connection failure is turned into a ProxyException so that ProcessRequest
                // retries it once.
                OpenConnection(connection);
            }
			catch ( ConnectionException ce )
            {
                DebugOutput.WriteLine("-----> HttpProxy.ProcessRequest(): {0}", DebugOutput.VMIN, ce.Message);
                throw new ProxyException(ErrorCodesFromProxy.errConnection);
            }

            // Parsing happens after the connection is open. If the first line has no CRLF or fewer
            // than three space-separated tokens, a non-proxy exception is thrown, which
            // ProcessRequest reports as errConnection without a retry.
            PickApartRequest(request);

            Encoding charEncoding = connection.Encoding;
            SetCharacterEncoding(charEncoding);
        }


		protected void OpenConnection(ConnectionStreams connection)
		{
			connection.OpenConnection(_connectionTimeout, false);

			_connection = connection;
			_streams = new BufferedStream(connection.Streams);
		}

        protected void PickApartRequest(String request)
        {
            // Example: "GET /status HTTP/1.1\r\nHost: h\r\n\r\n" yields method GET, URL /status
            // and an HTTP/1.0 flag of false.
            String requestPortion = request.Substring(0, request.IndexOf("\r\n"));

            String[] requestParts = requestPortion.Split(' ');

            SetRequestMethod(requestParts[0]);
            SetRequestURL(requestParts[1]);
            String responseVersion = requestParts[2];
            SetHttp1_0(responseVersion.Equals("HTTP/1.0"));
            SetRequest(request);
        }

        protected void SetRequestMethod(String method)
        {
            _requestMethod = method;
        }

        protected String GetRequestMethod()
        {
            return _requestMethod;
        }

        protected void SetRequestURL(String URL)
        {
            _requestURL = URL;
        }

        protected void SetHttp1_0(bool isVersion1_0)
        {
            _bHttp1_0 = isVersion1_0;
        }

        protected void SetRequest(String request)
        {
            _theRequest = request;
        }

        protected void SetCharacterEncoding(Encoding charEncoding)
        {
            if (_charEncoding != null)
            {
                _charEncoding = charEncoding;
            } 
        }

        #endregion

        #region Http Request/Response operations

        protected void SendHttpRequest(String request)
        {
            DebugOutput.WriteLine("-----> HttpProxy.SendHttpRequest(): {0}, {1}, request =\r\n{2}", DebugOutput.VMAX, Environment.UserName, _address, request);

            // The request is written as ASCII, so any non-ASCII character is sent as '?'.
            Encoding enc = Encoding.ASCII;
            byte[] bytes = enc.GetBytes(request);
            int numBytes = bytes.Length;
			try
			{
				_streams.Write(bytes, 0, numBytes);
			}
			catch ( ConnectionException ioe )
			{
				DebugOutput.WriteLine("-----> HttpProxy.SendHttpRequest(): " + _address + ", error writing request: " + ioe.Message, DebugOutput.VMIN);
				throw new ProxyException(ErrorCodesFromProxy.errWriting);
			}
		}

		protected byte[] ReceiveHttpResponse()
		{
			// Headers are parsed and flagged before the status check, so the flags are also set
			// for error responses.
			_theResponse = new HttpResponse(ReadHttpResponseHeaders());
			AnalyzeHttpResponseHeaders();

			byte[] body;

			// For HEAD no body is read from the stream, and a fixed placeholder text is returned
			// in its place.
			if (GetRequestMethod().Equals("HEAD") == true)
			{
				body = Encoding.UTF8.GetBytes("HEAD request, no content");
			}
			else
			{
				body = ReadHttpResponseBody();
			}

			return body;
		}

		private string[] ReadHttpResponseHeaders()
		{
			// Headers are capped at 2000 characters; a longer header block, or the stream ending
			// early, gives errReading.
			char[] charArray = new Char[2000];
			int size = 0;
			bool done = false;

			char cr = '\r';
			char nl = '\n';

			int rdVal;

			while (done == false)
			{
				try
				{
					rdVal = _streams.ReadByte();
				}
				catch(ConnectionException ce)
				{
					DebugOutput.WriteLine("-----> HttpProxy.ReadHttpResponseHeaders(): " + _address + ", error reading Http response headers: " + ce.Message, DebugOutput.VMIN);
					throw new ProxyException(ErrorCodesFromProxy.errReading);
				}

				if (rdVal == -1 || size >= charArray.Length)
				{
					DebugOutput.WriteLine("-----> HttpProxy.ReadHttpResponseHeaders(): " + _address + ", Http response headers incomplete or too long", DebugOutput.VMIN);
					throw new ProxyException(ErrorCodesFromProxy.errReading);
				}

				// Each byte becomes one char, so header bytes are read as single-byte code points
				// rather than decoded.
				charArray[size] = (char) rdVal;
				++size;

				if (size >= 4)
				{
					// The headers end at CRLF CRLF. The second test also accepts CRLF followed by
					// a bare LF.
					done = ((charArray[size - 4].Equals(cr))
						&& (charArray[size - 3].Equals(nl))
						&& (charArray[size - 2].Equals(cr))
						&& (charArray[size - 1].Equals(nl)));

					if (done == false)
					{
						done = ((charArray[size - 3].Equals(cr))
							&& (charArray[size - 2].Equals(nl))
							&& (charArray[size - 1].Equals(nl)));
					}
				}
			}

            string headersBuf = new string(charArray, 0, size);

            DebugOutput.WriteLine("-----> HttpProxy.ReadHttpResponseHeaders(): {0}, {1}, response headers =\r\n{2}", DebugOutput.VMAX, Environment.UserName, _address, headersBuf);

            // With CR removed, splitting on the newline characters splits on LF. For example,
            // "HTTP/1.1 200 OK\r\nContent-Length: 5\r\n\r\n" gives ["HTTP/1.1 200 OK",
            // "Content-Length: 5", "", ""]; HttpResponse skips the empty entries.
            headersBuf = headersBuf.Replace("\r", "");
            string[] httpHeaders = headersBuf.Split(Environment.NewLine.ToCharArray());

            return httpHeaders;
		}

		private void AnalyzeHttpResponseHeaders()
		{		
			// The header tests only set flags. The status test runs after them and may throw.
			TestResponseHeaderForContentLength();
			TestResponseHeaderForTransferEncoding();
			TestResponseHeaderForConnectionClose();
			try
			{
				TestResponseHeaderForHttpDirective();
			}
			catch(HttpException he)
			{
				DebugOutput.WriteLine("-----> HttpProxy.AnalyzeHttpResponseHeaders(): " + 
					_address + ", HttpException was caught: " + he.GetProxyErrorCode(), DebugOutput.VMMED);

				// Only a 301 rewrites the request, but every error status reopens the connection
				// before the exception is rethrown.
				if (he is Http301Exception)
				{
					_theRequest = Generate301MovedRequest();
				}

				try
				{
					DebugOutput.WriteLine("-----> HttpProxy.AnalyzeHttpResponseHeaders(): " + _address + ", Re-opening connection", DebugOutput.VMMED);
					// The re-open uses _secureConnection, which a 301 may have just set from the
					// Location scheme. A failure here is only logged, and the HTTP exception is
					// rethrown either way.
					_connection.ReOpenConnection(_connectionTimeout, _secureConnection);
					_streams = new BufferedStream(_connection.Streams);
				}
				catch (ConnectionException e)
				{
					DebugOutput.WriteLine("-----> HttpProxy.AnalyzeHttpResponseHeaders(): " + _address + ", Could not re-open connection: " + e.Message, DebugOutput.VMIN);
				}

				throw he;
			}
		}

		private bool TestResponseHeaderForContentLength()
		{
            string headerStrVal = _theResponse.GetHeaderValue("CONTENT-LENGTH");
            if (headerStrVal != null)
            {
                // int.Parse throws FormatException on a non-numeric value, which ProcessRequest
                // reports through its general catch.
                _contentLengthValue = int.Parse(headerStrVal);
                SetHeaderFlags(ACTION_CONTENT_LENGTH);
                return true;
            }

            return false;
		}

		private bool TestResponseHeaderForTransferEncoding()
		{
			String transferEncodingKey = "TRANSFER-ENCODING";
			// HttpResponse upper-cases field names with the current culture. Under a Turkish
			// culture the lowercase i becomes dotted capital İ, so the lookup key must use that
			// spelling to match.
			String localizedTransferEncodingKey = "TRANSFER-ENCODİNG";
			String TEKey;

			String locale = System.Globalization.CultureInfo.CurrentCulture.Name;

			// Culture names such as "tr-TR" start with "tr".
			if (locale.ToLower().StartsWith("tr"))
			{
				TEKey = localizedTransferEncodingKey;
			}
			else
			{
				TEKey = transferEncodingKey;
			}

            string headerStrVal = _theResponse.GetHeaderValue(TEKey);

			if ((headerStrVal != null) && headerStrVal.ToUpper().Equals("CHUNKED"))
			{
				SetHeaderFlags(ACTION_CHUNKED);
				return true;
			}

            // A second key spelling gets the same chunked test.
            headerStrVal = _theResponse.GetHeaderValue("-RANSFER-ENCODING");

			if ((headerStrVal != null) && headerStrVal.ToUpper().Equals("CHUNKED"))
			{
				SetHeaderFlags(ACTION_CHUNKED);
				return true;
			}

            return false;
		}

		private bool TestResponseHeaderForConnectionClose()
		{
            string headerStrVal = _theResponse.GetHeaderValue("CONNECTION");

            if ((headerStrVal != null) && headerStrVal.ToUpper().Equals("CLOSE"))
            {
                SetHeaderFlags(ACTION_CLOSE_CONNECTION);
                return true;
            }

            return false;
		}


		/// <summary>
		/// Flags only accumulate here; InitProxy is the only place that clears them.
		/// </summary>
		private void SetHeaderFlags(int flag)
		{
			_actionResult |= flag;
		}


		protected String Generate301MovedRequest()
		{
			String locationURI = _theResponse.GetHeaderValue("LOCATION");

			// The check is case-sensitive on the "https" prefix, and a 301 without a Location
			// header makes the following calls throw on null.
			_secureConnection = IsLocationHeaderSecure(locationURI);

			String requestURI = GetResourceURI(locationURI);

			return ReplaceRequestURI(requestURI);
		}

		private bool IsLocationHeaderSecure(String locationURI)
		{
			return locationURI.StartsWith("https");
		}


		private String GetResourceURI(String locationURI)
		{
			String resourceURI = locationURI;

			if (locationURI.StartsWith("http"))
			{
				String[] resource = locationURI.Split('/');

				StringBuilder resBuilder = new StringBuilder();

				for (ushort i = 3; i < resource.Length; i++)
				{
					string currRes = resource[i];
					if (currRes.Equals(String.Empty) == false && currRes != null)
					{
						resBuilder.Append('/').Append(currRes);
					}
				}
				resourceURI = resBuilder.ToString();
			}

			return resourceURI;
		}


		private String ReplaceRequestURI(String requestURI)
		{
			// The tail starts at the first CRLF, so every header, including Host, is kept
			// unchanged. Example: "GET /old HTTP/1.1\r\nHost: x\r\n\r\n" with "/new" becomes "GET
			// /new HTTP/1.1\r\nHost: x\r\n\r\n".
			int indexOfCRLF = _theRequest.IndexOf("\r\n");
			String tail = _theRequest.Substring(indexOfCRLF);

			if (requestURI.StartsWith("/") == false)
			{
				// An empty path from GetResourceURI becomes "/".
				requestURI = "/" + requestURI;
			}

			String request = 
				new StringBuilder()
				.Append(GetRequestMethod())
				.Append(" ")
				.Append(requestURI)
				.Append(" ")
				.Append(IsHttp1_0() ? "HTTP/1.0" : "HTTP/1.1")
				.Append(tail).ToString();

			
			return request;
		}

		private void TestResponseHeaderForHttpDirective()
		{
			// Only the listed codes throw. A 200 returns at once, and any other code, such as 302
			// or 500, falls through so its body is read normally.
			String responseCode = _theResponse.GetResponseCode();

			if (responseCode.Equals("200"))
			{
				// No Probs!
				return;
			}

			if (responseCode.Equals("301"))
			{
				throw new Http301Exception(ErrorCodesFromProxy.errHttp301);
			}

			if (responseCode.Equals("400"))
			{
				throw new HttpException(ErrorCodesFromProxy.errHttp400);
			}

			if (responseCode.Equals("401"))
			{
				throw new HttpException(ErrorCodesFromProxy.errHttp401);
			}

			if (responseCode.Equals("403"))
			{
				throw new HttpException(ErrorCodesFromProxy.errHttp403);
			}

			if (responseCode.Equals("404"))
			{
				throw new HttpException(ErrorCodesFromProxy.errHttp404);
			}

			if (responseCode.Equals("406"))
			{
				throw new HttpException(ErrorCodesFromProxy.errHttp406);
			}

			if (responseCode.Equals("407"))
			{
				throw new HttpException(ErrorCodesFromProxy.errHttp407);
			}

			if (responseCode.Equals("408"))
			{
				throw new HttpException(ErrorCodesFromProxy.errHttp408);
			}

			if (responseCode.Equals("410"))
			{
				throw new HttpException(ErrorCodesFromProxy.errHttp410);
			}
		}

		protected byte[] ReadHttpResponseBody()
		{
			byte[] body;

			// Chunked takes priority when both Transfer-Encoding and Content-Length flags are set.
			if (IsActionChunked())
			{
				body = ReadChunkedResponseBody(true);
			}
			else
			{
                byte[] content;
				int numBytes;
				
				if (IsActionContentLength())
				{
                    content = null;

					try
					{
                        // A Content-Length of zero, or a negative one, gives an empty body without
                        // reading the stream.
                        if (_contentLengthValue > 0)
                        {
                            using (MemoryStream contentStream = new MemoryStream())
                            {
                                ReadBytes(contentStream, _contentLengthValue);
                                content = contentStream.ToArray();
                            }
                        }
                        else
                        {
                            content = new byte[0];
                        }
					}
					catch(ConnectionException ce)
					{
						DebugOutput.WriteLine("-----> HttpProxy.ReadHttpResponseBody(): " + _address + ", error reading content-length data: " + ce.Message, DebugOutput.VMIN);
						throw new ProxyException(ErrorCodesFromProxy.errReading);
					}
				}
				else
				{
					// With neither header, the body runs until Read returns 0, meaning the peer
					// closed the connection. It is read in blocks of up to 1000 bytes.
					MemoryStream contentStr = new MemoryStream();
					numBytes = 0;

                    do
                    {
                        try
                        {
                            byte[] cBytes = new byte[1000];
                            numBytes = _streams.Read(cBytes, 0, cBytes.Length);
                            if (numBytes > 0)
                            {
                                contentStr.Write(cBytes, 0, numBytes);
                            }
                        }
                        catch (ConnectionException ce)
                        {
                            DebugOutput.WriteLine("-----> HttpProxy.ReadHttpResponseBody(): " + _address + ", error reading non-chunked and non-content-length data: " + ce.Message, DebugOutput.VMIN);
                            throw new ProxyException(ErrorCodesFromProxy.errReading);
                        }
                    } while (numBytes > 0);

					content = contentStr.ToArray();
				}

				body = content;
			}

			return body;
		}

		private byte[] ReadChunkedResponseBody(Boolean bConversion)
		{
			MemoryStream body = null;	// accumulated chunk data
			
			int chunkSize = -1;	// size of the next 'chunk'

			// The loop stops at the zero-size chunk. The body is null when the first chunk is
			// already zero. ReadChunkSize consumes the CRLF left after each chunk's data.
			while ((chunkSize = ReadChunkSize()) != 0)
			{
				try
				{
					if (body == null)
					{
						body = new MemoryStream();
					}

                    // Read the whole chunk off the pipe and append it to the body
					ReadBytes(body, chunkSize);
				}
				catch(ConnectionException ce)
				{
				    DebugOutput.WriteLine("-----> HttpProxy.ReadChunkedResponseBody(): " + _address + ", error reading chunked data: " + ce.Message, DebugOutput.VMIN);
					throw new ProxyException(ErrorCodesFromProxy.errReading);
				}
			}

			return (body == null) ? null : body.ToArray();
		}

		private void ReadBytes(Stream destination, int count)
		{
			// The buffer is capped at 8192 bytes. A count of 0 gives an empty buffer, and the loop
			// does not run.
			byte[] block = new byte[Math.Min(count, 8192)];
			int remaining = count;

			while (remaining > 0)
			{
				int numBytes = _streams.Read(block, 0, Math.Min(remaining, block.Length));
				// Read can return fewer bytes than asked, so the loop continues until count is
				// met. A return of 0 before that means the stream ended early.
				if (numBytes <= 0)
				{
					DebugOutput.WriteLine("-----> HttpProxy.ReadBytes(): " + _address + ", connection ended before all data was read", DebugOutput.VMIN);
					throw new ProxyException(ErrorCodesFromProxy.errReading);
				}
				destination.Write(block, 0, numBytes);
				remaining -= numBytes;
			}
		}


		private int ReadChunkSize()
		{
			// Ten characters include the CRLF, which leaves room for at most eight hex digits.
			char[] charArray = new Char[10];
			int size = 0;
			bool done = false;

			char cr = '\r';
			char nl = '\n';

			int rdVal;

			while (done == false)
			{
				try
				{
					rdVal = _streams.ReadByte();
				}
				catch(ConnectionException ce)
				{
					DebugOutput.WriteLine("-----> HttpProxy.ReadChunkSize(): " + _address + ", error reading chunked size: " + ce.Message, DebugOutput.VMIN);
					throw new ProxyException(ErrorCodesFromProxy.errReading);
				}

				if (rdVal == -1 || size >= charArray.Length)
				{
					DebugOutput.WriteLine("-----> HttpProxy.ReadChunkSize(): " + _address + ", chunked size line incomplete or too long", DebugOutput.VMIN);
					throw new ProxyException(ErrorCodesFromProxy.errReading);
				}

				charArray[size] = (char) rdVal;
				++size;

				if (size >= 2)
				{
					done = ((charArray[size - 2].Equals(cr))
						&& (charArray[size - 1].Equals(nl)));
					// A bare CRLF is the terminator of the previous chunk's data, so it is dropped
					// and reading starts over.
					if (done && size == 2)
					{
						done = false;
						size = 0;
						charArray = new char[10];
					}
				}
			}


			string chunkBuf = new string(charArray, 0, size - 2);
			chunkBuf = chunkBuf.Trim();
			// The size is parsed as hex: "1A" gives 26. Eight digits can wrap negative, as
			// "FFFFFFFF" gives -1, which the next check rejects. Non-hex text throws
			// FormatException.
			int chunkSize = Convert.ToInt32(chunkBuf, 16);

			if (chunkSize < 0)
			{
				DebugOutput.WriteLine("-----> HttpProxy.ReadChunkSize(): " + _address + ", invalid chunked size: " + chunkBuf, DebugOutput.VMIN);
				throw new ProxyException(ErrorCodesFromProxy.errReading);
			}
			
            if (chunkSize == 0)
            {
                try
                {
                    // After the "0\r\n" line, two more bytes are read: the CRLF that ends the
                    // chunked body when there are no trailers.
                    _streams.ReadByte();
                    _streams.ReadByte();
                }
                catch (ConnectionException ce)
                {
                    DebugOutput.WriteLine("-----> HttpProxy.ReadChunkSize(): " + _address + ", error reading chunked size final CRLF: " + ce.Message, DebugOutput.VMIN);
                    throw new ProxyException(ErrorCodesFromProxy.errReading);
                }
            }

			return chunkSize;
		}

		#endregion

		protected bool IsActionContentLength()
		{
			// This is a mask test on _actionResult. For example, flags 6 give true here and false
			// for chunked.
			return ((_actionResult & ACTION_CONTENT_LENGTH) == ACTION_CONTENT_LENGTH);
		}

		protected bool IsActionChunked()
		{
			return ((_actionResult & ACTION_CHUNKED) == ACTION_CHUNKED);
		}

		protected bool IsHttp1_0()
		{
			return _bHttp1_0;
		}

		protected void EndProcessing()
		{
			// _connection is null until the first successful OpenConnection, so this is a no-op
			// before then.
			if (_connection != null)
			{
				_connection.CloseConnection();
			}
		}
	}
}
