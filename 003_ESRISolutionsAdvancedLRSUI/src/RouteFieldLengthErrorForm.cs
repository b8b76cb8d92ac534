using System.Drawing;
using System.Windows.Forms;
using ESRI.Solutions.AdvancedLRS.UI.Properties;
using ESRI.Solutions.AdvancedLRS.UI.Utils;

namespace ESRI.Solutions.AdvancedLRS.UI
{
    /// <summary>
    /// Tells the user that the route id fields could not be widened to the required length and
    /// lists the tables (with their fields) that were not altered, one per line.
    /// </summary>
    public class RouteFieldLengthErrorForm : Form
    {
        private readonly Label lblMessage;
        private readonly TextBox txtTables;
        private readonly Button btnClose;

        public RouteFieldLengthErrorForm(int routeIdFieldLength, string tablesWithErrors)
        {
            Text = Resources.RouteIDFieldLength;
            FormBorderStyle = FormBorderStyle.Sizable;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(460, 260);
            Padding = new Padding(8);

            lblMessage = new Label
            {
                Dock = DockStyle.Top,
                AutoSize = false,
                Height = 48,
                Text = string.Format(Resources.RouteIdFieldLengthErrorMessage, routeIdFieldLength)
            };

            txtTables = new TextBox
            {
                Dock = DockStyle.Fill,
                Multiline = true,
                ReadOnly = true,
                ScrollBars = ScrollBars.Both,
                WordWrap = false,
                Text = tablesWithErrors
            };

            btnClose = new Button
            {
                Text = Resources.AmpClose,
                DialogResult = DialogResult.OK
            };
            var buttonPanel = new FlowLayoutPanel
            {
                Dock = DockStyle.Bottom,
                FlowDirection = FlowDirection.RightToLeft,
                AutoSize = true
            };
            buttonPanel.Controls.Add(btnClose);

            Controls.Add(txtTables);
            Controls.Add(lblMessage);
            Controls.Add(buttonPanel);
            AcceptButton = btnClose;
            CancelButton = btnClose;

            GlobalizationHelper.SetRightToLeft(this);
        }
    }
}
