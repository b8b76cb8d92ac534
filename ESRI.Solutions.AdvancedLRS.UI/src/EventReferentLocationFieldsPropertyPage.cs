/*
 * Wraps a ReferentLocationFieldsControl in the one tab page of a WizardPages control. Each
 * property setter records the value in a private field and then hands that field's value to the
 * inner control, with the LRS going to the control's ParentLrs. Reads come from the fields, not
 * from the control. ValidateControl and PopulateFields simply forward to the control, so all field
 * logic and checks live there.
 */
using System.Windows.Forms;

using ESRI.ArcGIS;
using ESRI.ArcGIS.ADF.BaseClasses;
using ESRI.ArcGIS.ADF.CATIDs;
using ESRI.ArcGIS.Geodatabase;


namespace ESRI.Solutions.AdvancedLRS.UI
{
    public partial class EventReferentLocationFieldsPropertyPage : UserControl
    {
        #region Private variables
        /// <summary>
        /// These mirror what was last pushed into referentLocationFieldsControl1. If the control
        /// changes its own state, these fields fall out of step with it.
        /// </summary>
        private Core.EventTable _resultedEvent;
        private Core.Network _parentNetwork;
        private Core.Lrs _lrs;
        private bool _isNewEvent;
        /// <summary>
        /// Defaults to false and is not set by the constructor. The designer starts the inner
        /// control's IsLineEvent at false as well.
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
                this.referentLocationFieldsControl1.ResultedEvent = _resultedEvent;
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
                this.referentLocationFieldsControl1.ParentNetwork = _parentNetwork;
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
                this.referentLocationFieldsControl1.ParentLrs = _lrs;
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
                this.referentLocationFieldsControl1.IsNewEvent = value;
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
                this.referentLocationFieldsControl1.IsLineEvent = value;
            }
        }
        #endregion
        #region Constructor
        public EventReferentLocationFieldsPropertyPage()
        {
            InitializeComponent();
            // IsNewEvent is assigned after InitializeComponent so that the forwarded write finds
            // referentLocationFieldsControl1 already built. Before that call the setter would
            // throw on a null reference.
            IsNewEvent = false;
        }
        #endregion

        #region Public methods
        public bool ValidateControl()
        {
            return referentLocationFieldsControl1.ValidateControl();
        }

        /// <summary>
        /// Hands the field set to the inner control without filtering it or checking it first.
        /// </summary>
        public void PopulateFields(IFields fields)
        {
            referentLocationFieldsControl1.PopulateFields(fields);
        }
        #endregion
    }
}
