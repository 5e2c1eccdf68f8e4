/*
 * Builds a lookup from product id to driver model when the object is constructed. Each direct
 * subdirectory of basePath is checked for a DriverList.xml file, which XmlSerializer turns into a
 * DriverList. Every model in that list is stored under each of its Driver ids, and its inherits
 * value is recorded by model name in Parents. XmlFileName and DynXmlType must both be set before
 * DynamicObj is read; LoadDriverList does this for each file in turn.
 */
using System;
using System.Xml.Serialization;
using System.IO;
using System.Security.Permissions;
using System.Collections.Specialized;

using Com.HP.App.HPTools.HPDebug;

namespace Com.HP.App.HPToolkit.HPDevice
{
	/// <summary>
	/// Entries live in the NameObjectCollectionBase store, keyed by product id. The indexer returns
	/// null for an id that was never loaded.
	/// </summary>
	public class ModelFinder: NameObjectCollectionBase
	{
		protected Type m_dynXmlType = null;         //undefined Type
		protected string m_basePath = null;
		protected string m_xmlFileName;
        protected NameValueCollection m_inheritedModels = null;
		protected readonly string ProductDirectoryName = "\\products";
		/// <summary>
		/// Appended to each subdirectory path with a directory separator. For example, the folder
		/// basePath/Laser is checked for basePath/Laser/DriverList.xml.
		/// </summary>
		protected readonly string DriverListFile = Path.DirectorySeparatorChar + "DriverList.xml";

        public ModelFinder(string basePath)
        {
            this.m_basePath = basePath;
            this.m_inheritedModels = new NameValueCollection();
            // Loading runs inside the constructor, so a malformed DriverList.xml makes
            // construction throw.
            LoadModelList(basePath);
        }

        public DriverListModel this[string key]
        {
            get
            {
                return (DriverListModel)this.BaseGet(key);
            }
        }

        protected void LoadModelList(string basePath)
        {
            DirectoryInfo productsDir = new DirectoryInfo(basePath);
            // A missing basePath leaves the collection empty without an error. Only direct
            // subdirectories are searched, not deeper ones.
            if (productsDir.Exists)
            {
                string[] dirs = Directory.GetDirectories(basePath);
                foreach (string dir in dirs)
                {
                    FileInfo driverListFile = new FileInfo(dir + this.DriverListFile);
                    if (driverListFile.Exists)
                    {
                        LoadDriverList(driverListFile);
                    }
                }
            }
        }

		protected void LoadDriverList(FileInfo driverListFile)
        {
            // Type.GetType with a name that is not assembly-qualified finds the type only in the
            // calling assembly or mscorlib. If it returns null, the DynXmlType getter throws.
            this.DynXmlType = System.Type.GetType("Com.HP.App.HPToolkit.HPDevice.DriverList");
            this.XmlFileName = driverListFile.FullName;
            DriverList driverList = (DriverList)DynamicObj;
            AddDriverListToMasterList(driverList);
        }

        protected void AddDriverListToMasterList(DriverList driverList)
        {
            // The serializer leaves a list without Model or Driver elements null.
            DriverListModel[] models = driverList.Model ?? new DriverListModel[0];
            foreach (DriverListModel model in models)
            {
                string modelInheritsName = model.inherits;
                if (modelInheritsName != null)
                {
                    // A later model with the same name overwrites the earlier parent entry.
                    this.m_inheritedModels[model.name] = modelInheritsName;
                }

                string[] product_ids = model.Driver ?? new string[0];
                foreach (string product_id in product_ids)
                {
                    // BaseSet replaces any existing entry. If two models list the same product id,
                    // the one loaded last wins, and Directory.GetDirectories order decides which
                    // that is.
                    this.BaseSet(product_id, model);
                }
            }
        }

        public NameValueCollection Parents
        {
            get
            {
                return this.m_inheritedModels;
            }
        }

        protected string XmlFileName
        {
            get
            {
                if (m_xmlFileName == null)
                    throw new System.NullReferenceException("XmlFileName cannot be null");
                else
                    return m_xmlFileName;
            }

            set
            {
                m_xmlFileName = value;
            }
        }

        protected Type DynXmlType
        {
            get
            {
                if (m_dynXmlType == null)
                    throw new System.NullReferenceException("---> Device.DynXmlType: Dynamic XML Type is null.");
                else
                    return m_dynXmlType;
            }

            set
            {
                m_dynXmlType = value;
            }
        }

        protected object DynamicObj
        {
            get
            {
                // A new read-only FileStream is opened on every read of this property. The finally
                // block closes it whether deserialization succeeds or fails.
                Stream stream = XmlStream;
                try
                {
                    XmlSerializer ser = new XmlSerializer(DynXmlType);
                    object dynamicObj = ser.Deserialize(stream);
                    return dynamicObj;
                }
                catch (Exception e)
                {
                    // Errors are logged and then rethrown, so one bad file aborts the whole load.
                    DebugOutput.WriteLine("---> Device.DynamicObj:  Error: " + e.Message, DebugOutput.VMIN);
                    throw e;
                }
                finally
                {
                    stream.Close();
                }
            }
        }

        protected Stream XmlStream
		{
			get
			{
				// FileShare.Read lets other handles read the file at the same time, but not write
				// to it.
				return new FileStream(this.XmlFileName, FileMode.Open, FileAccess.Read, FileShare.Read);
            }
        }

        public void ShutDown()
        {
            m_dynXmlType = null;
            m_basePath = null;
            m_xmlFileName = null;
            if (m_inheritedModels != null)
            {
                m_inheritedModels.Clear();
                m_inheritedModels = null;
            }
        }
    }
}
