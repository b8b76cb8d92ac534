/*
 * Exposes an IntersectionClassGeneralPropertiesControl, placed on the single tab of a WizardPages
 * control, through a page-level API. Unlike the event pages it keeps no state: every getter reads
 * straight from the inner control and every setter writes straight to it. Several members work one
 * way only: Networks, ResultedIntersectionClass and IsNewIntersectionClass can only be set, and
 * RegenerateFeatureShapes can only be read. The control's NetworkChanged event, hooked up in
 * InitializeComponent, is raised again from this page.
 */
using System.Collections.Generic;
using System.Windows.Forms;

using ESRI.ArcGIS;
using ESRI.ArcGIS.ADF.BaseClasses;
using ESRI.ArcGIS.ADF.CATIDs;
using ESRI.Solutions.AdvancedLRS.Core;
using Core = ESRI.Solutions.AdvancedLRS.Core;
using UI = ESRI.Solutions.AdvancedLRS.UI;

namespace ESRI.Solutions.AdvancedLRS.UI
{
    public partial class IntersectionClassGeneralPropertyPage : UserControl
    {

        public IntersectionClassGeneralPropertyPage()
        {
            InitializeComponent();
        }

        #region Public properties
        /// <summary>
        /// Holds no copy of its own, so the value read is always the one currently in the inner
        /// control.
        /// </summary>
        public Core.Lrs LRS
        {
            get
            {
                return this.intersectionClassGeneralPropertiesControl1.LRS;
            }
            set
            {
                this.intersectionClassGeneralPropertiesControl1.LRS = value;
            }
        }

        public Core.Network ParentNetwork
        {
            get
            {
                return intersectionClassGeneralPropertiesControl1.ParentNetwork;
            }
            set
            {
                intersectionClassGeneralPropertiesControl1.ParentNetwork = value;
            }
        }

        /// <summary>
        /// This property is write-only, so the list cannot be read back through this page.
        /// </summary>
        public List<Network> Networks { set { intersectionClassGeneralPropertiesControl1.Networks = value; } }

        public Core.IntersectionClass ResultedIntersectionClass
        {
            set { intersectionClassGeneralPropertiesControl1.ResultedIntersectionClass = value; }
        }

        /// <summary>
        /// The designer starts the inner control with this flag set to true, and it stays that way
        /// until a caller sets it.
        /// </summary>
        public bool IsNewIntersectionClass
        {
            set { intersectionClassGeneralPropertiesControl1.IsNewIntersectionClass = value; }
        }

        /// <summary>
        /// Read-only. The value is produced by the inner control at call time.
        /// </summary>
        public bool RegenerateFeatureShapes
        {
            get { return intersectionClassGeneralPropertiesControl1.RegenerateFeatureShapes; }
        }
        #endregion

        #region Public methods
        internal bool ValidateControl()
        {
            return intersectionClassGeneralPropertiesControl1.ValidateControl();
        }
        #endregion

        /// <summary>
        /// Subscribers receive this page as the sender instead of the inner control.
        /// </summary>
        public event Controls.NetworkChangeEventHandler NetworkChanged;
        protected virtual void OnNetworkChanged(Controls.NetworkChangedArgs e)
        {
            // When no handler is attached, the notification is dropped.
            if (NetworkChanged != null)
                NetworkChanged(this, e);
        }

        /// <summary>
        /// InitializeComponent attaches this handler to the inner control's NetworkChanged event.
        /// The event arguments are passed on untouched.
        /// </summary>
        private void intersectionClassGeneralPropertiesControl1_NetworkChanged(object sender, Controls.NetworkChangedArgs e)
        {
            OnNetworkChanged(e);
        }

    }
}
