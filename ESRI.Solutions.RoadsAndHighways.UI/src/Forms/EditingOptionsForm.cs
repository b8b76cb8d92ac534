using System;
using System.Windows.Forms;
using ESRI.Solutions.AdvancedLRS.UI.Extension;
using ESRI.Solutions.AdvancedLRS.UI.Utils;
using ESRI.Solutions.RoadsAndHighways.Core;
using ESRI.Solutions.RoadsAndHighways.UI.ExtensionMethods;

namespace ESRI.Solutions.RoadsAndHighways.UI.Forms
{
    /// <summary>
    /// The route editing options. Only KeepCenterlinesSelected is handed in; the other options start
    /// from the shared tools object reached through the Advanced LRS extension's application. The
    /// caller reads the properties back after OK and stores them.
    /// </summary>
    public partial class EditingOptionsForm : Form
    {
        public EditingOptionsForm(bool keepCenterlinesSelected, IAdvancedLrsExtension advancedLrsExtension)
        {
            InitializeComponent();
            GlobalizationHelper.SetRightToLeft(this);

            // Only OK reports OK; closing the window any other way cancels.
            DialogResult = DialogResult.Cancel;

            cbxKeepCenterlinesSelected.Checked = keepCenterlinesSelected;

            IHighwaysToolsShared highwaysToolsShared = null;
            if (advancedLrsExtension != null && advancedLrsExtension.Application != null)
                highwaysToolsShared = advancedLrsExtension.Application.GetHighwaysToolsSharedExt();

            // Without the shared tools object the other options keep the designer defaults.
            if (highwaysToolsShared != null)
            {
                cbxWarnAboutGaps.Checked = highwaysToolsShared.WarnAboutGaps;
                cbxDoNotApplyBehaviorsForManualCPChanges.Checked = highwaysToolsShared.DoNotApplyEventBehaviorsForManualCPChanges;
                cbxDoNotUpdateCPsInCartoRealign.Checked = highwaysToolsShared.DoNotUpdateCPsInCartoRealign;
            }
        }

        public bool KeepCenterlinesSelected
        {
            get { return cbxKeepCenterlinesSelected.Checked; }
        }

        public bool WarnAboutGaps
        {
            get { return cbxWarnAboutGaps.Checked; }
        }

        public bool DoNotApplyBehaviorsForManualCPChanges
        {
            get { return cbxDoNotApplyBehaviorsForManualCPChanges.Checked; }
        }

        public bool DoNotUpdateCPsInCartoRealign
        {
            get { return cbxDoNotUpdateCPsInCartoRealign.Checked; }
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
            Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }
    }
}
