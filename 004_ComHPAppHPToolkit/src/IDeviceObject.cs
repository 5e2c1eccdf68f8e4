namespace Com.HP.App.HPToolkit
{
	/// <summary>
	/// Device object for general purpose this interface will be implemented with clean up so that one
	/// can clean up his resource(including components he is managed)with this. 
	/// </summary>
	public interface IDeviceObject
	{
		/// <summary>
		///  Cleans up any products the device used  
		/// </summary>
		void CleanUp();
	}
}
