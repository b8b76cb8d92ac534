using System;
using System.Windows.Forms;

namespace ESRI.Solutions.AdvancedLRS.UI.Controls
{
  /// <summary>
  /// TabControl derived class, used by wizard forms
  /// </summary>
  public class WizardPages : TabControl
  {
    public WizardPages()
    {
      // Marks the control as a container so focus and tab order pass into the controls on each
      // page.
      SetStyle(ControlStyles.ContainerControl, true);
    }

    /// <summary>
    /// Hide the tab headers
    /// </summary>
    [System.Security.Permissions.SecurityPermission(
        System.Security.Permissions.SecurityAction.LinkDemand,
        Flags = System.Security.Permissions.SecurityPermissionFlag.UnmanagedCode)]
    protected override void WndProc(ref Message m)
    {
      // Message 0x1328 is the tab control's adjust-rect message; answering 1 without calling the
      // base keeps the page area full-size, so the tab headers take no room at run time, while the
      // designer still shows them so pages can be picked.
      if (m.Msg == 0x1328 && !DesignMode)
      {
        m.Result = (IntPtr)1;
      }
      else
      {
        base.WndProc(ref m);
      }
    }
  }
}
