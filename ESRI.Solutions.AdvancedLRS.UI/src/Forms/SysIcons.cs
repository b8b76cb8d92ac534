using System.Windows.Forms;
using ESRI.Solutions.AdvancedLRS.UI.Properties;

namespace ESRI.Solutions.AdvancedLRS.UI.Forms
{
    /// <summary>
    /// Icon choice for the add-in's dialogs. Information is 0 and the others follow in order, so a
    /// cast from int depends on this order.
    /// </summary>
    public enum SysIcons
    {
        ///<summary>Displays a dialog box with the Information icon on it.</summary>
        Information = 0,

        ///<summary>Displays a dialog box with the Question icon on it.</summary>
        Question,

        ///<summary>Displays a dialog box with the Warning icon on it.</summary>
        Warning,

        ///<summary>Displays a dialog box with the error icon on it.</summary>
        Error,
    }
}
