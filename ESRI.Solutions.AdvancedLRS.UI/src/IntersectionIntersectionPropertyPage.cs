/*
 * Presents an IntersectionClassIntersectionPropertiesControl, placed on the single tab of a
 * WizardPages control, as a property page with no state of its own. LRS and ParentNetwork read and
 * write the inner control directly. The intersection class, the new-class flag, the featurized
 * flag and RegenerateIntersections can only be set. The deferral and measure-field values can only
 * be read back. Validation and network switching are delegated to the control.
 */
using System.Windows.Forms;

using ESRI.ArcGIS;
using ESRI.ArcGIS.ADF.BaseClasses;
using ESRI.ArcGIS.ADF.CATIDs;

using Core = ESRI.Solutions.AdvancedLRS.Core;

namespace ESRI.Solutions.AdvancedLRS.UI
{
    public partial class IntersectionIntersectionPropertyPage : UserControl
    {
        public IntersectionIntersectionPropertyPage()
        {
            // The designer gives the inner control IsNewIntersectionClass true and
            // RegenerateIntersections false, and those values hold until a caller sets them.
            InitializeComponent();
        }

        #region Public properties
        public Core.Lrs LRS
        {
            get
            {
                return this.intersectionClassIntersectionPropertiesControl1.LRS;
            }
            set
            {
                this.intersectionClassIntersectionPropertiesControl1.LRS = value;
            }
        }

        public Core.Network ParentNetwork
        {
            get { return intersectionClassIntersectionPropertiesControl1.ParentNetwork; }
            set
            {
                intersectionClassIntersectionPropertiesControl1.ParentNetwork = value;
            }
        }

        public Core.IntersectionClass ResultedIntersectionClass
        {
            set { intersectionClassIntersectionPropertiesControl1.ResultedIntersectionClass = value; }
        }

        public bool IsNewIntersectionClass
        {
            set { intersectionClassIntersectionPropertiesControl1.IsNewIntersectionClass = value; }
        }

        /// <summary>
        /// This property is write-only with no backing field; the value lives only in the inner
        /// control.
        /// </summary>
        public bool IsIntersectionClassFeaturized
        {
            set { intersectionClassIntersectionPropertiesControl1.IsIntersectionClassFeaturized = value; }
        }

        /// <summary>
        /// Read from the inner control at call time, since nothing is cached here.
        /// </summary>
        public bool DeferIntersectionPointGeneration
        {
            get { return intersectionClassIntersectionPropertiesControl1.DeferIntersectionPointGeneration; }
        }

        public bool AddMeasureField
        {
            get { return intersectionClassIntersectionPropertiesControl1.AddMeasureField; }
        }

        public bool RegenerateIntersections
        {
            set { intersectionClassIntersectionPropertiesControl1.RegenerateIntersections = value; }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Returns the inner control's validation result unchanged.
        /// </summary>
        internal bool ValidateControl()
        {
            return intersectionClassIntersectionPropertiesControl1.ValidateControl();
        }

        /// <summary>
        /// Passes the network straight to the inner control's ChangeNetwork. The ParentNetwork
        /// setter is separate, and neither one calls the other on this page.
        /// </summary>
        internal void ChangeNetwork(Core.Network network)
        {
            intersectionClassIntersectionPropertiesControl1.ChangeNetwork(network);
        }
        #endregion
    }
}
