namespace ESRI.Solutions.LocationReferencing.Core
{
  using System.Runtime.InteropServices;
  /// <summary>
  /// Outgoing (source) interface of LocRefEventsHelperClass. Its IID is the one
  /// ILocRefEvents_EventProvider asks the connection point container for, and listeners receive
  /// its calls through ILocRefEvents_SinkHelper.
  /// </summary>
  [ComImport]
  [Guid("42663258-DF8E-4EFD-9E40-0B33BED6CB59")]
  public interface ILocRefEvents
  {
    /// <summary>
    /// True when edit listeners are being suspended, false when they resume.
    /// </summary>
    void OnEditListenerFlagChanged([In] bool flag);
  }
}
