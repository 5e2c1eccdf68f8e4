/*
 * Declares an abstract element container derived from EventArgs, whose element names fall into two
 * groups: names starting with the ":::" prefix go to internal lookups and all others go to
 * container lookups. Subclasses must supply duplicate. The get, set, update and iteration members
 * shown return fixed values (null or true) and leave m_table untouched, apart from recording a
 * last-error string. A struct of string error codes sits alongside it.
 */
using System;
using System.Collections;
namespace Com.HP.App.HPToolkit
{
	public abstract class Attribute : EventArgs
	{
		#region Declarations
		/// <summary>
		/// GetElement and SetElement send names beginning with this marker to the internal element
		/// methods instead of the container ones.
		/// </summary>
		public static readonly string Attribute_InternalPrefix = ":::";

		public static string updateComplete = "Complete";
		public static string updatePartial = "Partial";
		public static string updateNot = "NoUpdate";

		/// <summary>
		/// Created empty by the constructor; GetNameCollection enumerates it.
		/// </summary>
		protected Hashtable m_table;
		protected string m_lastError;

		public string m_fullRequest;
		public string m_updateTarget;

		#endregion

		public abstract Attribute duplicate();

		public Attribute()
		{
			m_table = new Hashtable();
			m_lastError = null;
		}
		#region get methods
		public object GetDynElement(string baseElem, string oid_suffix)
		{
			return null;
		}

		public object GetElement (string elemName)
		{
			// A null or empty name returns null without reaching either lookup; the null test
			// comes first, so Equals is never called on null.
			if (elemName == null || elemName.Equals(""))
				return null;

			// Example: ":::state" goes to GetInternalElement, while "state" goes to
			// GetContainerElement.
			if (elemName.StartsWith(Attribute_InternalPrefix))
				return GetInternalElement(elemName);
			else
				return GetContainerElement(elemName);
		}

		public object[] GetNextElement (string elemName)
		{
			return null;
		}

		public ICollection GetNameCollection(string nameFilter)
		{
			foreach (object o in m_table)
			{
			}
			return null;
		}

		public ICollection GetExactNameIterator(string nameFilter)
		{
			return null;
		}

		protected object GetInternalElement(string elemName)
		{
			return null;
		}

		protected object GetContainerElement(string elemName)
		{
			return null;
		}
		#endregion

		#region set methods
		public void SetElement(string elemName, object obj)
		{
			// Null or empty names are ignored without error, in the same way as GetElement.
			if (elemName == null || elemName.Equals(""))
				return;

			if (elemName.StartsWith(Attribute_InternalPrefix))
				SetInternalElement(elemName, obj);
			else
				SetContainerElement(elemName, obj);
		}

		protected void SetInternalElement(string elemName, object obj)
		{
		}

		protected void SetContainerElement(string elemName, object obj)
		{
		}

		public bool SetMultipleElements()
		{
			return true;
		}
		#endregion

		#region update methods
		public bool Update(string updateType, string updateTarget)
		{
			return true;
		}
		#endregion

		#region Last Error methods
		public string GetLastError()
		{
			return m_lastError;
		}

		/// <summary>
		/// Protected so only subclasses record errors; GetLastError returns the last value stored,
		/// or null if nothing was stored since construction.
		/// </summary>
		protected void SetLastError(string lastError)
		{
			m_lastError = lastError;
		}
		#endregion
	}

	/// <summary>
	/// Codes are three-character strings, not numbers: 000 is the unknown case, the 9xx values name
	/// proxy and connection conditions, and the rest carry HTTP status numbers.
	/// </summary>
	public struct IHPToolkit_ErrorConstants
	{
		public static readonly string ProxyUnknown = "000";
		public static readonly string ProxyDeviceNotAvailable = "901";
		public static readonly string ProxyNoDevice = "902";
		public static readonly string ProxyInvalidDevice = "903";
		public static readonly string ProxyNoConnection = "904";
		public static readonly string ProxyWriteError = "905";
		public static readonly string ProxyReadError = "906";
		public static readonly string ProxyInvalidDeviceRequest = "907";
		public static readonly string ProxyNoDeviceObject = "908";
		public static readonly string ProxyCloseConnectionError = "909";
		public static readonly string ProxyHTTP301 = "301";
		public static readonly string ProxyHTTP400 = "400";
		public static readonly string ProxyHTTP401 = "401";
		public static readonly string ProxyHTTP403 = "403";
		public static readonly string ProxyHTTP404 = "404";
		public static readonly string ProxyHTTP406 = "406";
		public static readonly string ProxyHTTP407 = "407";
		public static readonly string ProxyHTTP408 = "408";
		public static readonly string ProxyHTTP410 = "410";
	}
}
