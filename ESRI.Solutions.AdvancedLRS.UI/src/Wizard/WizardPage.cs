using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace ESRI.Solutions.AdvancedLRS.UI.Wizard
{
    /// <summary>
    /// One page of a Wizard. Its handlers decide where Next and Back lead (CloseFrom*) and prepare
    /// the page when it is shown (ShowFrom*).
    /// </summary>
    public class WizardPage : Panel
    {
        public WizardPage()
        {
            Dock = DockStyle.Fill;
        }

        /// <summary>
        /// On a finish page the Next button reads Finish and closes the wizard.
        /// </summary>
        [DefaultValue(false)]
        public bool IsFinishPage { get; set; }

        public event PageEventHandler CloseFromNext;
        public event PageEventHandler CloseFromBack;
        public event EventHandler ShowFromNext;
        public event EventHandler ShowFromBack;

        internal void OnCloseFromNext(Wizard wizard, PageEventArgs e)
        {
            if (CloseFromNext != null)
                CloseFromNext(wizard, e);
        }

        internal void OnCloseFromBack(Wizard wizard, PageEventArgs e)
        {
            if (CloseFromBack != null)
                CloseFromBack(wizard, e);
        }

        internal void OnShowFromNext(Wizard wizard)
        {
            if (ShowFromNext != null)
                ShowFromNext(wizard, EventArgs.Empty);
        }

        internal void OnShowFromBack(Wizard wizard)
        {
            if (ShowFromBack != null)
                ShowFromBack(wizard, EventArgs.Empty);
        }
    }
}
