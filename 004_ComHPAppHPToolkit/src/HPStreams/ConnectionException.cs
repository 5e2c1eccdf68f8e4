using Com.HP.App.HPToolkit;

namespace Com.HP.App.HPToolkit.HPStreams
{
	public class ConnectionException : DevKitBaseException
	{
		/// <summary>
		/// Constructs a new ConnectionException object with a message string.
		/// </summary>
		/// <param name="msg">The message.</param>
		public ConnectionException(string msg) : base(msg)
		{
		}
	}
}
