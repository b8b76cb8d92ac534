using System.Windows.Forms;

namespace ESRI.Solutions.RoadsAndHighways.UI.Forms
{
    /// <summary>
    /// Edit form to confirm dialog decision in carto editing operations
    /// </summary>
    public partial class CartoRealignmentCPForm : Form
    {
        /// <summary>
        /// Creates the form and shows the given message.
        /// </summary>
        public CartoRealignmentCPForm(string messageText)
        {
            InitializeComponent();
            lblMessage.Text = messageText;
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
        /// True when the user ticked the box, so the caller can keep this choice for later.
        /// </summary>
        public bool DontPromptAgain { get { return chkSavePreference.Checked; } }

        /// <summary>
        /// True by default, as the designer checks rbProportionalSnap; false means rbDelete was
        /// chosen.
        /// </summary>
        public bool ProportionalSnapCalibrationPoints { get { return rbProportionalSnap.Checked; } }
    }
}
