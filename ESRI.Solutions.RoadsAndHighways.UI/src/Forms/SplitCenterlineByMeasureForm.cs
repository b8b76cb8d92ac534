using System.Windows.Forms;
using ESRI.Solutions.RoadsAndHighways.UI.Properties;

namespace ESRI.Solutions.RoadsAndHighways.UI.Forms
{
    /// <summary>
    /// Asks for the route measure at which Split Centerline By Measure splits: the route id and the
    /// units are shown, the measure found at the click is the starting value.
    /// </summary>
    public partial class SplitCenterlineByMeasureForm : Form
    {
        public SplitCenterlineByMeasureForm(string routeId, string measure, string unitName)
        {
            InitializeComponent();
            Text = Resources.SplitCenterlineByMeasure + " - " + routeId;
            lblMessage.Text = Resources.SplitCenterlineByMeasureToolMessage;
            txtMeasure.Text = measure;
            lblUnits.Text = unitName;
        }

        #region Overrides

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        /// <summary>
        /// The measure as the user typed it.
        /// </summary>
        public string Measure
        {
            get { return txtMeasure.Text; }
        }
    }
}
