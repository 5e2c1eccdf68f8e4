/*
 * Two enums give the HTTP request methods and protocol versions fixed integer values, so casting
 * between a member and its number always gives the same result.
 */
namespace Com.HP.App.HPToolkit.HPProxy{
	/// <summary>
	/// Enumeration for diffrent type of Methods implemented.
	/// </summary>
	/// <include file="./Testdocs.xml" path="Testdoc/HPProxy/HttpEnums/MethodFilter/*"/>
	public enum MethodFilter
	{
		Head = 0,
		Get = 1,
		Post = 2
	}

	/// <summary>
	/// Enumeration for diffrent type of Protocols implemented.
	/// </summary>
	/// <include file="./Testdocs.xml" path="Testdoc/HPProxy/HttpEnums/ProtocolFilter/*"/>
	public enum ProtocolFilter
	{
		Http1_0 = 0,
		Http1_1 = 1
	}
}
