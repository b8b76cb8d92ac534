/*
 * Wraps an EventDerivedNetworkFieldsControl in the single tab page of a WizardPages control so it
 * can be hosted as a property page. Each public property keeps its own copy of the value and
 * pushes it down to the inner control when set. ValidateControl and PopulateFields pass straight
 * through to that control. Every setter dereferences the inner control, so none may run before
 * InitializeComponent has created it.
 */
using System.Windows.Forms;

using ESRI.ArcGIS;
using ESRI.ArcGIS.ADF.BaseClasses;
using ESRI.ArcGIS.ADF.CATIDs;
using ESRI.ArcGIS.Geodatabase;


namespace ESRI.Solutions.AdvancedLRS.UI
{
    public partial class EventDerivedNetworkFieldsPropertyPage : UserControl
    {
        #region Private variables
        /// <summary>
        /// These cached copies back the getters. They are never refreshed from
        /// eventDerivedNetworkFieldsControl1, so a change made inside the control is not seen
        /// through these properties.
        /// </summary>
        private Core.EventTable _resultedEvent;
        private Core.Network _parentNetwork;
        private Core.Lrs _lrs;
        private bool _isNewEvent;
        /// <summary>
        /// Stays at its default of false unless the setter is used. The designer also starts the
        /// inner control's IsLineEvent at false, so the two agree from the start.
        /// </summary>
        private bool _isLineEvent;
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
                this.eventDerivedNetworkFieldsControl1.ResultedEvent = _resultedEvent;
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
                this.eventDerivedNetworkFieldsControl1.ParentNetwork = value;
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
                this.eventDerivedNetworkFieldsControl1.ParentLrs = value;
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
                this.eventDerivedNetworkFieldsControl1.IsNewEvent = value;
            }
        }

        public bool IsLineEvent
        {
            get
            {
                return _isLineEvent;
            }
            set
            {
                _isLineEvent = value;
                this.eventDerivedNetworkFieldsControl1.IsLineEvent = value;
            }
        }
        #endregion
        #region Constructor
        public EventDerivedNetworkFieldsPropertyPage()
        {
            InitializeComponent();
            // This has to come after InitializeComponent, because the setter writes to
            // eventDerivedNetworkFieldsControl1, which is null until then.
            IsNewEvent = false;
        }
        #endregion

        #region Public methods
        /// <summary>
        /// The result is whatever the inner control's own check returns; this page adds no rules of
        /// its own.
        /// </summary>
        public bool ValidateControl()
        {
            return eventDerivedNetworkFieldsControl1.ValidateControl();
        }

        /// <summary>
        /// The field set goes to the inner control unchanged, and that control does all the
        /// filling.
        /// </summary>
        public void PopulateFields(IFields fields)
        {
            eventDerivedNetworkFieldsControl1.PopulateFields(fields);
        }
        #endregion
    }
}
