namespace ESRI.Solutions.LocationReferencing.Core
{
  using System.Runtime.InteropServices;
  /// <summary>
  /// .NET event view of the ILocRefEvents source interface. Subscribing goes through
  /// ILocRefEvents_EventProvider, which advises a sink helper on the COM connection point.
  /// </summary>
  [ComEventInterface(typeof(ILocRefEvents), typeof(ILocRefEvents_EventProvider))]
  [TypeLibType(TypeLibTypeFlags.FHidden)]
  public interface ILocRefEvents_Event
  {
    event ILocRefEvents_OnEditListenerFlagChangedEventHandler OnEditListenerFlagChanged;
  }
}
