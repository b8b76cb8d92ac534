/*
 * Wraps a LateralOffsetPropertiesControl on a single-tab wizard page. Each property keeps a
 * backing copy and pushes the same value to the inner control, with LRS going to its ParentLrs,
 * and the getters return the copy. PopulateOffsetFields and ValidateControl are forwarded
 * unchanged.
 */
using System.Windows.Forms;



using ESRI.ArcGIS.Geodatabase;
using ESRI.Solutions.AdvancedLRS.Core;

namespace ESRI.Solutions.AdvancedLRS.UI
{
    public partial class EventLateralOffsetPropertyPage : UserControl
    {
        #region Private members
        private EventTable _resultedEvent;
        private Network _parentNetwork;
        private Lrs _lrs;
        private bool _isNewEvent;

        #endregion


        #region public members


        /// <summary>
        /// Leaves IsNewEvent at its default false, which matches the false the designer sets on the
        /// inner control.
        /// </summary>
        public EventLateralOffsetPropertyPage()
        {
            InitializeComponent();
        }


        public EventTable ResultedEvent
        {
            get { return _resultedEvent; }
            set
            {
                _resultedEvent = value;
                lateralOffsetPropertiesControl1.ResultedEvent = _resultedEvent;
            }
        }

        public Network ParentNetwork
        {
            get { return _parentNetwork; }
            set
            {
                _parentNetwork = value;
                lateralOffsetPropertiesControl1.ParentNetwork = value;
            }
        }

        public Lrs LRS
        {
            get { return _lrs; }
            set
            {
                _lrs = value;
                lateralOffsetPropertiesControl1.ParentLrs = value;
            }
        }

        public bool IsNewEvent
        {
            get { return _isNewEvent; }
            set
            {
                _isNewEvent = value;
                lateralOffsetPropertiesControl1.IsNewEvent = value;
            }
        }
        #endregion

        #region public methods
        /// <summary>
        /// Hands the IFields collection on; the inner control decides which fields it offers.
        /// </summary>
        public void PopulateOffsetFields(IFields fields)
        {
            lateralOffsetPropertiesControl1.PopulateOffsetFields(fields);
        }

        public bool ValidateControl()
        {
            return lateralOffsetPropertiesControl1.ValidateControl();
        }
        #endregion
    }
}
