namespace Com.HP.App.HPToolkit
{
  /// <summary>
  /// Event delegate that is used by DevicePollingManager to send
  /// device event to user processes
  /// </summary>
  public delegate void DevicePollingEventHandler(object sender, DevicePollingEventArgs e);
}
