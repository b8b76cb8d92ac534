namespace ESRI.Solutions.LocationReferencing.Core
{
  using System.Runtime.InteropServices;
  /// <summary>
  /// Handler for ILocRefEvents_Event.OnEditListenerFlagChanged; the flag is true while edit
  /// listeners are suspended.
  /// </summary>
  public delegate void ILocRefEvents_OnEditListenerFlagChangedEventHandler([In] bool flag);
}
