/*
 * Looks up localized UI strings from file-based .resources files, choosing a culture from an HTTP
 * Accept-Language list. The constructor takes the culture from the first entry, rebuilds it as a
 * language-region culture, sets the thread's UI culture and opens the global resource file under
 * the configured root directory. After a device is assigned, GetString first tries a per-model
 * resource file under the device's product path. When that yields nothing, it falls back to the
 * global file. Text direction is set as a side effect of parsing locale entries.
 */
using Com.HP.App.HPTools;
using Com.HP.App.HPTools.HPDebug;
using Com.HP.App.HPToolkit.HPDevice;
using System;
using System.Globalization;
using System.IO;
using System.Resources;
using System.Threading;

namespace Com.HP.App.HPToolkit
{
	/// <summary>
	/// Retrieves strings from .resources file
	/// </summary>
	public class ClientStringFactory  {
		#region Declarations
		private  ResourceManager m_res;            // resource object    
		private string m_DeviceLocation;
		private string m_DeviceResName;
		private string m_PropertiesFilename;

		private string m_textDirection;
		private CultureInfo m_browserLocale;
		#endregion

		#region Constructors/Finalizers
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="propertiesFilename">Name of properties resource file to load.</param>
		/// <param name="locales">HTTP Accept-Language header.</param>
		public ClientStringFactory(string propertiesFilename, string locales) {
			CultureInfo prefLocale = RetrievePreferredCulture(locales);
			if(propertiesFilename == null) {
				propertiesFilename = "GlobalStrings";
			}
			if (prefLocale == null) {
				prefLocale = new CultureInfo("en-US");
			}

			m_PropertiesFilename = propertiesFilename;

			try {
				// Rebuilds the culture from its two-letter language and region, e.g. en-US gives
				// "en" + "-" + "US"; a culture without a region is logged and en-US is used.
				m_browserLocale = new CultureInfo(
					prefLocale.TwoLetterISOLanguageName + "-" + 
					new RegionInfo(prefLocale.LCID).TwoLetterISORegionName
					);
			}
			catch(Exception e) {
				m_browserLocale = new CultureInfo("en-US");
				DebugOutput.WriteLine("Error: " + e.Message, DebugOutput.VMIN);
			}

			// Set the CurrentUICulture so that the correct .resources file can be loaded.  If this is not set,
			// no .resource file will be loaded and an exception gets thrown.
			Thread.CurrentThread.CurrentUICulture = m_browserLocale;

			// The Preferences root directory is the folder that holds the global resource file;
			// the third argument is null, so the default ResourceSet type is used.
			string hpdevkitPath = (string)Preferences.GetValue("RootDirectory");
			// Load in the stringfactory rsource (.resources) file.  This has basic information for
			// the entire application (eg. devkit.displayname)
			m_res = ResourceManager.CreateFileBasedResourceManager(propertiesFilename,hpdevkitPath,null);
			// Device lookup stays off until StringFactoryDevice is set, because GetString searches
			// device resources only when this is non-null.
			m_DeviceLocation = null;
		}

		public virtual string Language{
			get {
				return m_browserLocale.TwoLetterISOLanguageName;
			}
		}

		public virtual string Country{
			get {
				// Recomputed from the culture's LCID on every call, so en-US yields US.
				return new RegionInfo(m_browserLocale.LCID).TwoLetterISORegionName;
			}
		}

		public virtual Device StringFactoryDevice {
			set {
				if (value != null) {
					string devModel = (string)value["model"];
					// Replace all spaces in model name with underscore character. (eg. HP LaserJet 3055 = HP_LaserJet_3055_Res)
					string devModelName = devModel.Replace(' ', '_');
					// The _Res name is the base name of the per-model resource file, and the
					// location ends with a separator so it names a directory; a null value is
					// ignored, so an assigned device is never cleared.
					m_DeviceResName = devModelName + "_Res";
					m_DeviceLocation = (string)value["ProductPath"] 
						+ Path.DirectorySeparatorChar			// '/' on linux, '\' on win32
						+ "resources"
						+ Path.DirectorySeparatorChar;
				}
			}
		}

		/// <summary>
		/// Changes only the resource name, not the location, so it affects lookups only after
		/// StringFactoryDevice has supplied a location.
		/// </summary>
		public virtual string StringFactoryDeviceModel {
			set {
				if (value != null) {
					string devModelName = value.Replace(' ', '_');
					m_DeviceResName = devModelName + "_Res";
				}
			}
		}

		public virtual string TextDirection {
			get { return m_textDirection;}
			set { m_textDirection = value;}
		}
		#endregion

		#region Methods
		/// <summary>
		/// Creates a preferred CultureInfo object based on languages in a 
		/// list of locales..
		/// </summary>
		/// <param name="locales">Comma seperated list of locale codes in priority order.</param>
		/// <returns>Preferred CultureInfo object.</returns>
		protected CultureInfo RetrievePreferredCulture(string locales) {
			// The loop stops at the first entry that gives a culture; an entry that
			// CultureInfo.CreateSpecificCulture rejects, such as "*", is skipped, and when none is
			// left the result is null.
			string[] localeList = locales.Split(','); 
			CultureInfo pref = null;
			int i = 0;
			while(pref == null && i < localeList.Length) {
				try {
					pref = RetrieveCulture(localeList[i]);
				}
				catch(CultureNotFoundException) {
				}
				i++;
			}
			return pref;
		}

		/// <summary>
		/// Retrieves a CultureInfo object based on an Accept-Language
		/// locale entry.
		/// </summary>
		/// <param name="locale">Locale entry, optionally followed by a quality factor.</param>
		/// <returns>CultureInfo object based on the given locale.</returns>
		protected CultureInfo RetrieveCulture(string locale) {
			// Split off the quality factor (qs) from locale. 
			// format is "locale;qs"
			string[] localeParts = locale.Split(';');								

			// Example: "fr-CA;q=0.8" gives fr-CA; the quality factor is discarded, so ordering
			// comes only from position in the list.
			string language = localeParts[0]; 
			// Every parsed entry overwrites TextDirection, so the last entry examined sets it.
			SetTextDirectionBasedOnLanguage(language);

			return CultureInfo.CreateSpecificCulture(language);
		}

		protected void SetTextDirectionBasedOnLanguage(string lang) {
			// Only bare two-letter codes match: "ar" gives rtl, but "ar-SA" gives ltr.
			if (lang.ToUpper().Equals("AR") || 
				lang.ToUpper().Equals("HE"))
				TextDirection="rtl";
			else
				TextDirection = "ltr";
		}
		
		/// <summary>
		/// Gets the specified string element with the given parameter.
		/// </summary>
		/// <param name="element">Element to return the string value for.</param>
		/// <param name="parameter">Parameter to substitute in the element's string value.</param>
		/// <returns>The element's string value with the parameter in place of $</returns>
		public virtual string GetString(string element, string parameter) {
			string ret = GetString (element);
			// Only the first $ is replaced, e.g. "Found $ of $ pages" with parameter "3" gives
			// "Found 3 of $ pages".
			int charLocation = ret.IndexOf("$");
			if (charLocation > -1)
				ret = ret.Substring(0, charLocation) + parameter + ret.Substring(charLocation + 1, ret.Length - charLocation-1);

			return ret;
		}
		public virtual string GetString(string element) {
			string ret = null;
			try {
				if(m_DeviceLocation != null) {
					ret = searchDeviceProperties(element);
				}
				// An empty string is how searchDeviceProperties reports a missing key, so it
				// counts as a miss and the global file is consulted.
				if (ret == null || ret.Equals("")) {
					ret = m_res.GetString(element, m_browserLocale);
				}
				// A key missing from both sources yields placeholder text, never null, so callers
				// always get a string.
				if (ret == null)
					return "Key " + element + " not found.";
				else
					return ret;
			}
			catch(Exception e) {
				DebugOutput.WriteLine(e.Message, (int)LoggingLevel.ERROR);
				return "Key " + element + " not found.";
			}
		}

		public virtual string searchDeviceProperties(string element) {
			ResourceManager deviceResources = null;			
			string stringElem = null;
			try {
				// Re-applies the chosen culture to whatever thread is calling, which need not be
				// the thread that ran the constructor.
				Thread.CurrentThread.CurrentUICulture = m_browserLocale;
				// A new ResourceManager is built on every call, so nothing is cached between
				// lookups.
				deviceResources = ResourceManager.CreateFileBasedResourceManager(m_DeviceResName, m_DeviceLocation, null);
				stringElem = deviceResources.GetString(element, m_browserLocale);
				deviceResources.ReleaseAllResources();
				if (stringElem == null)
					return "";
				else
					return stringElem;
			}
			catch(Exception e) {
				// Returning null on failure, e.g. when no file exists for the model, also sends
				// GetString to the global file.
				DebugOutput.WriteLine(e.Message, (int)LoggingLevel.ERROR);
				return null;
			}
		}
		#endregion
	}
}
