/*
 * Hosts an EventFeatureClassFieldsControl on the single tab of a WizardPages control and acts as a
 * thin facade over it. Each setter stores its value in a private field and forwards it to the
 * inner control, with the page's LRS going to the control's Lrs property. The getters return the
 * stored fields. EventCreationProperties is write-only and is forwarded without being kept here.
 * Field population and validation are left entirely to the inner control.
 */
using System.Windows.Forms;

using ESRI.ArcGIS;
using ESRI.ArcGIS.ADF.BaseClasses;
using ESRI.ArcGIS.ADF.CATIDs;
using ESRI.ArcGIS.Geodatabase;


namespace ESRI.Solutions.AdvancedLRS.UI
{
    public partial class EventFeatureClassFieldsPropertyPage : UserControl
    {
        #region Private variables
        /// <summary>
        /// These are backing values for the getters and change only through this page's setters.
        /// They are not read back from eventFeatureClassFieldsControl1.
        /// </summary>
        private Core.EventTable _resultedEvent;
        private Core.Network _parentNetwork;
        private Core.Lrs _lrs;
        private bool _isNewEvent; // default false
        #endregion

        #region Public properties
        public Core.EventTable ResultedEvent
        {
            get
            {
                return _resultedEvent;
            }
            set
            {
                _resultedEvent = value;
                this.eventFeatureClassFieldsControl1.ResultedEvent = value;
            }
        }

        public Core.Network ParentNetwork
        {
            get
            {
                return _parentNetwork;
            }
            set
            {
                _parentNetwork = value;
                this.eventFeatureClassFieldsControl1.ParentNetwork = value;
            }
        }

        public Core.Lrs LRS
        {
            get
            {
                return _lrs;
            }
            set
            {
                _lrs = value;
                this.eventFeatureClassFieldsControl1.Lrs = value;
            }
        }

        public bool IsNewEvent
        {
            get 
            { 
                return _isNewEvent; 
            }
            set 
            { 
                _isNewEvent = value;
                this.eventFeatureClassFieldsControl1.IsNewEvent = value;
            }
        }

        /// <summary>
        /// This property is write-only and has no backing field, so the value cannot be read back
        /// from this page.
        /// </summary>
        internal EventCreationProperties EventCreationProperties
        {
            set { this.eventFeatureClassFieldsControl1.EventCreationProperties = value; }
        }
        #endregion
        #region Constructor
        public EventFeatureClassFieldsPropertyPage()
        {
            InitializeComponent();
            // This must follow InitializeComponent, since the setter dereferences the inner
            // control that InitializeComponent creates.
            IsNewEvent = false;
        }
        #endregion

        #region Public methods
        public void PopulateFields(IFields fields)
        {
            eventFeatureClassFieldsControl1.PopulateFields(fields);
        }

        /// <summary>
        /// Returns the inner control's verdict unchanged.
        /// </summary>
        public bool ValidateControl()
        {
            return eventFeatureClassFieldsControl1.ValidateControl();
        }
        #endregion
    }
}
