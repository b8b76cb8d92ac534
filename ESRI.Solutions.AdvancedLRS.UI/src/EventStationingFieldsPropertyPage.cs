/*
 * Places a StationingFieldsControl on the only tab of a WizardPages control and exposes its
 * settings as page properties. Each setter both caches the value locally and forwards it, with LRS
 * mapped to the control's ParentLrs. The getters answer from the cache alone. ValidateControl and
 * PopulateFields delegate to stationingFieldsControl1 with no extra logic.
 */
using System.Windows.Forms;

using ESRI.ArcGIS;
using ESRI.ArcGIS.ADF.BaseClasses;
using ESRI.ArcGIS.ADF.CATIDs;
using ESRI.ArcGIS.Geodatabase;


namespace ESRI.Solutions.AdvancedLRS.UI
{
    public partial class EventStationingFieldsPropertyPage : UserControl
    {
        #region Private variables
        /// <summary>
        /// These local copies are returned by the getters. They only change through the setters
        /// below, never from inside stationingFieldsControl1.
        /// </summary>
        private Core.EventTable _resultedEvent;
        private Core.Network _parentNetwork;
        private Core.Lrs _lrs;
        private bool _isNewEvent;
        /// <summary>
        /// Left at false by default. That matches the false value the designer gives the inner
        /// control's IsLineEvent.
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
                this.stationingFieldsControl1.ResultedEvent = _resultedEvent;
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
                this.stationingFieldsControl1.ParentNetwork = value;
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
                this.stationingFieldsControl1.ParentLrs = value;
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
                this.stationingFieldsControl1.IsNewEvent = value;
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
                this.stationingFieldsControl1.IsLineEvent = value;
            }
        }
        #endregion
        #region Constructor
        public EventStationingFieldsPropertyPage()
        {
            InitializeComponent();
            // This call depends on InitializeComponent having run, because the setter writes
            // through stationingFieldsControl1, which is null before that.
            IsNewEvent = false;
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Reports exactly what the inner control's validation returns.
        /// </summary>
        public bool ValidateControl()
        {
            return stationingFieldsControl1.ValidateControl();
        }

        /// <summary>
        /// Forwards the fields unchanged; this page does no filling itself.
        /// </summary>
        public void PopulateFields(IFields fields)
        {
            stationingFieldsControl1.PopulateFields(fields);
        }
        #endregion
    }
}
