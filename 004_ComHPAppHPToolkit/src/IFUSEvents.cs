namespace Com.HP.App.HPToolkit {
	/// <summary>
	/// This is the event callback interface for DevicePollingEventHandler 
	/// </summary>
	public interface IFUSEvents		
	{
		
		/// <summary>
		/// Callback for Firmware Upgrade manager
		/// </summary>
		/// <param name="sender">The class that called this method</param>
		/// <param name="e">Arguments that are commonly used by event handlers</param>
		void FUSCallBack(object sender, DevicePollingEventArgs e);
	}
}
