/*
 * Receives the COM event callback for one handler and forwards the flag to the delegate stored in
 * it. When no delegate is set, the callback does nothing.
 */
namespace ESRI.Solutions.LocationReferencing.Core
{
  using System.Runtime.InteropServices;
  [TypeLibType(TypeLibTypeFlags.FHidden)]
  [ClassInterface(ClassInterfaceType.None)]
  public sealed class ILocRefEvents_SinkHelper : ILocRefEvents
  {
    public ILocRefEvents_OnEditListenerFlagChangedEventHandler m_OnEditListenerFlagChangedDelegate;
    /// <summary>
    /// The cookie from Advise; it stays 0 until the provider fills it in.
    /// </summary>
    public int m_dwCookie;
    public void OnEditListenerFlagChanged(bool flag)
    {
      if (this.m_OnEditListenerFlagChangedDelegate != null)
      {
        this.m_OnEditListenerFlagChangedDelegate(flag);
        return;
      }
      else
        return;
    }
    internal ILocRefEvents_SinkHelper()
    {
      this.m_dwCookie = 0;
      this.m_OnEditListenerFlagChangedDelegate = null;
    }
  }
}
