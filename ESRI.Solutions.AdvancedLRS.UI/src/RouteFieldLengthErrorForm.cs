using System.Windows.Forms;
using ESRI.Solutions.AdvancedLRS.UI.Properties;
using ESRI.Solutions.AdvancedLRS.UI.Utils;

namespace ESRI.Solutions.AdvancedLRS.UI
{
    /// <summary>
    /// Tells the user that the route id fields could not be widened to the required length and
    /// lists the tables (with their fields) that were not altered, one per line.
    /// </summary>
    public partial class RouteFieldLengthErrorForm : Form
    {
        public RouteFieldLengthErrorForm(int routeIdFieldLength, string tablesWithErrors)
        {
            InitializeComponent();
            lblMessage.Text = string.Format(Resources.RouteIdFieldLengthErrorMessage, routeIdFieldLength);
            txtTables.Text = tablesWithErrors;

            GlobalizationHelper.SetRightToLeft(this);
        }
    }
}
