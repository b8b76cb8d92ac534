/*
 * Lists the icons a task dialog can show as unsigned values, from None at zero down to Shield at
 * 65532.
 */
namespace ESRI.Solutions.AdvancedLRS.UI.Forms
{
    using System.Windows.Forms;
    using ESRI.Solutions.AdvancedLRS.UI.Forms;

    internal enum VistaTaskDialogIcon : uint
    {
        None = 0,
        Warning = 65535, //65535 is -1.
        Error = 65534, //65534 is -2.
        Information = 65533, //65533 is -3.
        Shield = 65532, //65532 is -4.
    }
}
