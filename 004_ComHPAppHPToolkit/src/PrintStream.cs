/*
 * Copies a file to a printer as a raw print job. ProcessPrintStream first opens the file for
 * reading. For connection types starting with "Network" it opens an IP connection on port 9100;
 * for types starting with "Direct" it opens a Dot4 "PRINT" channel. Once a connection is open, a
 * new thread runs StartThread. That thread copies the file in BufferSize chunks and then closes
 * both the file and the connection.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Com.HP.App.HPToolkit.HPProxy;
using Com.HP.App.HPToolkit.HPStreams;
using Com.HP.App.HPTools.HPDebug; 

namespace Com.HP.App.HPToolkit
{
	public class PrintStream
	{
		private string m_fileName;
		private string m_streamConnection;
		private Stream m_fileStream;
		private string m_connectionType;
		private Dot4ConnectionStreams m_dot4;
		private IPConnectionStreams m_eio;

		public PrintStream(string devAddress, string fileName)
		{
			m_streamConnection = devAddress;
			m_fileName = fileName;
		}

		public StreamReturnValue ProcessPrintStream(string connectionType)
		{
			bool success = true;
			try
			{
				// FileShare.Read lets other readers keep the file open. A missing file is logged
				// and sets success to false, so no connection is opened.
				m_fileStream = new FileStream(m_fileName, FileMode.Open, FileAccess.Read, FileShare.Read);
			}
			catch (FileNotFoundException e)
			{
				string strError = "File Not Found: " + m_fileName + ", " + e.Message;
				DebugOutput.WriteLine(strError, DebugOutput.VMAX);
				success = false;
			}

			if (success)
			{
				m_connectionType = connectionType;
			}

			if (success && m_connectionType.StartsWith("Network"))
			{
				// Port 9100 is the usual raw printing port.
				m_eio = new IPConnectionStreams(m_streamConnection, 9100);
				try
				{
					m_eio.OpenConnection(-1, false);
				}
				catch (ConnectionException e)
				{
					string strError = "No connection: " + e.Message;
					DebugOutput.WriteLine(strError, DebugOutput.VMAX);
					success = false;
				}
			}
			else if (success && m_connectionType.StartsWith("Direct"))
			{
				try
				{
					m_dot4 = new Dot4ConnectionStreams(m_streamConnection, -1, "PRINT");
					m_dot4.OpenConnection(-1, false);
				}
				catch (ConnectionException e)
				{
					string strError = "Unable to connect to device on port: " + m_streamConnection + ", " + e.Message;
					DebugOutput.WriteLine(strError, DebugOutput.VMAX);
					success = false;
				}
			}
			if (success)
			{
				// start the printing thread
				if (m_eio != null || m_dot4 != null)
				{
					Thread printThread = new Thread(new ThreadStart(this.StartThread));
					printThread.Start();
				}
			}
			else if (m_fileStream != null)
			{
				// On failure the file is closed here, because no thread will close it.
				m_fileStream.Close();
			}
			return null;
		}

		/// <summary>
		/// Sends the opened file over the opened connection, then closes both.
		/// </summary>
		public void StartThread()
		{
			// The network connection is used when it exists; otherwise the Dot4 one.
			ConnectionStreams connection = (m_eio != null) ? (ConnectionStreams)m_eio : m_dot4;
			try
			{
				byte[] buffer = new byte[connection.BufferSize];
				int count;
				// The loop runs until Read returns 0. Only count bytes are written, so a last
				// partial chunk is not padded with leftover data from the buffer.
				while ((count = m_fileStream.Read(buffer, 0, buffer.Length)) > 0)
				{
					connection.Streams.Write(buffer, 0, count);
				}
			}
			catch (ConnectionException e)
			{
				DebugOutput.WriteLine("Could not print " + m_fileName + ": " + e.Message, DebugOutput.VMAX);
			}
			finally
			{
				// The finally block closes both the connection and the file even after a logged
				// ConnectionException.
				connection.CloseConnection();
				m_fileStream.Close();
			}
		}
	} // end of class PrintStream
}//end of namespace Com.HP.App.HPToolkit
