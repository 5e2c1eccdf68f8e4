/*
 * Specializes the dynamic XML loader so that the target type name is the first field of a
 * comma-separated description; a value with no comma is rejected with a logged
 * DevKitBaseException.
 */
using System;
using Com.HP.App.HPTools.HPDebug;
using Com.HP.App.HPToolkit.HPStreams;


namespace Com.HP.App.HPToolkit.HPXML
{
	public class DynamicXML : DynamicXmlBase
	{
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="connection"></param>
		/// <param name="xmlURLFile"></param>
		/// <param name="inheritanceList"></param>
		public DynamicXML(
			ConnectionStreams	connection, 
			string	xmlURLFile,
			params object[] inheritanceList) : base(connection, xmlURLFile, inheritanceList)
		{}

		protected string[] GetObjectDescriptionTokens(string pageNameMap)
		{
			// Returns null unless there are at least two fields, e.g. "Asm,Page" gives [Asm, Page]
			// while "Asm" gives null.
			string[] tokens = pageNameMap.Split(',');
			if (tokens.Length > 1)
				return tokens;
			else
				return null;
		}
		//-----------------accessors-------------//
		/// <summary>
		/// Name of assembly containing target(source) javascript methods
		/// </summary>
		protected override string TargetTypeName
		{
			set {
				try {
					string[] tokens = GetObjectDescriptionTokens(value);
					if (tokens == null)
						throw new DevKitBaseException( "No assembly name in {0}.", value);

					base.TargetTypeName = tokens[0];
				}
				catch( Exception e ) 
				{ 
					// A null value makes Split throw, which takes the same log-and-rethrow path as
					// a missing comma.
					DebugOutput.WriteLine( "---> DynamicXML.TargetTypeName: " + m_connection.Address + " Error: " + e.Message, DebugOutput.VMIN);
					throw e;
				} 
			}
		} 
	}
}
