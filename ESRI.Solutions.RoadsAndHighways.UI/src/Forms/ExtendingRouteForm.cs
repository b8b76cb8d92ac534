/*
 * Asks whether to extend a route at its beginning or its end, exposing the answer through
 * ExtendDirection after the form closes. Two check boxes act as an exclusive pair and start
 * cleared; OK maps the checked box to a direction, while Cancel or OK with nothing checked gives
 * Cancelled.
 */
using System;
using System.Windows.Forms;
using ESRI.Solutions.RoadsAndHighways.Core.Helpers;

namespace ESRI.Solutions.RoadsAndHighways.UI.Forms
{
    public partial class ExtendingRouteForm : Form
    {
        /// <summary>
        /// Keeps the enum's default value if the form closes without either button, such as from
        /// the title bar.
        /// </summary>
        private ExtendingAt _extendDirection;

        public ExtendingRouteForm()
        {
            InitializeComponent();
        }

        public ExtendingAt ExtendDirection
        {
            get { return _extendDirection; }
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            if (optionExtendingRouteAtBeginning.Checked)
            {
                _extendDirection = ExtendingAt.Beginning;
            }
            else if (optionExtendingRouteAtEnd.Checked)
            {
                _extendDirection = ExtendingAt.End;
            }
            else
            {
                _extendDirection = ExtendingAt.Cancelled;
            }

            Close();
        }
        private void buttonCancel_Click(object sender, EventArgs e)
        {
            _extendDirection = ExtendingAt.Cancelled;
            Close();
        }

        private void ExtendingRouteForm_Load(object sender, EventArgs e)
        {
            // With both boxes cleared, pressing OK before choosing reports Cancelled.
            optionExtendingRouteAtBeginning.Checked = false;
            optionExtendingRouteAtEnd.Checked = false;
        }

        private void optionExtendingRouteAtBeginning_CheckedChanged(object sender, EventArgs e)
        {
            if (optionExtendingRouteAtBeginning.Checked)
            {
                // Unchecking the other box fires its handler, which does nothing since that box is
                // now unchecked, so the two handlers never loop.
                optionExtendingRouteAtEnd.Checked = false;
            }
        }

        private void optionExtendingRouteAtEnd_CheckedChanged(object sender, EventArgs e)
        {
            if (optionExtendingRouteAtEnd.Checked)
            {
                optionExtendingRouteAtBeginning.Checked = false;
            }
        }
    }
}
