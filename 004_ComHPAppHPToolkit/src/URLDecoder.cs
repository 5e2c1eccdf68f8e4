using System;

namespace Com.HP.App.HPToolkit
{
	/// <summary>
	/// Decodes URL encoded strings.
	/// </summary>
	public class URLDecoder
	{

		/// <summary>Constructor for the class.</summary>
		public URLDecoder()
		{
		}

		/// <summary>
		/// Decodes a URL encoded string.
		/// </summary>
		/// <param name="s">The string to be decoded.</param>
		/// <returns>The decoded string.</returns>
		public static string Decode(string s)
		{
			return Decode(s, "UTF-8");
		}

		/// <summary>
		/// Decodes a URL encoded string using a specific encoding scheme.
		/// </summary>
		/// <param name="s">The string to be decoded.</param>
		/// <param name="encoding">The name of a supported character encoding.</param>
		/// <returns>The decoded string.</returns>
		public static string Decode(string s, string encoding)
		{
			// First, replace all '+' characters with spaces.
			string str = s.Replace('+', ' ');

			int p;
			int start = 0;	// Last non-encoded digit read
			byte[] bytesArray=null;	//Bytes object to accumulate decoded %-sequences.

			int strLength = str.Length;
			System.Text.StringBuilder retVal = new System.Text.StringBuilder(strLength);	//Accumutates final text

			while ((p = str.IndexOf('%', start)) >= 0)
			{
				retVal.Append(str.Substring(start, p - start));

				// get all the percentage encoded items in a string of pairs
				start = p;
				for(; p + 2 < strLength && str[p] == '%'; p += 3);

				// make sure the array is long enough
				if (bytesArray == null || bytesArray.Length < ((p - start) / 3))
				{
					bytesArray = new byte[((p - start) / 3)];
				}

				int bytes = 0;	//Number of bytes in buffer
				try
				{
					while (start < p)
					{
						string hexString = str.Substring(start+1, 2);
						bytesArray[bytes] = (byte)int.Parse(hexString, System.Globalization.NumberStyles.HexNumber);
						bytes += 1;
						start += 3;
					}
				}
				catch (System.Exception e)
				{
					Console.WriteLine("Bad hex: " + e.Message);
				}
                retVal.Append(System.Text.Encoding.GetEncoding(encoding).GetChars(bytesArray, 0, bytes));

				if (start < str.Length && str[start] == '%')
				{
					retVal.Append('%');
					start++;
				}
			}
				
			// Add in trailing chars
			if (start < str.Length)
				retVal.Append(str.Substring(start));

			return retVal.ToString();
		}

	}
}
