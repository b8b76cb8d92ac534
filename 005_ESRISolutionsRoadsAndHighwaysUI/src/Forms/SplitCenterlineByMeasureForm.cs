using System.Drawing;
using System.Windows.Forms;
using ESRI.Solutions.RoadsAndHighways.UI.Properties;

namespace ESRI.Solutions.RoadsAndHighways.UI.Forms
{
    /// <summary>
    /// Asks for the route measure at which Split Centerline By Measure splits: the route id and the
    /// units are shown, the measure found at the click is the starting value.
    /// </summary>
    public class SplitCenterlineByMeasureForm : Form
    {
        private readonly TextBox _measure;

        public SplitCenterlineByMeasureForm(string routeId, string measure, string unitName)
        {
            Text = Resources.SplitCenterlineByMeasure + " - " + routeId;
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(320, 100);

            var prompt = new Label { AutoSize = false, Location = new Point(8, 8), Size = new Size(304, 30), Text = Resources.SplitCenterlineByMeasureToolMessage };
            _measure = new TextBox { Location = new Point(8, 42), Width = 200, Text = measure };
            var units = new Label { AutoSize = true, Location = new Point(214, 45), Text = unitName };
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(156, 70) };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(237, 70) };
            Controls.AddRange(new Control[] { prompt, _measure, units, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
        }

        /// <summary>
        /// The measure as the user typed it.
        /// </summary>
        public string Measure
        {
            get { return _measure.Text; }
        }
    }
}
