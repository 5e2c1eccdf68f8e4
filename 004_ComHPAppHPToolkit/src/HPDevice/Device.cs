/*
 * Builds a device's property bag from XML definition files and answers lookups by key. The
 * constructor records paths and substitution values, then deserializes the model's definition (or
 * each ancestor's, from the most distant down) and loads only its constructor section. That
 * section stores typed values and creates objects by reflection. Values may contain $$name$$
 * markers, which GetSubstitutedValue replaces from the substitution table. The first missing key
 * in the indexer triggers a one-time lazy load of each definition's connection-specific section,
 * chosen by the connection type settled at the end of the constructor, and of its general object
 * list.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Reflection;
using System.Text;
using System.Xml.Serialization;
using System.IO;

using Com.HP.App.HPTools.HPDebug;

namespace Com.HP.App.HPToolkit.HPDevice {
	public class Device : NameObjectCollectionBase {
        /// <summary>
        /// Delimiter placed around substitution names, e.g. Model is stored as $$Model$$.
        /// </summary>
        public static readonly string SubstitutionMarker = "$$";

        public static readonly string DevicePortName = "PortName";
        public static readonly string DeviceAddress = "Address";
        public static readonly string DeviceModel = "Model";
        public static readonly string DevicePort = "Port";
        public static readonly string DeviceBaseURL = "BaseURL";
        public static readonly string DeviceConnection = "Connection";
        public static readonly string DeviceHPStreams = "HPStreams";
        public static readonly string DeviceThis = "ThisDevice";
        public static readonly string ProductPath = "ProductPath";
        public static readonly string Drivers="DriverList";

		/// <summary>
		/// The definition deserialized most recently; the DeviceDefinition property and every load
		/// method read through it.
		/// </summary>
		protected DeviceDefinition m_devDefinition;
		protected Type m_dynXmlType = null;
		protected string m_devDocumentPath; 
        protected string m_devBasePath;

		protected Hashtable m_substitutions = null;
		
		protected string m_model;
		protected string m_address;
		protected string m_port;
		protected string m_connectionType;
		
		protected string m_definitionFile;
		protected ArrayList m_modelInheritance = null;

		/// <summary>
		/// Together with m_deviceLoaded, this makes the lazy load in the indexer run at most once.
		/// </summary>
		protected bool m_initializingDevice = true;
		protected bool m_deviceLoaded = false;

        protected int m_clientRef = 0;

        public Device(
            DriverListModel devModel,
			string portName,
			string devAddress,
            int devPort,
            string devDocumentPath,
            string incomingConnectionType,
            NameValueCollection parents,
            Hashtable additionalInfo) {

            m_devBasePath = devDocumentPath;
            // With base D and model M, the path is D/M/M.xml using the platform separator.
            m_devDocumentPath = new StringBuilder(devDocumentPath).Append(Path.DirectorySeparatorChar).Append(devModel.name).Append(Path.DirectorySeparatorChar).Append(devModel.name).Append(".xml").ToString();
			  // Storing the device itself and its product folder lets definition objects receive
			  // them as constructor parameters by key.
			  this.BaseSet(DeviceThis, this);
            this.BaseSet(ProductPath, devDocumentPath + Path.DirectorySeparatorChar + devModel.name);
            this.BaseSet(Drivers, devModel);

			// Substitutions must exist before any definition is loaded, because ParseValueType
			// resolves $$...$$ markers against them.
			AddSubstitutions(devModel.name, portName, devAddress, devPort, additionalInfo);

            // DynamicObj deserializes into this type, so it must be set before the first load.
            DynXmlType = Type.GetType("Com.HP.App.HPToolkit.HPDevice.DeviceDefinition");
            m_modelInheritance = new ArrayList();
            m_modelInheritance.Add(devModel.name);
            string parent;
			if (parents != null) {
			
				// Follows the parent map upward until a name has no parent; e.g. parents {A:B,
				// B:C} with model A give the list [A, B, C].
				for (parent = parents[devModel.name];parent != null; parent = parents[parent]) {
					m_modelInheritance.Add(parent);
				}

				// Loads only the constructor sections here; the rest waits for the first
				// missing-key lookup in the indexer.
				LoadModelList(devDocumentPath, true);
            } else {
                // Without a parent map, the model's own file is read with no existence check, so a
                // missing file throws from the FileStream.
                m_devDefinition = (DeviceDefinition)DynamicObj;
                LoadConstructor();
            }
			
			if (m_modelInheritance == null) {
				BaseSet("InheritanceList", new ArrayList());
			} else {
				BaseSet("InheritanceList", m_modelInheritance);
			}

            // The override comes only from a value named connectionTypeOverride loaded by a
            // constructor section; otherwise the result is NONE.
            string deviceDefinitionConnection = GetConnectionType();

            // The driver-list model's connectionType takes precedence, then the definition's
            // override, and the caller's type is used only when neither is set. For example, a
            // null model attribute with an override of "X" gives "X".
            if ((deviceDefinitionConnection.Equals("NONE")) && (devModel.connectionType == null)) {
                m_connectionType = incomingConnectionType;
            } else if (devModel.connectionType == null) {
                m_connectionType = deviceDefinitionConnection;
            } else {
                m_connectionType = devModel.connectionType;
            }
		}

		protected void AddSubstitutions(
			string devModel,
			string portName,
			string devAddress,
            int devPort, 
            Hashtable additionalInfo) {

            // Keys are wrapped in the marker, e.g. $$Port$$, to match the text GetSubstitutedValue
            // extracts; the port is stored as an int and turned into text when used.
            m_substitutions = new Hashtable();
			m_substitutions[SubstitutionMarker+DeviceModel+SubstitutionMarker] = devModel;
			m_substitutions[SubstitutionMarker+DevicePortName+SubstitutionMarker] = portName;
			m_substitutions[SubstitutionMarker+DeviceAddress+SubstitutionMarker] = devAddress;
			m_substitutions[SubstitutionMarker+DevicePort+SubstitutionMarker] = devPort;

            if (additionalInfo != null)
            {
                IDictionaryEnumerator enumerator = additionalInfo.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    string key = SubstitutionMarker + enumerator.Key + SubstitutionMarker;
                    m_substitutions[key] = enumerator.Value;
                    // Extra info is also exposed as device properties, but under the marked key,
                    // e.g. $$Key$$, not the bare name.
                    this.BaseSet(key, enumerator.Value);
                }
            }
        }

        protected void LoadModelList(string devDocumentPath, bool constructor) {
		
			// Walks from the most distant ancestor down to the model itself, so values set by more
			// specific definitions overwrite inherited values of the same name.
			for (int i=m_modelInheritance.Count; i>0; i--) {
				string devModel = (string)m_modelInheritance[i-1];
                m_devDocumentPath = new System.Text.StringBuilder(devDocumentPath).Append(Path.DirectorySeparatorChar).Append(devModel).Append(Path.DirectorySeparatorChar).Append(devModel).Append(".xml").ToString();
				// Ancestors without a definition file are skipped, and m_devDocumentPath keeps the
				// last path tried.
				if (File.Exists(m_devDocumentPath)) {
					m_devDefinition = (DeviceDefinition)DynamicObj;
					
					//1st time through loads constructors
					if (constructor) {
						LoadConstructor();
					} else {
						LoadRestOfList();
					}
				}
			}
		}

		public ArrayList InheritanceList {
			get {
				return m_modelInheritance;
			}
		}

        protected void LoadConstructor() {
            // DeviceDefinition here is the property, so this reads whichever definition was
            // deserialized last.
            LoadValues(DeviceDefinition.ConstructorList.ValueList);
            LoadObjects(DeviceDefinition.ConstructorList.ObjectList);
        }

        protected void LoadRestOfList() {
            LoadConnectionList(DeviceDefinition.ConnectionList);
            LoadObjects(DeviceDefinition.ObjectList);
        }

        protected void LoadConnectionList(DeviceDefinitionConnection[] connectionList) {
            if (connectionList != null) {
                for (int i = 0; i < connectionList.Length; i++) {
                    // Only the first section whose name equals the resolved connection type is
                    // loaded.
                    if (connectionList[i].name.Equals(m_connectionType)) {
                        LoadValues(connectionList[i].ValueList);
                        LoadObjects(connectionList[i].ObjectList);
                        break;
                    }
                }
            }
        }


        protected void LoadValues(ValueType[] values) {
            if (values != null) {
                for (int i = 0; i < values.Length; i++) {
                    object typedValue = ParseValueType(values[i]);
                    // A later entry with the same name replaces an earlier one through BaseSet.
                    BaseSet(values[i].name, typedValue);
                }
            }
        }

        protected void LoadObjects(ObjectListTypeObject[] objects) {
            if (objects != null) {
                for (int i = 0; i < objects.Length; i++) {
                    string objectName = objects[i].name;
                    string assemblyName = objects[i].assembly;
                    string className = objects[i].ClassName;
                    object[] parameterList = objects[i].ParameterList;
                    // Each parameter is either a ValueType, parsed like a plain value, or a string
                    // naming a property already set on this device; the resulting order must fit a
                    // constructor of the class.
                    object[] parameterValues = new Object[parameterList.Length];

                    for (int j = 0; j < parameterList.Length; j++) {
                        object outValue = parameterList[j];
                        object obj = outValue as ValueType;
                        if (obj == null) {
                            obj = outValue as String;
                            // The string is used as a key as it stands, and an unknown key yields
                            // null as the argument.
                            obj = BaseGet((string)obj);
                        } else {
                            ValueType v = (ValueType)obj;
                            obj = ParseValueType(v);
                        }
                        parameterValues[j] = obj;
                    }

                    if (assemblyName == null) {
                        // Here the class name must be resolvable by Type.GetType, and any
                        // construction failure propagates, unlike in the assembly branch.
                        object newObject = Activator.CreateInstance(Type.GetType(className), parameterValues);
                        BaseSet(objectName, newObject);
                    } else {
                        Assembly asmbly = Assembly.Load(assemblyName);
                        Type newType = asmbly.GetType(className);
                        if (newType == null) {
                            throw new DevKitBaseException("Error getting class from assembly during device object contruction.");
                        } else {
                            // Construction failures are logged and the object is not added, so
                            // later lookups of objectName return null.
                            try {
                                object newObject = Activator.CreateInstance(newType, parameterValues);
                                BaseSet(objectName, newObject);
                            } catch (Exception e) {
                                DebugOutput.WriteLine("Failed to load {0}: {1}", DebugOutput.VMIN, objectName, e.Message);
                            }
                        }
                    }
                }
            }
        }

        protected object ParseValueType(ValueType valType) {
            // Substitution runs before parsing, so the value $$Port$$ with port 80 becomes "80",
            // and dataType integer turns it into the int 80. Unknown types stay as strings, and
            // malformed numbers throw from Parse.
            object s = GetSubstitutedValue(valType.Value);

            if (valType.dataType.Equals("boolean")) {
                s = Boolean.Parse(s.ToString());
            } else if (valType.dataType.Equals("double")) {
                s = Double.Parse(s.ToString());
            } else if (valType.dataType.Equals("integer")) {
                s = Int32.Parse(s.ToString());
            } else if (valType.dataType.Equals("short")) {
                s = Int16.Parse(s.ToString());
            } else if (valType.dataType.Equals("byte")) {
                s = Byte.Parse(s.ToString());
            } else if (valType.dataType.Equals("string")) {
                s = s.ToString();
            } else {
                s = s.ToString();
            }

            return s;
		}

		protected object GetSubstitutedValue(string key) {
			int start = key.IndexOf(SubstitutionMarker);
			
			// Each pass takes the first marker pair, replaces every occurrence of it, then
			// rescans, so values inserted by a substitution are expanded too. E.g. "$$Model$$-x"
			// with Model M1: start 0, offset 7, marker "$$Model$$", result "M1-x".
			while(start != -1) {
				
				StringBuilder newObj = new StringBuilder(key);
			
				string subString = key.Substring(start);
				
				int offset = subString.IndexOf(SubstitutionMarker, 
					SubstitutionMarker.Length);
				string marker = 
					subString.Substring(0, offset+SubstitutionMarker.Length);

				if (m_substitutions.ContainsKey(marker)) {
					newObj.Replace(marker, 
						m_substitutions[marker].ToString());
				} else {
					// An opening marker with no closing one gives the one-character key "$", which
					// is not in the table, so it also ends here.
					throw new DevKitBaseException(
                        "Key not found in Substitution Table for Device: " +
                        key);
				}
				key = newObj.ToString();
				start = key.IndexOf(SubstitutionMarker);
			}
			
			return key;
		}

		protected object ConvertToContainerElement(string val) {
		
			object retVal = val;
			// Strips every $$ and looks up the rest, e.g. $$Model$$ reads the property named
			// Model; other strings are returned unchanged.
			if (val.StartsWith("$$") && val.EndsWith("$$")) {
				retVal = val.Replace("$$", "");
				retVal = this.BaseGet((string)retVal);
			}
			
			return retVal;
		}

		protected Type DynXmlType {			
			get {
				if (m_dynXmlType == null) {
					throw new System.NullReferenceException("---> Device.DynXmlType: Dynamic XML Type is null.");
				}
				return m_dynXmlType;
			}
			set {
				m_dynXmlType = value;
			}
		}

		protected object DynamicObj {
			get {
                // A new stream is opened on each read and closed in finally, even when
                // deserialization throws; the error is logged and rethrown.
                Stream xmlIn = XmlStream;
				try {
					XmlSerializer ser = 
						new XmlSerializer(DynXmlType);
					object o = ser.Deserialize(xmlIn);
					return o;
				} catch(Exception e) {
					DebugOutput.WriteLine("---> Device.DynamicObj:  Error: "
						+e.Message, DebugOutput.VMIN);
					throw e;
				} finally {
					xmlIn.Close();
				}
			}
		}

        /// <summary>
        /// Opens whatever path m_devDocumentPath holds at that moment, which LoadModelList changes
        /// for each model.
        /// </summary>
        protected Stream XmlStream {
			get {
                return new FileStream(m_devDocumentPath, FileMode.Open, FileAccess.Read, FileShare.Read);
			}
		}

		public DeviceDefinition DeviceDefinition {					
			get {
				return m_devDefinition;
			}
		}
		
		protected string GetConnectionType()
		{
			string strTemp = (string)this.BaseGet("connectionTypeOverride");

			if(strTemp != null)
			{
                return strTemp;
			}
			else
			{
				return "NONE";
			}
			
		}

        public bool Contains(string key) {
            // Uses the indexer, so a first missing key here also triggers the lazy definition
            // load.
            if (this[key] != null) {
                return true;
            } else {
                return false;
            }
        }

		public object this[string key] {
			// Assignments through the indexer have no effect; properties change only through
			// BaseSet inside this class.
			set {
			}
			get {
				object value = BaseGet(key);
                // The flag is cleared before loading, so only the first missed key ever triggers a
                // load, and later misses just return null.
                if (value == null && m_initializingDevice) {
					m_initializingDevice = false;
					DebugOutput.WriteLine("---> Device: (" +
						m_address + ") " +
						"getElement(), " +
						key +
						" does not exist. Performing ParseLoad()" +
						" to retrieve from device (" +
						m_address + ") definition", DebugOutput.VMIN);
					if (!m_deviceLoaded) {
						if (m_modelInheritance != null && m_modelInheritance.Count > 0) {
							// Reloads each file in the chain with constructor set to false, adding
							// its section for m_connectionType and its general objects on top of
							// the constructor values.
							LoadModelList(m_devBasePath, false);
						} else {
							LoadRestOfList();
						}
						value = BaseGet(key);
						m_deviceLoaded = true;
					}
				}
				return value;
			}
		}

        public void IncClientRef() {
            m_clientRef++;
        }

        public void DecClientRef() {
            m_clientRef--;
        }
	}
}
