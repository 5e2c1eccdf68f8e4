using System;
using System.Collections;
using System.Configuration;
using System.IO;

namespace Com.HP.App.HPTools
{
	/// <summary>
	/// Settings of the toolkit. Each key has a default; an appSettings entry of the same name in
	/// the program's .config file overrides it and is read as the type of the default.
	/// </summary>
	public class Preferences
	{
		public static object GetValue(string key)
		{
			object defaultValue = GetDefault(key);
			string configured = ConfigurationManager.AppSettings[key];
			if (configured == null || defaultValue == null)
				return defaultValue;

			if (defaultValue is int)
				return Int32.Parse(configured);
			if (defaultValue is IntPtr)
				return new IntPtr(Int64.Parse(configured));
			return configured;
		}

		private static object GetDefault(string key)
		{
			switch (key)
			{
				case "RootDirectory":
					return AppDomain.CurrentDomain.BaseDirectory;
				case "ProductsDirectory":
					return Path.Combine((string)GetValue("RootDirectory"), "products");
				case "ConnectionTimeout":
					return 5000;
				case "ConnectionPollRate":
					return 5000;
				case "MinWorkingSet":
					return new IntPtr(-1);
				case "MaxWorkingSet":
					return new IntPtr(-1);
				default:
					return null;
			}
		}
	}
}
