/*
 * Wraps an EventGeneralPropertiesControl on a single-tab wizard page and relays data both ways.
 * Most properties store the value in a backing field and also push it to the inner control, and
 * their getters return the stored copy rather than reading the control back.
 * EventCreationProperties alone is passed straight through. The inner control's EventTableChanged
 * and NetworkChanged events, wired in InitializeComponent, are raised again from this page so the
 * host can subscribe here.
 */
using System.Collections.Generic;
using System.Windows.Forms;

using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.UI.Controls;

namespace ESRI.Solutions.AdvancedLRS.UI
{
  public partial class EventDefinitionNamePropertyPage : UserControl
  {
      #region Private members
      private EventTable _resultedEvent;
      private List<Network> _networks;
      private Network _parentNetwork;
      private Lrs _lrs;
      private bool _isNewEvent;

      #endregion


      #region public members

      public EventTable ResultedEvent
      {
          get { return _resultedEvent; }
          set { 
                _resultedEvent = value;
                eventGeneralPropertiesControl1.ResultedEvent = _resultedEvent;
              }
      }

      public List<Network> Networks
      {
          get { return _networks; }
          set { 
                _networks = value;
                eventGeneralPropertiesControl1.Networks = _networks;
              }
      }

      public Network ParentNetwork
      {
          get { return _parentNetwork; }
          set 
              { 
                 _parentNetwork = value;
                 eventGeneralPropertiesControl1.ParentNetwork = _parentNetwork;
              }
      }

      public Lrs LRS
      {
          get { return _lrs; }
          set 
              {
                _lrs = value;
                eventGeneralPropertiesControl1.Lrs = _lrs;
              }
      }

      public bool IsNewEvent
      {
          get { return _isNewEvent; }
          set 
          { 
                _isNewEvent = value;
                eventGeneralPropertiesControl1.IsNewEvent = value;
          }
      }

       /// <summary>
       /// No backing field: reads and writes go directly to the inner control, so this reflects
       /// whatever the control currently holds.
       /// </summary>
       internal EventCreationProperties EventCreationProperties
       {
       	get { return eventGeneralPropertiesControl1.EventCreationProperties; }
           set { eventGeneralPropertiesControl1.EventCreationProperties = value; }
       }
       #endregion

       #region Events

      public event EventTableChangeEventHandler EventTableChanged;
      /// <summary>
      /// Copying the delegate to a local before the null check stops a handler removed between the
      /// check and the call from causing a null reference.
      /// </summary>
      protected virtual void OnEventTableChanged(EventTableChangedArgs e)
      {
          EventTableChangeEventHandler handler = EventTableChanged;
          if (handler != null) handler(this, e);
      }

      public event NetworkChangeEventHandler NetworkChanged;
      protected virtual void OnNetworkChanged(NetworkChangedArgs e)
      {
          NetworkChangeEventHandler handler = NetworkChanged;
          if (handler != null) handler(this, e);
      }
    
      #endregion


      #region Constructor
      public EventDefinitionNamePropertyPage()
    { 
      InitializeComponent();
          // Must come after InitializeComponent, because the setter writes to the inner control
          // that InitializeComponent creates; it also replaces the true that the designer gives
          // the inner control's IsNewEvent.
          IsNewEvent = false;
      }
      #endregion

      #region public methods
      public void InitializeControls()
      {
          eventGeneralPropertiesControl1.InitializeControls();
      }
      #endregion


      #region control events
      /// <summary>
      /// Passes the same arguments on, but with this page as sender instead of the inner control.
      /// </summary>
      private void eventGeneralPropertiesControl1_EventTableChanged(object sender, EventTableChangedArgs e)
      {
          OnEventTableChanged(e);
      }
      #region public methods
      /// <summary>
      /// Returns the inner control's validation result unchanged.
      /// </summary>
      public bool ValidateControl()
      {
          return eventGeneralPropertiesControl1.ValidateControl();
      }
      #endregion


      private void eventGeneralPropertiesControl1_NetworkChanged(object sender, NetworkChangedArgs e)
      {
          OnNetworkChanged(e);
      }
      #endregion

  }
}
