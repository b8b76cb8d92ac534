/*
 * Shows a modal prompt asking whether to acquire locks, with a "don't prompt again" box. The form
 * grows or shrinks to fit the message. When the user answers Yes with the box checked, that choice
 * is stored in the registry.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.AdvancedLRS.UI.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.UI.Utils;

namespace ESRI.Solutions.AdvancedLRS.UI.Forms
{
    public partial class AcquireLockPromptForm : Form
    {
        public bool DoNotPromptToAcquireLocks => chkDontPrompt.Checked;

        public AcquireLockPromptForm(string msg)
        {
            InitializeComponent();
            chkDontPrompt.SetSize();
            this.SetRightToLeft();

            lblText.Text = msg;
            // Measures the height the message needs at the label's current width. The form height
            // changes by the same amount only when that difference is within 200 pixels. For
            // example, a 100-pixel label needing 60 shrinks the form by 40.
            Size preferredSize = lblText.GetPreferredSize(new Size(lblText.Width, 0));
            int heightDiff = lblText.Height - preferredSize.Height;
            if (Math.Abs(heightDiff) <= 200)
            {
                lblText.Size = preferredSize;
                Height -= heightDiff;
            }
        }

        private void btnYes_Click(object sender, EventArgs e)
        {
            // Only Yes with the box checked writes the value 1; No never writes it, and the
            // designer's DialogResult still closes the form afterwards.
            if (DoNotPromptToAcquireLocks)
            {
                RegistryHelper.SetRegistryKey("SOFTWARE\\EsriLocationReferencing",
                    "DoNotPromptToAcquireLocks", 1);
            }
        }
    }
}
