/*
 * A warning dialog whose OK button closes it with DialogResult.OK; it shows the event layer
 * warning under the product name, and DontPromptInThisSession reports the checkbox afterwards.
 */
using System.Windows.Forms;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.AdvancedLRS.UI.Properties;

namespace ESRI.Solutions.AdvancedLRS.UI.Forms
{
    public partial class DynSegLayerWarningForm : Form
    {
        public bool DontPromptInThisSession
        {
            get { return chkDontPrompt.Checked; }
        }

        public DynSegLayerWarningForm()
        {
            InitializeComponent();
            lblText.Text = Resources.EventLayerWarning;
            Text = ProductEnvironment.GetProductName();
            chkDontPrompt.Text = Resources.DontPromptMessage;
        }
    }
}
