using System;
using System.Text;

namespace Com.HP.App.HPToolkit
{
	/// <summary>
	/// URL encodes strings as application/x-www-form-urlencoded with UTF-8; URLDecoder reverses it.
	/// </summary>
	public class UTF8Encoder
	{
		/// <summary>
		/// Letters, digits and "-_.*" stay as they are, a space becomes '+', and every other
		/// character becomes %XX for each byte of its UTF-8 form.
		/// </summary>
		/// <param name="s">The string to be encoded.</param>
		/// <returns>The encoded string.</returns>
		public static string Encode(string s)
		{
			StringBuilder retVal = new StringBuilder(s.Length);
			foreach (byte b in Encoding.UTF8.GetBytes(s))
			{
				char c = (char)b;
				if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || "-_.*".IndexOf(c) != -1)
					retVal.Append(c);
				else if (c == ' ')
					retVal.Append('+');
				else
					retVal.Append('%').Append(b.ToString("X2"));
			}
			return retVal.ToString();
		}
	}
}
