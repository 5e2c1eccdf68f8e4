/*
 * Serves a local file as a connection stream. The file is found either as the base path plus Path,
 * or by searching a list of product module directories under the configured products directory.
 * Path must be assigned before OpenConnection or ReOpenConnection, and the connection counts as
 * closed whenever no stream is held.
 */
using System;
using System.Collections;
using System.IO;
using Com.HP.App.HPTools;

namespace Com.HP.App.HPToolkit.HPStreams
{
	/// <summary>
	/// This class will manage a HPStream from a specified file on the local machine.
	/// </summary>
	public class FileConnectionStreams : ConnectionStreams
	{
		#region Declarations
		protected string m_path;
		protected string m_basePath;
		protected ArrayList m_pathList = null;
		#endregion

		#region Constructors
		public FileConnectionStreams(string address, string path, params object[] pathList) : base(address)
		{
			m_basePath = path;
			// Only the first extra argument is used, and it must be an ArrayList of directory
			// names; anything else fails the cast.
			if(pathList.Length > 0)
				m_pathList = (ArrayList)pathList[0];
		}
		#endregion

		#region Methods
		public override void OpenConnection(int timeout, bool secure)
		{
			string absoluteFilePath = GetFileStreamPath(m_basePath, Path);
			// When the directory search finds no match, no stream is created and the connection
			// stays closed without an error.
			if (absoluteFilePath != null) {
				// Create the stream, this relies on the FileStream connection to open the file for us.
				m_streams = new HPFileStream(absoluteFilePath);
			}
		}

		public override void CloseConnection()
		{
			// Close connection to file.
			m_streams.Close();
			m_streams = null;
		}

		public override void ReOpenConnection(int timeout, bool secure)
		{
			// The old stream is closed and dropped before the path is resolved, so a failed search
			// leaves the connection closed.
			if (m_streams != null)
				m_streams.Close();
			m_streams = null;
			string absoluteFilePath = GetFileStreamPath(m_basePath, Path);
			if (absoluteFilePath != null) {
				// Create the stream, this relies on the FileStream connection to open the file for us.
				m_streams = new HPFileStream(absoluteFilePath);
			}
		}

		public override bool IsConnectionClosed()
		{
			return (m_streams == null);
		}

		public string Path
		{
			get	{ 
				if (m_path == null)
					throw new NullReferenceException("--> FileConnectionStreams.Path: path is null, it must be set first");
				return m_path;
			}
			set { m_path = value; }
		}

		protected string GetFileStreamPath(string basePath, string appendPath) {
			if (m_pathList != null && m_pathList.Count != 0) {
				foreach (string productModuleDir in m_pathList) {
					string absoluteFilePath = (string)Preferences.GetValue("ProductsDirectory") + 
						System.IO.Path.DirectorySeparatorChar + 
						productModuleDir + 
						System.IO.Path.DirectorySeparatorChar + 
						appendPath;
					if (File.Exists(absoluteFilePath )) 
						return absoluteFilePath;
				}
				return null;
			} 
			else {
				// Plain concatenation adds no separator, so basePath must already end with one.
				return basePath + appendPath;
			}
		}
		#endregion
	}
}
