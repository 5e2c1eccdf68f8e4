/*
 * Stores string values per port name on disk, under one static lock. GetObject and SetObject both
 * reload the port's whole file through Load, and SetObject rewrites that file in full. Because of
 * the lock, reads and writes in one process never interleave.
 */
using System;
using System.Collections;
using System.IO;

namespace Com.HP.App.HPTools
{
	/// <summary>
	/// A string value kept by the PersistenceManager.
	/// </summary>
	public class PersistedString
	{
		private string _value;

		public PersistedString(string value)
		{
			_value = value;
		}

		public string StringValue
		{
			get { return _value; }
		}
	}

	/// <summary>
	/// Keeps values per port name in files under RootDirectory/persistence, one file a port with
	/// one escaped "key=value" line a key, so they outlive the program.
	/// </summary>
	public class PersistenceManager
	{
		private static readonly object _lock = new object();

		public static object GetObject(string portName, string key)
		{
			lock (_lock)
			{
				string value = (string)Load(portName)[key];
				return value == null ? null : new PersistedString(value);
			}
		}

		public static void SetObject(string portName, string key, PersistedString value)
		{
			lock (_lock)
			{
				Hashtable values = Load(portName);
				// A null string is stored as empty, so a later GetObject returns an empty
				// PersistedString; only a key that is absent yields null.
				values[key] = value.StringValue == null ? String.Empty : value.StringValue;

				string fileName = GetFileName(portName);
				Directory.CreateDirectory(Path.GetDirectoryName(fileName));
				using (StreamWriter writer = new StreamWriter(fileName))
				{
					foreach (DictionaryEntry entry in values)
						writer.WriteLine(Uri.EscapeDataString((string)entry.Key) + "=" + Uri.EscapeDataString((string)entry.Value));
				}
			}
		}

		private static Hashtable Load(string portName)
		{
			Hashtable values = new Hashtable();
			string fileName = GetFileName(portName);
			if (File.Exists(fileName))
			{
				foreach (string line in File.ReadAllLines(fileName))
				{
					int index = line.IndexOf('=');
					// index > 0 skips lines without '=' and lines that start with it. Keys and
					// values are escaped, so an '=' inside them is written as %3D and the first
					// '=' is always the separator.
					if (index > 0)
						values[Uri.UnescapeDataString(line.Substring(0, index))] = Uri.UnescapeDataString(line.Substring(index + 1));
				}
			}
			return values;
		}

		private static string GetFileName(string portName)
		{
			return Path.Combine(Path.Combine((string)Preferences.GetValue("RootDirectory"), "persistence"), Uri.EscapeDataString(portName) + ".txt");
		}
	}
}
