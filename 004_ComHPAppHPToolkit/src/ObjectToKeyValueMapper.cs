/*
 * Flattens the public fields of an object graph into a NameValueCollection whose keys come from a
 * per-model mapping file. The constructor walks the fields by reflection and recurses into any
 * field that is neither a value type nor a string. For each scalar field it looks up the field
 * name in a MasterMapper.txt found under the products directory for the device's inheritance list
 * or model. A field is skipped if it carries any custom attribute, if its "<name>Specified"
 * companion field is false, or if the mapping file has no line for it.
 */
using System;
using System.IO;
using System.Reflection;
using System.Collections.Specialized;
using Com.HP.App.HPTools;
using Com.HP.App.HPToolkit.HPDevice;
using Com.HP.App.HPTools.HPDebug;

namespace Com.HP.App.HPToolkit
{
	public class ObjectToKeyValueMapper
	{
        private Device _theDevice;
        private NameValueCollection _keyValue;

        public ObjectToKeyValueMapper(object objectToMap, Device device)
		{
			_theDevice = device;
			_keyValue = new NameValueCollection();
			
			// GetFields returns public fields only. A null object to map throws here.
			ReflectOverObject(objectToMap, objectToMap.GetType().GetFields());
		}

		private void ReflectOverObject(object obj, FieldInfo[] fields)
		{
			foreach (FieldInfo fieldInfo in fields)
			{
				string fieldName =	 fieldInfo.Name;
				Type   fieldType =	 fieldInfo.FieldType;

				// A null nested object makes every field test fail at the null check, so it adds
				// nothing.
				if ((IgnoreField(fieldInfo) == false) &&
					obj != null &&
					IsFieldPresent(fieldInfo, obj))
				{
					// Enums derive from ValueType, so they take the value-type path and are stored
					// by their ToString name.
					if (fieldType.IsSubclassOf(typeof(System.ValueType)) ||
						fieldType.Equals(typeof(string)))
					{
						if (fieldType.IsSubclassOf(typeof(System.ValueType)))
						{
							System.ValueType valueData = (System.ValueType) fieldInfo.GetValue(obj);
							String key = MapToDeviceKey(fieldName);
							if (key != null)
							{
								if (fieldType.Equals(typeof(bool))) 
								{
									string val;					
									if (valueData.Equals(true))
										val = "1";
									else
										val = "0";

									// Set replaces any value already under the key, whereas
									// strings use Add, which appends. Two string fields mapped to
									// the same key therefore read back comma-joined.
									_keyValue.Set(key, val);
								}														
								else 
									_keyValue.Set(key, valueData.ToString());			  
							}
						}
						else if (fieldType.Equals(typeof(string)))
						{
							string strData = (string) fieldInfo.GetValue(obj);
							if (strData == null)
							{
								// A null string is stored as an empty value rather than being
								// skipped.
								strData = String.Empty;
							}
							String key = MapToDeviceKey(fieldName);
							if (key != null)
							{
								_keyValue.Add(key, strData);					
							}
						}
					
					}
					else 
					{
						FieldInfo[] internalFieldInfos = fieldType.GetFields();
						// Recursion uses the declared field type's public fields together with the
						// field's current value.
						Object fieldValue = obj.GetType().InvokeMember(fieldName, BindingFlags.GetField, null, obj, null);
						ReflectOverObject(fieldValue, internalFieldInfos);							
					}
				}
			}
		}

		private bool IgnoreField(FieldInfo fieldInfo)
		{
        	// Any attribute, whatever its type, excludes the field.
        	object[] customFieldAttribs = fieldInfo.GetCustomAttributes(false);
			foreach(object attrib in customFieldAttribs)
			{
				if (attrib != null)
				{
					return true;
				}
			}
			return false;
		}

		private bool IsFieldPresent(FieldInfo fieldInfo, object entryObject)
		{
			FieldInfo[] entryFields = entryObject.GetType().GetFields();
			foreach(FieldInfo field in entryFields)
			{
				String fieldName = field.Name;
				// Example: a field Speed is skipped when the object has a bool SpeedSpecified set
				// to false. When there is no such companion field, the field counts as present.
				if (fieldName.Equals(fieldInfo.Name + "Specified"))
				{
					bool isPresent = (bool)field.GetValue(entryObject);
					if (isPresent)
					{
						return true;
					} 
					else
					{
						return false;
					}
				}
			}
			return true;
		}

		private String MapToDeviceKey(String originalKey)
		{
			// The file is located and reread for every scalar field. Lines starting with '#' are
			// skipped, and the first "name = key" line whose name matches wins. A matching line
			// without '=' throws, which is logged and yields null, so the field is dropped.
			String fileName = this.GetMapperFileName();

			if (fileName != null)
			{
				StreamReader fileReader = null;
				try
				{
					fileReader = new StreamReader(fileName);
					string line;
					while ((line = fileReader.ReadLine()) != null)
					{
						if (line.StartsWith("#") == false)
						{
							string[] fields = line.Split('=');
							if (fields[0].Trim().Equals(originalKey))
							{
								return fields[1].Trim();
							}
						}
					}
				}
				catch (Exception e)
				{
					DebugOutput.WriteLine("ObjectToKeyValueMapper.MapToDeviceKey() exception {0}", DebugOutput.VMIN, e.Message);
				}
				finally
				{
					if (fileReader!=null)
						fileReader.Close();
				}
			}
			return null;

		}

		private string GetMapperFileName()
		{
			// The path is ProductsDirectory/<model>/MasterMapper.txt. Inheritance entries are
			// tried in order, and the first existing file wins. When the list has entries, the
			// device's own model is not tried even if none of them has the file.
			System.Collections.ArrayList inheritList = _theDevice.InheritanceList;
			if (inheritList != null && inheritList.Count > 0)
			{
				foreach (string model in inheritList)
				{
                    string fname = (string)Preferences.GetValue("ProductsDirectory") +
						Path.DirectorySeparatorChar  +
						model + Path.DirectorySeparatorChar + "MasterMapper.txt";
					if (File.Exists(fname))
					{
						return fname;
					}
				}
			}
			else
			{
				string fileName = (string)Preferences.GetValue("ProductsDirectory") +
					Path.DirectorySeparatorChar  +
                    _theDevice["model"] + Path.DirectorySeparatorChar + "MasterMapper.txt";

				if (File.Exists(fileName))
				{		
					return fileName;
				}
			}		

			return null;
		}

        #region properties

		public NameValueCollection Elements 
		{
			get
			{
				// The getter returns the live collection, not a copy.
				return _keyValue;
			}
		}

        #endregion


	} //Class ObjectToKeyValueMapper
} //Namespace
