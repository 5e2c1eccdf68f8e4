namespace Com.HP.App.HPToolkit.HPProxy
{
	using System;
	using System.Collections;
	using System.Collections.Specialized;
	using System.Text;

	/// <summary>
	/// The HttpRequest class is the core object of this assembly that is used to generate http/1.0 and 1.1 request.
	/// </summary>
	public class HttpRequest
	{
		static readonly int m_port = 3910;
		static readonly string CRLF = "\r\n";
		protected Hashtable m_headerTable;
		protected string m_request;
		protected string m_url;
		protected MethodFilter m_method;
		protected ProtocolFilter m_protocolVersion;
		protected string m_postBody;
	
		/// <summary>The Default Constructor for this class</summary>
		protected HttpRequest()
		{
			m_headerTable = new Hashtable();
		}

		/// <summary>The Constructor uses Method of HttpRequestFilters.GET and HttpProcotols.HTTP1_1</summary>
		///<param name="url">The URL of the request</param>
		public HttpRequest(string url)
			: this(url, MethodFilter.Get, ProtocolFilter.Http1_1)
		{
		}

		/// <summary>The constructor that sets the URL and the method while using HttpProtocol.HTTP1_1</summary>
		///<param name="url">The URL of the request</param>
		///<param name="method">The method (ie, GET, PUT, POST, ...) of the HTTP request.</param>
		public HttpRequest(string url, MethodFilter method)
			: this(url, method, ProtocolFilter.Http1_1)
		{
		}

		/// <summary>This constructor takes a URL and a collection of elements (AKA a Hashtable).  This
		///          defaults to the method of HttpMethod.POST and the protocol of HttpProtocol.HTTP1_1.</summary>
		///<param name="url">The URL of the Request</param>
		///<param name="elements">The collection of elements for use in the body of a POST request</param>
		///<param name="encodeBodyValues">This indicates that the Values in the given hashtable will be required to be encoded (ie, standard ASCII values are passed to this method for processing)</param>
		public HttpRequest(string url, NameValueCollection elements, bool encodeBodyValues)
			: this(url, MethodFilter.Post, ProtocolFilter.Http1_1)
		{
			ProcessBody(elements, encodeBodyValues);
		}

		/// <summary>This constructor takes the required parameters for building the request.</summary>
		///<param name="url">The URL of the Request</param>
		///<param name="body">The body of an existing POST request.</param>
		public HttpRequest(string url, string body)
			: this(url, MethodFilter.Post, ProtocolFilter.Http1_1)
		{
			Body = body;
		}

		/// <summary>This constructors sets all the required fields for build the request.</summary>
		///<param name="url">The URL of the Request</param>
		///<param name="method">The method (ie, GET, PUT, POST, ...) of the HTTP request.</param>
		///<param name="protocolVersion">The protocol for the HTTP request - either HTTP/1.0 or HTTP/1.1</param>
		public HttpRequest(string url, MethodFilter method, ProtocolFilter protocolVersion)
			: this()
		{
			Url = url;
			Method = method;
			ProtocolVersion = protocolVersion;
		}

		/// <summary>Sets and Gets the Method of this request</summary>
		public MethodFilter Method
		{
			get { return m_method; }
			set 
			{
				if (! (value == MethodFilter.Get || value == MethodFilter.Post || value == MethodFilter.Head))
					throw new NotSupportedException("HttpRequest.Method only supports GET, POST or HEAD.");
				m_method = value; 
			}
		}

		/// <summary>Sets and Gets the URL of this request - no processing is done on the URL specified!</summary>
		public string Url
		{
			get { return m_url; }
			set
			{
				// make sure he assigned somthing to this, prevent a stupidity (like assigning a null to this prop)
				if (value == null)
					throw new NullReferenceException("Cannot assign null to the Url Property");
				
				m_url = value;  
			}
		}

		/// <summary>Sets and Gets the Protocol for this request (either HTTP/1.0 or HTTP/1.1)</summary>
		public ProtocolFilter ProtocolVersion
		{
			get { return m_protocolVersion; }
			set
			{
				if (! (value == ProtocolFilter.Http1_0 || value == ProtocolFilter.Http1_1))
					throw new NotSupportedException("HttpRequest.ProtocolVersion only supports HTTP/1.0 and HTTP/1.1.");
				m_protocolVersion = value;
			}
		}

		/// <summary>Use this property to get at the resulting request object</summary>
		public string Request
		{
			get 
			{
				// add all headers known
				AddHeaders(null);
				GenerateHttpRequest();

				return m_request;
			}
		}

		/// <summary>Sets and Gets the body of an http request (a POST).</summary>
		public string Body
		{
			get { return m_postBody; }
			set { m_postBody = value; }
		}

		/// <summary>Creates the string for the http request for a given HttpRequest Object.</summary>
		protected void GenerateHttpRequest()
		{
			// get all the stuff for the request line
			string method = RetrieveMethodString();
			string protocolVer = RetrieveProtocolVerString();
			
			// build the first line
			StringBuilder sb = new StringBuilder();
			sb.Append(method).Append(" ").Append(Url).Append(" ").Append(protocolVer);

			// build the header crap
			IDictionaryEnumerator dEnum = m_headerTable.GetEnumerator();
			while (dEnum.MoveNext())
			{
				sb.Append(HttpRequest.CRLF);
				
				string headerKey = (string) dEnum.Key;
				string headerValue = (string) dEnum.Value;
				sb.Append(headerKey).Append(":").Append(headerValue);
			}	

			// place the final CRLF in place
			sb.Append(HttpRequest.CRLF).Append(HttpRequest.CRLF);

			// think of this as the BODY of the message
			if (Method == MethodFilter.Post && Body != null)
				sb.Append(Body).Append(HttpRequest.CRLF);

			m_request = sb.ToString();
		}

		/// <summary>If applicable, calling this method will cause the entire body of the http request to be placed into the body.</summary>
		protected void ProcessBody(NameValueCollection bodyElements, bool encode)
		{
			StringBuilder sb = new StringBuilder();

			for (int i=0; i<bodyElements.Count; i++)
			{
				string key = bodyElements.GetKey(i);
				string value = bodyElements.Get(key);

				if (encode)
					value = UTF8Encoder.Encode(value);

				sb.Append(key).Append("=").Append(value).Append("&");
			}

			// get rid of the extra '&' at the end of the prior loop
			if (sb.Length > 0)
			{
				sb.Remove(sb.Length -1, 1);
				Body = sb.ToString();
			}
		}

		/// <summary>Converts the HttpRequestMethodFilter enum to a string (ie, HttpRequestMethodFilter.Head = "Head", etc).</summary>
		///<returns>The string value of the method for this class in the appropriate case.</returns>
		protected string RetrieveMethodString()
		{
			switch (Method)
			{
				case MethodFilter.Head:
					return "HEAD";

				case MethodFilter.Get:
					return "GET";

				case MethodFilter.Post:
					return "POST";

				default:
					return null;
			}
		}

		/// <summary>Converts the HttpRequestProtocolFilter enum to a string (ie, HttpRequestProtocolFilter.HTTP1_1 = "HTTP/1.1", etc).</summary>
		///<returns>The string value of the protocol for this class in the appropriate case.</returns>
		protected string RetrieveProtocolVerString()
		{
			switch (ProtocolVersion)
			{
				case ProtocolFilter.Http1_0:
					return "HTTP/1.0";

				case ProtocolFilter.Http1_1:
					return "HTTP/1.1";

				default:
					return null;
			}
		}

		/// <summary>When this method is passed null for the headers argument, it will create the three header lines that are always requred based on the values for Port and Method given.</summary>
		///<param name="headers">An array of strings, where each string has the format of 'headerName:headerValue', again, actual header name and value would be given in each string.  Do not pass in the formatted stuff!</param>
		public void AddHeaders(string[] headers)
		{
			if (headers == null)
			{
				AddHeader("HOST", "localhost:" + m_port);
				AddHeader("USER-AGENT", HttpProxy.ProxyVersion);

				// is there a body to this request?
				if (Body == null)
					AddHeader("CONTENT-LENGTH", "0");
				else
					AddHeader("CONTENT-LENGTH", Body.Length.ToString());
			}
			else
			{
				// now incase someone passes in a header that contains a colon...
				for (int i=0; i<headers.Length; i++)
				{
					string[] tokens = headers[i].Split(new char[] {':'});
					string headerValue = "";
					for (int k=1; k<tokens.Length; k++)
					{
						if (k == tokens.Length - 1)
							headerValue += tokens[k];
						else
							headerValue += tokens[k] + ":";
					}
					AddHeader(tokens[0], headerValue);
				}
			}
		}

		/// <summary>This method adds the given header to the headers for this object.</summary>
		///<param name="headerName">The Name of the header (ie, in the header, 'host:localhost', it would be 'host' in this param).</param>
		///<param name="headerValue">The Value of the header (ie, in the header, 'host:localhost', it would be 'localhost' in this param).</param>
		public void AddHeader(string headerName, string headerValue)
		{
			m_headerTable[headerName.Trim().ToUpper()] = headerValue;
		}
	}
}
