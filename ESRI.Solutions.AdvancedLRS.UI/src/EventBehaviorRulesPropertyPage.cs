/*
 * Wraps an EventBehaviorRulesControl on a single-tab wizard page and forwards every property and
 * method to it, keeping no state of its own. The host sets the LRS, network, event table and
 * display flags through this page. RefreshControl has the inner control load itself, SaveChanges
 * has it save, and GetEventBehaviorRules returns its rules for a given event index.
 */
using System;
using System.Collections;
using System.Windows.Forms;

using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.UI.Controls;

namespace ESRI.Solutions.AdvancedLRS.UI
{
    public partial class EventBehaviorRulesPropertyPage : UserControl
    {

        #region public properties
        public Lrs LRS
        {
            get { return eventBehaviorRulesControl1.LRS; }
            set { eventBehaviorRulesControl1.LRS = value; }
        }

        public int NetworkId
        {
            get { return eventBehaviorRulesControl1.NetworkId; }
            set { eventBehaviorRulesControl1.NetworkId = value; }
        }

        public Guid EventTableId
        {
            get { return eventBehaviorRulesControl1.EventTableId; }
            set { eventBehaviorRulesControl1.EventTableId = value; }
        }

        public string EventName
        {
            get { return eventBehaviorRulesControl1.EventName; }
            set { eventBehaviorRulesControl1.EventName = value; }
        }

        public bool IsPointEvent
        {
            get { return eventBehaviorRulesControl1.IsPointEvent; }
            set { eventBehaviorRulesControl1.IsPointEvent = value; }
        }

        public bool IsEventLayerVisible
        {
            get { return eventBehaviorRulesControl1.IsEventLayerVisible; }
            set { eventBehaviorRulesControl1.IsEventLayerVisible = value; }
        
        }
        /// <summary>
        /// Write-only: the value is pushed to the inner control and cannot be read back through
        /// this page.
        /// </summary>
        public bool StoreReferentEvents
        {
            set { eventBehaviorRulesControl1.StoreReferentEvents = value; }
        }

        #endregion public properties

        #region Constructor

        public EventBehaviorRulesPropertyPage()
        {
            InitializeComponent();
        }

        #endregion

        #region public methods
      
        /// <summary>
        /// Runs the inner control's LoadControl; nothing else is refreshed here.
        /// </summary>
        public void RefreshControl()
        {
            eventBehaviorRulesControl1.LoadControl();
        }

        public void SaveChanges()
        {
            eventBehaviorRulesControl1.SaveChanges(); 
        }

        /// <summary>
        /// Returns the inner control's Hashtable for the given event index unchanged; its keys and
        /// values are defined by that control.
        /// </summary>
        public Hashtable GetEventBehaviorRules(int eventIndex)
        {
            return eventBehaviorRulesControl1.GetEventBehaviorRules(eventIndex);
        }
        #endregion
    }
}
