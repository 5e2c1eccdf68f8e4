/*
 * Builds an application exception that writes its message to the debug output as it is created. It
 * can format the message with string.Format first and can wrap an inner exception. The formatting
 * constructors run the text through FormatString and then chain to the plain constructors, so each
 * instance logs once. A failure inside the logging call is swallowed, so logging cannot replace
 * the exception being built.
 */
using System;
using System.Runtime.Serialization;
namespace Com.HP.App.HPToolkit
{
	/// <summary>
	/// Extension of Exception class which will throw a ApplicationException
	/// </summary>
	[Serializable]
	public class DevKitBaseException : ApplicationException ,ISerializable
		{
		/// <summary>
		/// Standard constructor for a terminal exception
		/// </summary>
		/// <param name="msg"></param>
		public DevKitBaseException( string msg ) : base(msg)
			{
				try {
					Com.HP.App.HPTools.HPDebug.DebugOutput.WriteLine(msg, Com.HP.App.HPTools.HPDebug.DebugOutput.VMIN);
				}catch ( Exception )		{	}
			}
		/// <summary>
		/// Standard constructor for a formatted terminal exception
		/// </summary>
		/// <param name="msg"></param>
		/// <param name="formatParams">object[] which must match the parameters defined in the msg format specification</param>
		public DevKitBaseException ( string msg, params object[] formatParams) : this ( FormatString(msg, formatParams) )
			{}
		/// <summary>
		/// Standard constructor for an Exception wrapper
		/// </summary>
		/// <param name="e">The internal exception</param>
		/// <param name="msg">Exception specific Message</param>
		public DevKitBaseException( Exception e, string msg ) : base(msg, e)
			{
			try	{
				// Logs the message and then the inner exception's message on a new line; a null
				// inner exception makes e.Message throw inside the try, which is caught, so
				// nothing is logged.
				Com.HP.App.HPTools.HPDebug.DebugOutput.WriteLine(
					"{0}\nInner Exception: {1}",
					Com.HP.App.HPTools.HPDebug.DebugOutput.VMIN,
					msg,
					e.Message
					);
			}catch ( Exception )		{	}
			}
		/// <summary>
		/// Standard constructor for an Exception wrapper with formatted exception text
		/// </summary>
		/// <param name="e">The internal exception</param>
		/// <param name="msg">Exception specific Message</param>
		/// <param name="formatParams">object[] which must match the parameters defined in the msg format specification</param>
		public DevKitBaseException ( Exception e, string msg, params object[] formatParams) : this ( e, FormatString(msg, formatParams) )
			{}
 		/// <summary>
 		/// Falls back to the raw text when string.Format throws, e.g. msg "{0} of {2}" with only
 		/// two parameters returns "{0} of {2}" unchanged rather than failing the constructor.
 		/// </summary>
 		private static string FormatString ( string msg, params object[] formatParams)
			{
			try
				{ return string.Format(msg,formatParams ); }
			catch ( Exception )
				{ return msg; }
			}
		/// <summary>
		/// Adds no fields of its own and only defers to the base serialization.
		/// </summary>
		public override void GetObjectData (SerializationInfo info, StreamingContext context) {
			base.GetObjectData (info, context);
		}
		}

}
