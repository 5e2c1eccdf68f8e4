/*
 * Looks up localized UI strings for the best culture in a comma-separated locale list. Strings are
 * searched first in the current device model's resources, then in each ancestor model's, then in
 * the global resource set. The constructor picks a culture, rebuilds it as language-region,
 * records text direction and a Chinese variant country, and opens the global file-based resources.
 * Assigning StringFactoryDevice opens the device resources and takes the device's inheritance
 * list. GetString returns a "Key ... not found." message instead of null.
 */
using System; 
using System.Collections; 
using System.Globalization;
using System.IO;
using System.Resources; 
using Com.HP.App.HPTools;
using Com.HP.App.HPTools.HPDebug;

using Com.HP.App.HPToolkit.HPDevice;

namespace Com.HP.App.HPToolkit 
{ 
	public class StringFactory { 

		// local resource bundle
		ResourceManager m_res; 

		// device resource bundle
		ResourceManager m_DeviceRes;
        /// <summary>
        /// The device model chain; index 0 is the model itself, so the inherited search starts at
        /// 1.
        /// </summary>
        ArrayList m_DeviceInheritanceList;
        string m_DeviceLocation = null;
        string m_DeviceResName = null;
        string m_PropertiesFilename;
		
		// direction property based on language
		string m_textDirection; 

		// special case for chinese.  This will handle traditional chinese
		// versus simplified chinese
		string m_specialCaseCountry = null;

		// default locale value
		CultureInfo m_browserLocale; 

        public StringFactory(string propertiesFilename, string locales) {
            // A null locales string throws when split; a list with no usable entry falls back to
            // en-US below.
            CultureInfo preferred = RetrievePreferredCulture(locales);
            if (propertiesFilename == null) {
                propertiesFilename = "GlobalStrings";
            }
            if (preferred == null) {
                preferred = new CultureInfo("en-US");
            }
            m_PropertiesFilename = propertiesFilename;
            try {
                // Serbian cultures are kept as given; others are rebuilt from the two-letter
                // language and the region of the culture's LCID, e.g. en-GB gives en plus GB, with
                // en-US if RegionInfo fails.
                if (preferred.Name.StartsWith("sr")) {
                    m_browserLocale = preferred;
                } else {
                    m_browserLocale = new CultureInfo(preferred.TwoLetterISOLanguageName +
                        "-" +
                        new RegionInfo(preferred.LCID).TwoLetterISORegionName);
                }
            } catch (Exception e) {
                m_browserLocale = new CultureInfo("en-US");
                DebugOutput.WriteLine("Error: "+ e.Message, DebugOutput.VMIN);
            }

            // These two names override that rebuild and fix the country reported by Country as tw
            // or cn.
            if ((preferred.Name.Equals("zh-CHT")) || (preferred.Name.Equals("zh-CHS"))) {
                m_browserLocale = preferred;
                if (preferred.Name.EndsWith("CHT")) {
                    m_specialCaseCountry = "tw";
                } else {
                    m_specialCaseCountry = "cn";
                }
            }
            // Global strings come from files named after propertiesFilename under
            // RootDirectory/resources/strings.
            m_res = ResourceManager.CreateFileBasedResourceManager(propertiesFilename, Preferences.GetValue("RootDirectory") +"/resources"+ Path.DirectorySeparatorChar + "strings" + Path.DirectorySeparatorChar, null);
            m_DeviceLocation = null;
        }

        public CultureInfo CurrentCulture {
            get {
                return m_browserLocale;
            }
        }


        /**
         * Get 2-letter language code.
         * 
         * @return 2-letter language code, as per ISO 639.
         */
        public virtual String Language {
            get {
                return m_browserLocale.TwoLetterISOLanguageName;
            }
        }


        /**
         * Get 2-letter language country code.
         * 
         * @return 2-letter country code.
         */
        public virtual String Country {
            get {
                // deal with special case for chinese
                if (m_specialCaseCountry != null) {
                    return m_specialCaseCountry;
                }
                return new RegionInfo(m_browserLocale.LCID).TwoLetterISORegionName;
            }
        }


        public virtual Com.HP.App.HPToolkit.HPDevice.Device StringFactoryDevice {
            set {
                if (value != null) {
                    // The device must hold a string under "model"; spaces become underscores to
                    // form the resource base name, e.g. "Model X" gives Model_X.
                    string strModel = (string)value["model"];
                    string resourcedModel = strModel.Replace(' ', '_');
                    m_DeviceInheritanceList = value.InheritanceList;
                    m_DeviceResName = resourcedModel;
                    // Device strings live under the device's ProductPath in resources/strings.
                    m_DeviceLocation = ((string)value["ProductPath"]) + Path.DirectorySeparatorChar + "resources" + Path.DirectorySeparatorChar + "strings" + Path.DirectorySeparatorChar;
                    m_DeviceRes = ResourceManager.CreateFileBasedResourceManager(m_DeviceResName, m_DeviceLocation, null);
                }
            }
        }

        public virtual string StringFactoryDeviceModel {
            set {
                if (value != null) {
                    // Only the base name changes; a resource manager already opened by
                    // StringFactoryDevice keeps its own name.
                    m_DeviceResName = value.Replace(' ', '_');
                }
            }
        }

        public virtual String TextDirection {
            get {
                return m_textDirection;
            }
            set {
                m_textDirection = value;
            }
        }


        protected CultureInfo RetrievePreferredCulture(string locales) {
            string[] strLoc = locales.Split(',');
            CultureInfo cultureInfo = null;
            int i = 0;
            // Tries each entry in order and keeps the first that yields a culture, skipping
            // unknown names; e.g. "xx,fr-FR" gives fr-FR, and no match gives null. Every attempt
            // resets TextDirection, so it ends up reflecting the chosen entry.
            while (cultureInfo == null && i < strLoc.Length) {
                try {
                    cultureInfo = RetrieveCulture(strLoc[i]);
                } catch (CultureNotFoundException) {
                }
                i++;
            }

            return cultureInfo;
        }


        protected CultureInfo RetrieveCulture(string locale) {
            // Drops an HTTP quality suffix, e.g. fr-FR;q=0.8 becomes fr-FR.
            string[] tmpLocale = locale.Split(';');
            string strLocale = tmpLocale[0];
            // Parse direction property from client.
            SetTextDirectionBasedOnLanguage(strLocale);

            CultureInfo cInfo;
            // These two Chinese names are created directly instead of through
            // CreateSpecificCulture.
            if ((strLocale.Equals("zh-CHT") || (strLocale.Equals("zh-CHS")))) {
                cInfo = new CultureInfo(strLocale);
            } else {
                cInfo = CultureInfo.CreateSpecificCulture(strLocale);
            }

            return cInfo;
        }

        protected void SetTextDirectionBasedOnLanguage(string lang) {
            // Compared in upper case, so ar-SA or he-IL give rtl and every other language gives
            // ltr.
            if ((lang.ToUpper().StartsWith("AR")) ||
                (lang.ToUpper().StartsWith("HE"))) {
                TextDirection = "rtl";
            } else {
                TextDirection = "ltr";
            }
        }

        public virtual String GetString(String element, String parameter) {
            string retValue = GetString(element);

            // Only the first $ is replaced, e.g. "Found $ files" with 3 gives "Found 3 files"; a
            // not-found message has no $ and comes back unchanged.
            int parameterIndex = retValue.IndexOf("$");
            if (parameterIndex > -1) {
                retValue = retValue.Substring(0, parameterIndex) + parameter + retValue.Substring(parameterIndex + 1);
            }
            
            return retValue;
        }

        public virtual String GetString(String element) {
            string str = null;
            try {
                // Device resources are searched only after StringFactoryDevice has set a location.
                if (m_DeviceLocation != null) {
                    str = searchDeviceProperties(element);
                }
                if (str == null) {
                    // Falls back to the global resources for the chosen culture; any exception in
                    // either lookup also produces the not-found message.
                    str = m_res.GetString(element,
                        m_browserLocale);
                }
                if (str == null) {
                    return "Key " + element + " not found.";
                } else {
                    return str;
                }
            } catch (Exception e) {
                DebugOutput.WriteLine(e.Message, DebugOutput.VMMED);
                return "Key " + element + " not found.";
            }
        }

        public virtual String searchDeviceProperties(String element) {
            String str = null;
            try {
                try {
                    // A failing device lookup is swallowed so the inherited models are tried next.
                    str = m_DeviceRes.GetString(element, m_browserLocale);
                } catch (Exception) {
                }

                if (str == null) {
                    if (m_DeviceInheritanceList != null) {
                        return (searchInheritedDevices(element));
                    }
                    return null;
                } else {
                    // A value that is only a line break is returned as String.Empty, which still
                    // ends the search because it is not null.
                    if (str.Equals("\r") || str.Equals("\n") || str.Equals("\r\n")) {
                        return String.Empty;
                    } else {
                        return str;
                    }
                }
            } catch (Exception e) {
                DebugOutput.WriteLine(e.Message, DebugOutput.VMMED);
                return null;
            }
        }

        public virtual String searchInheritedDevices(String element) {
            ResourceManager rm = null;
            String str = null;
            String strModel;
            String refModel;
            String resourceLocation;

            try {
                strModel = null;
                refModel = null;
                resourceLocation = null;

                // Starts at 1 to skip the model already searched and walks toward the most distant
                // ancestor; the first model that has the key wins.
                for (int i = 1; i < m_DeviceInheritanceList.Count; i++) {
                    strModel = (String)(m_DeviceInheritanceList[i]);
                    refModel = strModel.Replace(' ', '_');
                    // Ancestor strings sit under ProductsDirectory/model/resources/strings; the
                    // folder name keeps its spaces, while the base name uses underscores.
                    resourceLocation = ((String)Preferences.GetValue("ProductsDirectory")) + Path.DirectorySeparatorChar + strModel + Path.DirectorySeparatorChar + "resources" + Path.DirectorySeparatorChar + "strings" + Path.DirectorySeparatorChar;
                    try {
                        // A new resource manager is created for each ancestor on every call, and a
                        // failure for one ancestor just moves on to the next.
                        rm = ResourceManager.CreateFileBasedResourceManager(refModel, resourceLocation, null);
                        str = rm.GetString(element, m_browserLocale);

                        if (str != null) {
                            if (str.Equals("\r") || str.Equals("\n") || str.Equals("\r\n")) {
                                return String.Empty;
                            } else {
                                return str;
                            }
                        }
                    } catch (Exception) {
                    }
                }

                return null;
            } catch (Exception e) {
                DebugOutput.WriteLine(e.Message, DebugOutput.VMMED);
                return null;
            }
        }
    } 
}
