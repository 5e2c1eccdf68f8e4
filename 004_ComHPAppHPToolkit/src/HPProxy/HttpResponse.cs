/*
 * Turns the header lines read by HttpProxy into a status version, code and reason, plus a
 * Hashtable of field values keyed by upper-cased field name.
 */
using System;
using System.Collections;

using Com.HP.App.HPTools;
using Com.HP.App.HPTools.HPDebug;

namespace Com.HP.App.HPToolkit.HPProxy
{
	public class HttpResponse
	{
		public HttpResponse(string[] headers)
		{
			m_headers = new Hashtable();
			AddHeaders(headers);
		}

		private void AddHeaders(string[] headers)
		{
			string currLine;

			// The first line must be the status line, for example "HTTP/1.1 404 Not Found", which
			// gives "HTTP/1.1", "404" and "Not Found". With fewer than two tokens, the code index
			// throws.
			currLine = headers[0];

			// The reason phrase is the rest of the status line; it may hold spaces or be missing.
			string[] initialVals = currLine.Split(new char[] {' '}, 3);

			m_responseVersion = initialVals[0];
			m_responseCode = initialVals[1];
			m_responseCodeMessage = (initialVals.Length > 2) ? initialVals[2] : String.Empty;

			for (int i = 1; i < headers.Length; ++i)
			{
				currLine = headers[i];

				int colon = currLine.IndexOf(':');
				String field = "";
				String data = "";

				if (colon != -1)
				{
					// ToUpper uses the current culture, so callers must look up keys in that
					// culture's upper case. Values are trimmed.
					field = currLine.Substring(0, colon).ToUpper();
					data = currLine.Substring(colon + 1).Trim();
				}
				else
				{
					// A line without a colon is stored as its own key with an empty value. Empty
					// lines are skipped below.
					field = currLine;
				}

				if (field.Equals(String.Empty) == false)
				{
					// Indexer assignment means a repeated field keeps only its last value.
					m_headers[field] = data;
				}
			}
		}

        public ICollection GetHeaderValues()
        {
            return m_headers.Values;
        }

		public string GetHeaderValue(string key)
		{
			// A missing key returns null, which the header tests in HttpProxy check for.
			return (string) m_headers[key];
		}

		public string GetResponseVersion()
		{
			return m_responseVersion;
		}

		public string GetResponseCode()
		{
			return m_responseCode;
		}

		public string GetResponseCodeMessage()
		{
			return m_responseCodeMessage;
		}

		protected Hashtable	m_headers;
		protected string	m_responseVersion;
		protected string	m_responseCode;
		protected string	m_responseCodeMessage;
	}
}
