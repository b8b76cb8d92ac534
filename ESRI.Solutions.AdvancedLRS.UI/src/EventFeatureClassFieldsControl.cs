/*
 * Lets the user map each logical event field (event id, route id, measures, dates, optional route
 * names and location error) to a column of an event feature class or table, or type new column
 * names, then writes the choices into an EventTable. The host assigns Lrs, ParentNetwork,
 * IsNewEvent and EventCreationProperties before ResultedEvent, whose setter configures the radio
 * buttons and check boxes and, for existing events, loads the table's fields and fills the grid
 * through PopulateFields and the point or line field builders. Check-box handlers then insert or
 * remove grid rows at fixed positions, and ValidateControl reads rows back by their label text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.AdvancedLRS.UI.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.UI.Properties;
using ESRI.Solutions.AdvancedLRS.UI.Utils;

namespace ESRI.Solutions.AdvancedLRS.UI
{
    public partial class EventFeatureClassFieldsControl : UserControl
    {
        #region class members

        #region  constants

        // Default for Storing Routes Name as separate field
        private const int _minRouteNameFieldLength = 38;
        #endregion

        /// <summary>
        /// Each label is shown in column 0 of the grid and is also the key by which ValidateControl
        /// recognises a row, comparing the cell text against these strings in a fixed else-if
        /// order; a row whose label matches none of them is ignored there. RouteID comes from the
        /// Core resources, the rest from this project's resources.
        /// </summary>
        private readonly string EventIdLabel = Properties.Resources.EventID;
        private readonly string RouteIdLabel = Core.Properties.Resources.RouteID;
        private readonly string MeasureLabel = Properties.Resources.Measure;
        private readonly string FromDateLabel = Properties.Resources.FromDate;
        private readonly string ToDateLabel = Properties.Resources.ToDate;
        private readonly string LocErrorLabel = Properties.Resources.LocationError;
        private readonly string RouteNameLabel = Properties.Resources.RouteName;
        private readonly string FromRouteNameLabel = Properties.Resources.FromRouteName;
        private readonly string ToRouteNameLabel = Properties.Resources.ToRouteName;
        private readonly string FromRouteIdLabel = Properties.Resources.FromRouteID;
        private readonly string ToRouteIdLabel = Properties.Resources.ToRouteID;
        private readonly string FromMeasureLabel = Properties.Resources.FromMeasure;
        private readonly string ToMeasureLabel = Properties.Resources.ToMeasure;
        /// <summary>
        /// True while the code itself fills the grid or sets check boxes, so
        /// dgvFields_CellValueChanged ignores those edits. PopulateFields clears it in its finally
        /// block, so when SetCurrentProperties calls PopulateFields the flag is already false for
        /// the steps that follow that call.
        /// </summary>
        private bool _initializing;
        /// <summary>
        /// Backing store for ResultedEvent: the event whose field names ValidateControl rewrites
        /// and whose IsPointEvent rbLineEvent_CheckedChanged updates.
        /// </summary>
        private EventTable _resultedEvent;
        private Network _parentNetwork;
        /// <summary>
        /// Fields of the event's feature class or table. Null means a new event with no table yet,
        /// in which case the grid shows editable text cells holding default names instead of combo
        /// boxes of existing columns. For existing events SetCurrentProperties fills it, minus any
        /// editor-tracking fields.
        /// </summary>
        private IFields EventFields;
        /// <summary>
        /// Cached result of CanGetSchemaLock; null means not yet computed. PopulateFields resets it
        /// to null whenever it receives a set of fields, so the lock is checked again for the new
        /// table.
        /// </summary>
        private bool? _canGetSchemaLock;
        /// <summary>
        /// Loaded lazily by NetworkFeatureClass and kept for the life of the control; its route id
        /// field supplies the type and the minimum length for route id mappings.
        /// </summary>
        private IFeatureClass _networkFeatureClass;  // feature class 
        /// <summary>
        /// Definitions from the most recent populateDataGrid call, in grid order before the
        /// check-box handlers insert any rows. The handlers read index 1 (the route id definition)
        /// for candidate lists and the last entry for the location-error row.
        /// </summary>
        private List<FieldDefinition> _eventFieldDefinitions;

        #endregion

        /// <summary>
        /// Control for selecting fields for external event feature class or table
        /// </summary>
        public EventFeatureClassFieldsControl()
        {
            // Held true while the designer builds the controls and SetSize runs on the check boxes
            // and radio buttons, so any CellValueChanged raised during construction is ignored.
            _initializing = true;
            InitializeComponent();
            chkCreateLocErrorField.SetSize();
            chkStoreRouteName.SetSize();
            chkEventsSpanRoutes.SetSize();
            rbPointEvent.SetSize();
            rbLineEvent.SetSize();
            _initializing = false;
        }

        /// <summary>
        /// Assigning a non-null event runs SetCurrentProperties, which reads ParentNetwork directly
        /// and, for an existing event, looks up its feature class through Lrs, so ParentNetwork,
        /// Lrs, IsNewEvent and EventCreationProperties need to be set first. Assigning null stores
        /// it and leaves the controls as they are.
        /// </summary>
        public EventTable ResultedEvent
        {
            get { return _resultedEvent; }
            set
            {
                _resultedEvent = value;
                SetCurrentProperties();
            }
        }

        /// <summary>
        /// Storing a network adjusts the two optional check boxes to what it supports; a null
        /// network is stored without touching the controls. Clearing a checked box here raises its
        /// CheckedChanged handler, which removes the spanning or route-name rows from the grid.
        /// </summary>
        public Network ParentNetwork
        {
            get { return _parentNetwork; }
            set
            {
                _parentNetwork = value;
                if (value != null)
                {
                    if (!_parentNetwork.SupportsLines)
                        chkEventsSpanRoutes.Checked = false;

                    // Spanning only appears for line events: either the assigned event is a line
                    // event or the line button is on. For example, a line-capable network with an
                    // existing point event and the point button checked hides it.
                    chkEventsSpanRoutes.Visible = _parentNetwork.SupportsLines &&
                        ((ResultedEvent != null && !ResultedEvent.IsPointEvent) || rbLineEvent.Checked);

                    if (!_parentNetwork.SupportsRouteName)
                        chkStoreRouteName.Checked = false;

                    // The route-name option is shown only for local events on a network that
                    // supports route names; with no event assigned it stays hidden.
                    chkStoreRouteName.Visible = _parentNetwork.SupportsRouteName && (ResultedEvent != null && ResultedEvent.IsLocal);
                }     
            }
        }

        /// <summary>
        /// True when the event is being created. It decides whether mapping cells are editable text
        /// or combo boxes, which minimum field lengths apply, whether defaults or saved names are
        /// preselected, and whether ValidateControl checks the characters of the names.
        /// </summary>
        public bool IsNewEvent   { get; set; }

        /// <summary>
        /// Describes where a new event's schema comes from. EventSource.None, with no fields, means
        /// the user types new column names; the other sources lead to combo boxes of existing
        /// columns.
        /// </summary>
        internal EventCreationProperties EventCreationProperties { get; set; }

        public Lrs Lrs { get; set; }

        /// <summary>
        /// This method determines if we can get an exclusive schema lock.  
        /// That's one way to determine if someone else has a lock and can make changes to a table..
        /// If they have such a lock, we will not edit the database on the output file. 
        /// However - we actually check policy on the query layer -
        /// so we've got belt and suspenders
        /// </summary>
        private bool CanGetSchemaLock 
        {
            // Computed once and cached in _canGetSchemaLock until PopulateFields clears it.
            // ResultedEvent must be non-null, since IsLocal is read first.
            get {
                if (_canGetSchemaLock.HasValue == false)
                {   // events that are not local cannot have an exclusive lock from us ( LRS point manager )
                    if (ResultedEvent.IsLocal == false)
                        _canGetSchemaLock = false;
                    // for external events that are not local we need to check whether the event table exists
                    if (IsNewEvent && EventFields == null)
                        _canGetSchemaLock = true;

                    // The try block assigns the value that is cached and returned: a null feature
                    // class from the lookup, or any exception it throws, counts as lockable
                    // (true); otherwise the dataset's exclusive schema-lock test decides. Only
                    // chkCreateLocErrorField_CheckedChanged reads this property.
                    try
                    {
                        var evFc = Core.Utils.DynamicFeatureClass
                            .GetEventFeatureClass(Lrs, ParentNetwork, ResultedEvent, ResultedEvent.Name);

                        if (evFc == null)
                            _canGetSchemaLock = true;
                        else
                            _canGetSchemaLock = (evFc as IDataset).CanGetExclusiveSchemaLock();
                    }
                    catch (Exception)
                    {
                        _canGetSchemaLock = true;
                    }
                }

                return _canGetSchemaLock.Value;
            }
        }

        private IFeatureClass NetworkFeatureClass
        {
            // Loads the network feature class on first use when both Lrs and ParentNetwork are set
            // and returns the cached instance afterwards; with either unset and nothing cached it
            // returns null. Callers read .Fields on the result directly, so they rely on both
            // being set.
            get
            {
                try
                {
                    if ((Lrs != null) && (ParentNetwork != null) && _networkFeatureClass == null)
                        _networkFeatureClass = Core.Utils.DynamicFeatureClass.GetNetworkFeatureClass(Lrs, ParentNetwork);
                }
                catch (Exception)
                {
                    // try again
                    try
                    {
                        // A failed first load is retried once; if the retry also throws, the error
                        // is rethrown with the MissingLRSNetwork message and the original
                        // exception as its inner exception.
                        _networkFeatureClass = Core.Utils.DynamicFeatureClass.GetNetworkFeatureClass(Lrs, ParentNetwork);
                    }
                    catch (Exception ex)
                    {
                        throw new Exception(Core.Properties.Resources.MissingLRSNetwork, ex);
                    }
                }
                return _networkFeatureClass;
    
            }
        }

        /// <summary>
        /// Populates data grid with all available fields
        /// </summary>
        /// <param name="fields"></param>
        internal void PopulateFields(IFields fields)
        {
            try
            {
                // Set for the whole rebuild; the finally block clears it on every exit path,
                // including the early returns below.
                _initializing = true;
                // Skips the rebuild when the grid already has rows, no fields are passed and
                // creation properties exist, provided the mapping cells already have the right
                // kind: combo boxes when a source is chosen, text boxes when the source is None.
                // For example, a second call with null after the user typed names for a
                // None-source event keeps those typed names.
                if (dgvFields.RowCount > 0 && fields == null && EventCreationProperties != null)
                    if ((EventCreationProperties.EventSource != EventSource.None) && (dgvFields[1, 0] is DataGridViewComboBoxCell))
                        return;
                    else if ((EventCreationProperties.EventSource == EventSource.None) && (dgvFields[1, 0] is DataGridViewTextBoxCell))
                        return;
                
                // Resets the location-error option; if it was checked, its handler runs now
                // against the old grid, before populateDataGrid replaces every row.
                chkCreateLocErrorField.Checked = false;
                EventFields = fields;
                _canGetSchemaLock = null;

                // With no event the fields are stored but the grid is left as it was.
                if (ResultedEvent == null)
                    return;

                populateDataGrid();

                // GetLineEventFields adds a To Route Id row only when the event itself already
                // spans routes, so when the box is checked the extra rows are added here;
                // updateGridForEventsSpanningRoutes returns without change if the row count shows
                // they are already present.
                if (chkEventsSpanRoutes.Checked)
                    updateGridForEventsSpanningRoutes();
            }
            finally
            {
                _initializing = false;
            }
        }

        /// <summary>
        /// Populates grid control with fields for event feature class/table
        /// </summary>
        private void populateDataGrid()
        {
            // Removing all rows means any row added earlier by the check-box handlers is dropped;
            // the grid is rebuilt only from the definitions.
            dgvFields.Rows.Clear();

            // Stored so later handlers can look up candidate fields by definition position.
            _eventFieldDefinitions = GetFieldsForEvent();
            foreach (FieldDefinition fieldDefinition in _eventFieldDefinitions)
            {
                int rowIndex = dgvFields.Rows.Add();
                dgvFields[0, rowIndex].Value = fieldDefinition.FieldLabel;
                // A new event without a table has nothing to choose from, so the column's default
                // combo cell is replaced by a text cell preloaded with the single default name,
                // for example EventId, which the user may overwrite.
                if (IsNewEvent && EventFields == null)
                {
                    dgvFields[1, rowIndex] = new DataGridViewTextBoxCell();
                    dgvFields[1, rowIndex].Value = fieldDefinition.MappingFields.Count > 0 ? fieldDefinition.MappingFields[0] : null;
                }
                else
                {
                    // Otherwise the cell is the combo cell the column creates, bound to the
                    // candidate names. The mapped name is matched ignoring case, so a mapped
                    // ROUTEID selects a candidate RouteId; with no mapped name the first candidate
                    // is shown, and with no candidates the cell stays empty.
                    var comboBox = dgvFields[1, rowIndex] as DataGridViewComboBoxCell;
                    if (comboBox != null)
                    {
                        comboBox.DataSource = fieldDefinition.MappingFields;
                        if (comboBox.Items.Count > 0)
                        {
                            if (string.IsNullOrEmpty(fieldDefinition.MappedField))
                                comboBox.Value = comboBox.Items[0];
                            else
                            {
                                try
                                {
                                    // Find returns null when the mapped name is not among the
                                    // candidates; any exception from assigning the value is
                                    // caught, so the row is still completed.
                                    string value = fieldDefinition.MappingFields.Find(obj => obj.Equals(fieldDefinition.MappedField, StringComparison.OrdinalIgnoreCase));
                                    comboBox.Value = value;
                                }
                                catch
                                {}
                            }
                        }
                    }
                }

                dgvFields[2, rowIndex].Value = fieldDefinition.Description;
                // Grey marks the label and description columns, which the designer makes
                // read-only.
                dgvFields[0, rowIndex].Style.BackColor = Color.LightGray;
                dgvFields[2, rowIndex].Style.BackColor = Color.LightGray;
            }
        }
        
        /// <summary>
        /// Sets the current user interface properties.
        /// </summary>
        private void SetCurrentProperties()
        {
            if (ResultedEvent == null) return;

            _initializing = true;

            // ParentNetwork must be set before this runs, since its flags are read directly here
            // and below.
            chkStoreRouteName.Visible = ParentNetwork.SupportsRouteName && ResultedEvent.IsLocal;  

            // Shows the feature class name for featurized events, otherwise the table name.
            txtEventFCName.Text = ResultedEvent.IsFeaturized ? ResultedEvent.FeatureClassName : ResultedEvent.TableName;
            chkCreateLocErrorField.Checked = false;
            // Creating a location-error column applies only to new events built from an existing
            // table or schema: sources None and ExternalEvent both hide the option.
            chkCreateLocErrorField.Visible = IsNewEvent && EventCreationProperties != null && (EventCreationProperties.EventSource != EventSource.None && EventCreationProperties.EventSource != EventSource.ExternalEvent);
                                          
            txtEventLocation.Text = ResultedEvent.IsLocal ? Properties.Resources.ALRSEventFeatureClass : Properties.Resources.ExternalEvent;

            if (EventCreationProperties != null && IsNewEvent)
            {
                // Geometry can be chosen only when the source does not fix it. An existing feature
                // class, or an external source whose table is a feature class, disables both
                // buttons; an external source that is a plain table leaves them enabled.
                rbPointEvent.Enabled = EventCreationProperties.EventSource != EventSource.UseExistingFeatureClass && (EventCreationProperties.EventSource != EventSource.ExternalEvent || (EventCreationProperties.ExistingTableName as IFeatureClassName) == null);
                rbLineEvent.Enabled = EventCreationProperties.EventSource != EventSource.UseExistingFeatureClass && (EventCreationProperties.EventSource != EventSource.ExternalEvent || (EventCreationProperties.ExistingTableName as IFeatureClassName) == null);

                // Only the line button shows spanning; on networks without line support the
                // visibility set by ParentNetwork stands.
                if (ParentNetwork.SupportsLines)
                    chkEventsSpanRoutes.Visible = rbLineEvent.Checked;

                // When a feature class fixes the geometry, a polyline shape selects the line
                // button and every other shape the point button. When this changes the selection,
                // rbLineEvent_CheckedChanged runs despite _initializing, updating IsPointEvent and
                // rebuilding the grid for the new event.
                if (EventCreationProperties.EventSource == EventSource.UseExistingFeatureClass || (EventCreationProperties.EventSource == EventSource.ExternalEvent && EventCreationProperties.ExistingTableName as IFeatureClassName != null))
                {
                    if ((EventCreationProperties.ExistingTableName as IFeatureClassName).ShapeType == esriGeometryType.esriGeometryPolyline)
                        rbLineEvent.Checked = true;
                    else
                        rbPointEvent.Checked = true;
                }
                else if (EventCreationProperties.EventSource == EventSource.ImportSchema && EventCreationProperties.SchemaTableName as IFeatureClassName != null)
                {
                    if ((EventCreationProperties.SchemaTableName as IFeatureClassName).ShapeType == esriGeometryType.esriGeometryPolyline)
                        rbLineEvent.Checked = true;
                    else
                        rbPointEvent.Checked = true;
                }

                chkCreateLocErrorField.Enabled = true;
            }
            else if (IsNewEvent == false)
            {
                // An existing event's geometry and location-error choice are fixed, so the radio
                // buttons follow the event and all three controls are disabled.
                if (ResultedEvent.IsPointEvent)
                    rbPointEvent.Checked = true;
                else
                    rbLineEvent.Checked = true;

                rbPointEvent.Enabled = false;
                rbLineEvent.Enabled = false;
                chkCreateLocErrorField.Enabled = false;

                // Fields are loaded only when none were supplied before; otherwise the existing
                // set is reused.
                if (EventFields == null)
                {
                    // GetEventFeatureClass must return a feature class here, since its Fields are
                    // read at once.
                    IFeatureClass fc = Core.Utils.DynamicFeatureClass
                                .GetEventFeatureClass(Lrs, ParentNetwork, ResultedEvent, ResultedEvent.Name);

                    EventFields = fc.Fields;

                    ESRI.ArcGIS.Geodatabase.IField creatorField;
                    ESRI.ArcGIS.Geodatabase.IField dateCreatedField;
                    ESRI.ArcGIS.Geodatabase.IField editorField;
                    ESRI.ArcGIS.Geodatabase.IField dateEditedField;
                    bool bgeodatabaseSupportsVersioning;
                    bool bGeoDatabaseSupportsEditorTracking;
                    (fc as IDataset).GetEditorTrackingInfo(out bGeoDatabaseSupportsEditorTracking, out creatorField, out dateCreatedField, out editorField, out dateEditedField, out bgeodatabaseSupportsVersioning);
                    if (bGeoDatabaseSupportsEditorTracking == true)
                    {
                        IFields UpdatedFields = new FieldsClass();
                        IFieldsEdit UpdatedFieldsEdit = (IFieldsEdit)UpdatedFields;

                        for (int i = 0; i < fc.Fields.FieldCount; i++)
                        {
                            IField field = fc.Fields.get_Field(i);
                            if ((creatorField != null) && (creatorField.Name == field.Name))
                                continue;
                            else if ((dateCreatedField != null) && (dateCreatedField.Name == field.Name))
                                continue;
                            else if ((editorField != null) && (editorField.Name == field.Name))
                                continue;
                            else if ((dateEditedField != null) && (dateEditedField.Name == field.Name))
                                continue;
                            else
                                UpdatedFieldsEdit.AddField(field.Clone());
                        }
                        EventFields = UpdatedFields;
                    }
                }

                // Builds the grid from the loaded fields; its finally block clears _initializing,
                // so the check-box changes that follow run with the flag false.
                PopulateFields(EventFields);
                // Setting spanning after the grid exists lets its handler add the To Route Id and
                // To Route Name rows when needed; the box is set only when the network also
                // supports lines.
                chkEventsSpanRoutes.Checked = (ResultedEvent.CanSpanRoutes && _parentNetwork.SupportsLines);
                chkEventsSpanRoutes.Visible = ParentNetwork.SupportsLines && rbLineEvent.Checked;
                
                // May raise chkStoreRouteName_CheckedChanged; when the event itself stores route
                // names the builders have already added those rows, and the row-count guard in
                // updateGridForRouteName finds them.
                chkStoreRouteName.Checked = ResultedEvent.SupportsRouteName && ParentNetwork.SupportsRouteName;        
            }
            
            _initializing = false;
        }

        /// <summary>
        /// lineEvent radio button changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void rbLineEvent_CheckedChanged(object sender, EventArgs e)
        {
            // Acts only for new events, since an existing event's geometry is fixed. It fires once
            // per switch between the two buttons, because only the line button has a handler and
            // its state changes either way.
            if (IsNewEvent && ResultedEvent != null)
            {
                // IsPointEvent must be updated before populateDataGrid, because GetFieldsForEvent
                // picks the point or line builder from it. The location-error and spanning options
                // are reset because the grid is rebuilt from scratch.
                ResultedEvent.IsPointEvent = !rbLineEvent.Checked;
                chkCreateLocErrorField.Checked = false;

                if (ParentNetwork.SupportsLines)
                {
                    chkEventsSpanRoutes.Checked = false;
                    chkEventsSpanRoutes.Visible = rbLineEvent.Checked;
                }
                populateDataGrid();
            }
        }

        /// <summary>
        /// Returns a list of fields required to create an external event - based on whether the event is point or line
        /// </summary>
        /// <returns></returns>
        private List<FieldDefinition> GetFieldsForEvent()
        {
            // Dispatches on the event's current IsPointEvent flag rather than on the radio
            // buttons.
            if ( ResultedEvent.IsPointEvent) return GetPointEventFields();
            return GetLineEventFields();
        }

        /// <summary>
        /// Returns a list of fields required to create an external point event
        /// </summary>
        /// <returns></returns>
        private List<FieldDefinition> GetPointEventFields()
        {
            // Rows come in a fixed order that the index-based handlers depend on: Event Id 0,
            // Route Id 1, Measure 2, From Date 3, To Date 4, then Route Name when route names are
            // stored and Location Error when the event is local. Each definition gets candidate
            // names (a single default when fields is null, otherwise table fields filtered by type
            // and length) and a preselected name.
            IFields fields = EventFields;
            List<FieldDefinition> list = new List<FieldDefinition>();

            // Create point event result - event Id field definition 
            var fieldDefinition = new FieldDefinition
            {
                FieldLabel = EventIdLabel,
                Description = string.Format(Properties.Resources.TextGreaterEqualNumber, 32)
            };

            var validTypes = new List<esriFieldType> {
                esriFieldType.esriFieldTypeGUID,
                esriFieldType.esriFieldTypeString
                };

            // The saved name, or EventId when none is saved; it is the only candidate without a
            // table and the selection for existing events.
            string initialValue = string.IsNullOrEmpty(ResultedEvent.EventIdFieldName) ? "EventId" : ResultedEvent.EventIdFieldName;
            // The && binds tighter than ||: existing events and external sources get no minimum,
            // other new events need 32 characters. For example, a new event from an imported
            // schema passes 32, an existing event passes 0.
            int minLength = !IsNewEvent || EventCreationProperties != null && (EventCreationProperties.EventSource == EventSource.ExternalEvent ) ? 0 : 32;
            fieldDefinition.MappingFields = fields == null ?  new List<string> { initialValue } : FieldNamesSelector.PopulateFieldsList(fields, validTypes, false, false, minLength);
                     
            // The selection rule used for every row: with a table and no saved name,
            // ComboBoxHelper.SelectValue is given the conventional names to look for among the
            // candidates; otherwise a new event takes the first candidate and an existing event
            // keeps its saved name.
            fieldDefinition.MappedField = (fields != null && string.IsNullOrEmpty(ResultedEvent.EventIdFieldName) ?
                ComboBoxHelper.SelectValue(fieldDefinition.MappingFields, new[] { "EventId", "Event_Id" }) :
                (IsNewEvent ? fieldDefinition.MappingFields.FirstOrDefault() : initialValue));

            list.Add(fieldDefinition);


            // Create point event result - route Id field definition
            fieldDefinition = new FieldDefinition {FieldLabel = RouteIdLabel};

            // The network's persisted route id field sets the description, the candidate type and
            // the minimum length for the route id mapping.
            var routeField = NetworkFeatureClass.Fields.GetField(ParentNetwork.PersistedFeatureClassRouteIdFieldName);

            // GUID route ids apply only to existing events in an enterprise geodatabase whose
            // network route id field is a GUID; then only GUID fields are offered. Otherwise
            // string fields are offered, at least as long as the network field for new events (for
            // example 50 characters when that field is 50 long) and of any length for existing
            // events.
            fieldDefinition.Description = ProductEnvironment.GetProductType() == ProductType.EnterpriseGeodatabase && routeField.Type == esriFieldType.esriFieldTypeGUID && !IsNewEvent ? Properties.Resources.Guid : Properties.Resources.Text;
            initialValue = string.IsNullOrEmpty(ResultedEvent.RouteIdFieldName) ? "RouteId" : ResultedEvent.RouteIdFieldName;
            minLength = !IsNewEvent ? 0 : routeField.Length;

            if (fields != null)
            {
                if (ProductEnvironment.GetProductType() == ProductType.EnterpriseGeodatabase && routeField.Type == esriFieldType.esriFieldTypeGUID && !IsNewEvent)
                    fieldDefinition.MappingFields = FieldNamesSelector.PopulateGuidOnlyFieldsList(fields, false, false);
                else
                    fieldDefinition.MappingFields = FieldNamesSelector.PopulateStringFieldsList(fields, false, false, minLength);
            }
            else
            {
                fieldDefinition.MappingFields = new List<string> { initialValue };
            }

            fieldDefinition.MappedField = (fields != null && string.IsNullOrEmpty(ResultedEvent.RouteIdFieldName) ?
                ComboBoxHelper.SelectValue(fieldDefinition.MappingFields, new[] { "RouteId", "Route_Id" }) :
                (IsNewEvent ? fieldDefinition.MappingFields.FirstOrDefault() : initialValue));

            list.Add(fieldDefinition);

            // Create event result - measure field definition 
            fieldDefinition = new FieldDefinition
            {
                FieldLabel = MeasureLabel,
                Description = Properties.Resources.Double
            };

            // The point measure is stored in FromMeasureFieldName, which is why ValidateControl
            // maps the Measure label to that property; only Double fields are candidates.
            initialValue = string.IsNullOrEmpty(ResultedEvent.FromMeasureFieldName) ? "Measure" : ResultedEvent.FromMeasureFieldName;
            validTypes = new List<esriFieldType> { esriFieldType.esriFieldTypeDouble };

            fieldDefinition.MappingFields = fields == null ?  new List<string> { initialValue } : FieldNamesSelector.PopulateFieldsList(fields, validTypes, false, false);

            fieldDefinition.MappedField = (fields != null && string.IsNullOrEmpty(ResultedEvent.FromMeasureFieldName) ?
                ComboBoxHelper.SelectValue(fieldDefinition.MappingFields, new[] { "Measure" }) :
                (IsNewEvent ? fieldDefinition.MappingFields.FirstOrDefault() : initialValue));

            list.Add(fieldDefinition);

            // Create event result - from date field definition 
            fieldDefinition = new FieldDefinition
            {
                FieldLabel = FromDateLabel,
                Description = Properties.Resources.DateTime
            };

            initialValue = string.IsNullOrEmpty(ResultedEvent.FromDateFieldName) ? "FromDate" : ResultedEvent.FromDateFieldName;

            fieldDefinition.MappingFields = fields == null ?  new List<string> { initialValue } : FieldNamesSelector.PopulateDateFieldsList(fields, !ResultedEvent.IsLocal, false);
            
            fieldDefinition.MappedField = (fields != null && string.IsNullOrEmpty(ResultedEvent.FromDateFieldName) ?
                ComboBoxHelper.SelectValue(fieldDefinition.MappingFields, new[] { "FromDate", "From_Date" }) :
                (IsNewEvent ? fieldDefinition.MappingFields.FirstOrDefault() : initialValue));

            list.Add(fieldDefinition);
            
            // Create point event result - to date field definition
            fieldDefinition = new FieldDefinition
            {
                FieldLabel = ToDateLabel,
                Description = Properties.Resources.DateTime
            };

            initialValue = string.IsNullOrEmpty(ResultedEvent.ToDateFieldName) ? "ToDate" : ResultedEvent.ToDateFieldName;

            fieldDefinition.MappingFields = fields == null ?  new List<string> { initialValue } : FieldNamesSelector.PopulateDateFieldsList(fields, !ResultedEvent.IsLocal, false);

            // To Date preselection also recognises retired-date names when no saved name exists.
            fieldDefinition.MappedField = (fields != null && string.IsNullOrEmpty(ResultedEvent.ToDateFieldName) ?
                ComboBoxHelper.SelectValue(fieldDefinition.MappingFields, new[] { "ToDate", "To_Date", "RetiredDate", "Retired_Date", "Retired" }) :
                (IsNewEvent? fieldDefinition.MappingFields.FirstOrDefault() : initialValue));

            list.Add(fieldDefinition);
            
            // Route Name is added when the network supports route names and either the check box
            // or the event asks for them; its candidates are string fields of at least 38
            // characters.
            if (CanStoreRouteName)
            {
                // Create point event result - route Name field definition 
                fieldDefinition = new FieldDefinition
                {
                    FieldLabel = RouteNameLabel,
                    Description = string.Format(Properties.Resources.TextGreaterEqualNumber, _minRouteNameFieldLength)
                };

                // Unlike the other rows, the saved route name is used only when the event reports
                // SupportsRouteName, not merely when a name is set.
                initialValue = !ResultedEvent.SupportsRouteName ? "RouteName" : ResultedEvent.RouteNameFieldName;

                fieldDefinition.MappingFields = fields == null ?  new List<string> { initialValue } : FieldNamesSelector.PopulateStringFieldsList(fields, false, false, _minRouteNameFieldLength);
     
                fieldDefinition.MappedField = (fields != null && !ResultedEvent.SupportsRouteName  ?
                    ComboBoxHelper.SelectValue(fieldDefinition.MappingFields, new[] { "RouteName", "Route_Name" }) :
                    (IsNewEvent ? fieldDefinition.MappingFields.FirstOrDefault() : initialValue));

                list.Add(fieldDefinition);
            }
                      
            // Location Error exists only for local events, making it the last row of a local
            // event's grid, which the location-error handler and the row-insertion code rely on.
            // Its string candidates use the 38-character route-name minimum.
            if (ResultedEvent.IsLocal)
            {
                // Create point event result  - Loc error field definition
                fieldDefinition = new FieldDefinition
                {
                    FieldLabel = LocErrorLabel,
                    Description = string.Format(Properties.Resources.TextGreaterEqualNumber, 50)
                };

                initialValue = string.IsNullOrEmpty(ResultedEvent.LocErrorFieldName) ? "LocError" : ResultedEvent.LocErrorFieldName;

                fieldDefinition.MappingFields = fields == null ? new List<string> { initialValue } : FieldNamesSelector.PopulateStringFieldsList(fields, false, false, _minRouteNameFieldLength);

                fieldDefinition.MappedField = (fields != null && string.IsNullOrEmpty(ResultedEvent.LocErrorFieldName) ?
                    ComboBoxHelper.SelectValue(fieldDefinition.MappingFields, new[] { "LocError", "Loc_Error", "LocationError", "Location_Error" }) :
                    (IsNewEvent ? fieldDefinition.MappingFields.FirstOrDefault() : initialValue));

                list.Add(fieldDefinition);
            }
            return list;
        } // GetPointEventFields

        /// <summary>
        /// Returns a list of fields required to create an external line event
        /// </summary>
        /// <returns></returns>
        private List<FieldDefinition> GetLineEventFields()
        {
            // Row order: Event Id 0, Route Id (From Route Id when spanning) 1, From Measure 2, To
            // Route Id 3 when the event spans routes, then To Measure, From Date, To Date, From or
            // plain Route Name and To Route Name when stored, and Location Error last for local
            // events. A local spanning event that stores route names has 10 rows, the count the
            // handlers' guards test.
            IFields fields = EventFields;
            List<FieldDefinition> list = new List<FieldDefinition>();

            // Create line event result - event Id field definition 
            var fieldDefinition = new FieldDefinition
            {
                FieldLabel = EventIdLabel,
                Description = string.Format(Properties.Resources.TextGreaterEqualNumber, 32)
            };

            var validTypes = new List<esriFieldType> {
                esriFieldType.esriFieldTypeGUID,
                esriFieldType.esriFieldTypeString
                };

            // Unlike the point builder, a new event always starts from the default names here,
            // ignoring any names already saved on the event.
            string initialValue = string.IsNullOrEmpty(ResultedEvent.EventIdFieldName) || IsNewEvent ? "EventId" : ResultedEvent.EventIdFieldName;
            // An external source or an existing non-local event needs no minimum; all other cases,
            // existing local events included, need 32 characters.
            int minLength = (EventCreationProperties != null && (EventCreationProperties.EventSource == EventSource.ExternalEvent )) || (!IsNewEvent && !ResultedEvent.IsLocal) ? 0 : 32;
            fieldDefinition.MappingFields = fields == null ? new List<string> { initialValue } : FieldNamesSelector.PopulateFieldsList(fields, validTypes, false, false, minLength);

            fieldDefinition.MappedField = (fields != null && string.IsNullOrEmpty(ResultedEvent.EventIdFieldName) ?
                ComboBoxHelper.SelectValue(fieldDefinition.MappingFields, new[] { "EventId", "Event_Id" }) :
                (IsNewEvent ? fieldDefinition.MappingFields.FirstOrDefault() : initialValue));

            list.Add(fieldDefinition);

            //Create line event result - Route Id field      
            fieldDefinition = new FieldDefinition
            {
                FieldLabel = ResultedEvent.CanSpanRoutes && _parentNetwork.SupportsLines ? FromRouteIdLabel : RouteIdLabel,
                Description = Properties.Resources.Text
            };

            initialValue = string.IsNullOrEmpty(ResultedEvent.RouteIdFieldName) || IsNewEvent ? "RouteId" : ResultedEvent.RouteIdFieldName;
            var routeField = NetworkFeatureClass.Fields.GetField(ParentNetwork.PersistedFeatureClassRouteIdFieldName);
      
            minLength = !IsNewEvent ? 0 : routeField.Length;

            // Route id candidates here are always string fields, with the network route id length
            // as the minimum for new events and no minimum for existing ones.
            fieldDefinition.MappingFields = fields == null ? new List<string> { initialValue } : FieldNamesSelector.PopulateStringFieldsList(fields, false, false, minLength);

            fieldDefinition.MappedField = (fields != null && string.IsNullOrEmpty(ResultedEvent.RouteIdFieldName) ?
                ComboBoxHelper.SelectValue(fieldDefinition.MappingFields, new[] { "RouteId", "Route_Id" }) :
                (IsNewEvent ? fieldDefinition.MappingFields.FirstOrDefault() : initialValue));

            list.Add(fieldDefinition);

            // Create line event result - from measure field definition 
            fieldDefinition = new FieldDefinition
            {
                FieldLabel = FromMeasureLabel,
                Description = Properties.Resources.Double
            };

            initialValue = string.IsNullOrEmpty(ResultedEvent.FromMeasureFieldName) || IsNewEvent ? "FromMeasure" : ResultedEvent.FromMeasureFieldName;

            validTypes = new List<esriFieldType> { esriFieldType.esriFieldTypeDouble };

            fieldDefinition.MappingFields = fields == null ? new List<string> { initialValue } : FieldNamesSelector.PopulateFieldsList(fields, validTypes, false, false);

            // Preselection looks for the name Measure for the from measure.
            fieldDefinition.MappedField = (fields != null && string.IsNullOrEmpty(ResultedEvent.FromMeasureFieldName) ?
                ComboBoxHelper.SelectValue(fieldDefinition.MappingFields, new[] { "Measure" }) :
               (IsNewEvent ? fieldDefinition.MappingFields.FirstOrDefault() : initialValue));

            list.Add(fieldDefinition);

            // The To Route Id row is built here only when the event already spans routes on a
            // line-capable network; otherwise the spanning handler inserts it at the same index 3.
            if (ResultedEvent.CanSpanRoutes && _parentNetwork.SupportsLines)
            {
                // Create line event result - to Route Id field if event spans routes
                fieldDefinition = new FieldDefinition
                {
                    FieldLabel = ToRouteIdLabel,
                    Description = Properties.Resources.Text
                };

                // The to-route default is also RouteId, so with no table both route rows start
                // with that name, which ValidateControl rejects as a duplicate until one is
                // changed.
                initialValue = string.IsNullOrEmpty(ResultedEvent.ToRouteIdFieldName) || IsNewEvent ? "RouteId" : ResultedEvent.ToRouteIdFieldName;
                minLength = !IsNewEvent ? 0 : routeField.Length;

                fieldDefinition.MappingFields = fields == null ? new List<string> { initialValue } : FieldNamesSelector.PopulateStringFieldsList(fields, false, false, minLength);

                fieldDefinition.MappedField = (fields != null && string.IsNullOrEmpty(ResultedEvent.ToRouteIdFieldName)
                    ? ComboBoxHelper.SelectValue(fieldDefinition.MappingFields, new[] { "ToRouteId", "To_Route_Id", "To_RouteId" })
                    : (IsNewEvent ? fieldDefinition.MappingFields.FirstOrDefault() : initialValue));

                list.Add(fieldDefinition);
            }

            //  Create line event result - to measure field definition 
            fieldDefinition = new FieldDefinition
            {
                FieldLabel = ToMeasureLabel,
                Description = Properties.Resources.Double
            };

            initialValue = string.IsNullOrEmpty(ResultedEvent.ToMeasureFieldName) ||  IsNewEvent ? "ToMeasure" : ResultedEvent.ToMeasureFieldName;

            // To Measure reuses the Double-only type list set for the from measure.
            fieldDefinition.MappingFields = fields == null ? new List<string> { initialValue } : FieldNamesSelector.PopulateFieldsList(fields, validTypes, false, false);

            fieldDefinition.MappedField = (fields != null && string.IsNullOrEmpty(ResultedEvent.ToMeasureFieldName) ?
                ComboBoxHelper.SelectValue(fieldDefinition.MappingFields, new[] { "ToMeasure", "To_", "To" }) :
                (IsNewEvent ? fieldDefinition.MappingFields.FirstOrDefault() : initialValue));

            list.Add(fieldDefinition);

            //  Create line event result - from date field definition 
            fieldDefinition = new FieldDefinition
            {
                FieldLabel = FromDateLabel,
                Description = Properties.Resources.DateTime
            };

            initialValue = string.IsNullOrEmpty(ResultedEvent.FromDateFieldName) || IsNewEvent ? "FromDate" : ResultedEvent.FromDateFieldName;

            fieldDefinition.MappingFields = fields == null ? new List<string> { initialValue } : FieldNamesSelector.PopulateDateFieldsList(fields, !ResultedEvent.IsLocal, false);

            fieldDefinition.MappedField = (fields != null && string.IsNullOrEmpty(ResultedEvent.FromDateFieldName) ?
                ComboBoxHelper.SelectValue(fieldDefinition.MappingFields, new[] { "FromDate", "From_Date" }) :
                (IsNewEvent ? fieldDefinition.MappingFields.FirstOrDefault() : initialValue)); 

            list.Add(fieldDefinition);

            // Create line event result - to date field definition 
            fieldDefinition = new FieldDefinition
            {
                FieldLabel = ToDateLabel,
                Description = Properties.Resources.DateTime
            };

            initialValue = string.IsNullOrEmpty(ResultedEvent.ToDateFieldName) || IsNewEvent ? "ToDate" : ResultedEvent.ToDateFieldName;

            fieldDefinition.MappingFields = fields == null ? new List<string> { initialValue } : FieldNamesSelector.PopulateDateFieldsList(fields, !ResultedEvent.IsLocal, false);

            fieldDefinition.MappedField = (fields != null && string.IsNullOrEmpty(ResultedEvent.ToDateFieldName) ?
                ComboBoxHelper.SelectValue(fieldDefinition.MappingFields, new[] { "ToDate", "To_Date", "RetiredDate", "Retired_Date", "Retired" }) :
                (IsNewEvent ? fieldDefinition.MappingFields.FirstOrDefault() : initialValue)); 

            list.Add(fieldDefinition);

            if (CanStoreRouteName)
            {
                // Create line event result - route Name field definition 
                fieldDefinition = new FieldDefinition
                {
                    FieldLabel = ResultedEvent.CanSpanRoutes && ParentNetwork.SupportsLines ? FromRouteNameLabel : RouteNameLabel,
                    Description = string.Format(Properties.Resources.TextGreaterEqualNumber, _minRouteNameFieldLength)
                };

                initialValue = !ResultedEvent.SupportsRouteName || IsNewEvent ? "RouteName" : ResultedEvent.RouteNameFieldName;

                fieldDefinition.MappingFields = fields == null ? new List<string> { initialValue } : FieldNamesSelector.PopulateStringFieldsList(fields, false, false, _minRouteNameFieldLength);

                fieldDefinition.MappedField = (fields != null && !ResultedEvent.SupportsRouteName ?
                    ComboBoxHelper.SelectValue(fieldDefinition.MappingFields, new[] { "RouteName", "Route_Name" }) :
                    (IsNewEvent ? fieldDefinition.MappingFields.FirstOrDefault() : initialValue));

                list.Add(fieldDefinition);

                if (CanSpanRoutes)
                {
                    // Create line event result - to route name field definition - if event spans routes
                    fieldDefinition = new FieldDefinition
                    {
                        FieldLabel = ToRouteNameLabel,
                        Description = string.Format(Properties.Resources.TextGreaterEqualNumber, _minRouteNameFieldLength)
                    };

                    initialValue = !ResultedEvent.SupportsRouteName || IsNewEvent ? "RouteName" : ResultedEvent.ToRouteNameFieldName;

                    fieldDefinition.MappingFields = fields == null ? new List<string> { initialValue } : FieldNamesSelector.PopulateStringFieldsList(fields, false, false, _minRouteNameFieldLength);

                    fieldDefinition.MappedField = (fields != null && !ResultedEvent.SupportsRouteName ?
                        ComboBoxHelper.SelectValue(fieldDefinition.MappingFields, new[] { "ToRouteName", "To_Route_Name", "To_RouteName" }) :
                        (IsNewEvent ? fieldDefinition.MappingFields.FirstOrDefault() : initialValue));

                    list.Add(fieldDefinition);
                }
            }
            
            if (ResultedEvent.IsLocal)
            {
                // Create line event result  - Loc error field definition
                fieldDefinition = new FieldDefinition
                {
                    FieldLabel = LocErrorLabel,
                    Description = string.Format(Properties.Resources.TextGreaterEqualNumber, 50)
                };

                // For new events the name is always the default LocError; existing events keep the
                // saved name when one is set.
                initialValue = string.IsNullOrEmpty(ResultedEvent.LocErrorFieldName) || IsNewEvent ? "LocError" : ResultedEvent.LocErrorFieldName;

                fieldDefinition.MappingFields = fields == null ? new List<string> { initialValue } : FieldNamesSelector.PopulateStringFieldsList(fields, false, false, _minRouteNameFieldLength);

                fieldDefinition.MappedField = (fields != null && string.IsNullOrEmpty(ResultedEvent.LocErrorFieldName) ?
                    ComboBoxHelper.SelectValue(fieldDefinition.MappingFields, new[] { "LocError", "Loc_Error", "LocationError", "Location_Error" }) :
                    (IsNewEvent ? fieldDefinition.MappingFields.FirstOrDefault() : initialValue));

                list.Add(fieldDefinition);
            }

            return list;
        }// GetLineEventFields

        /// <summary>
        /// Add location field to output event feature class. 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void chkCreateLocErrorField_CheckedChanged(object sender, EventArgs e)
        {
            // Only new events created from an existing source can add a location-error column.
            if (!IsNewEvent || EventCreationProperties == null || EventCreationProperties.EventSource == EventSource.None)
                return;

            // make sure we can edit the output file path in write/edit mode
            if (chkCreateLocErrorField.Checked && (CanGetSchemaLock == false))
            {
                MessageBox.Show(Properties.Resources.CantGetSchemaLock, Properties.Resources.ALRS);
                chkCreateLocErrorField.Checked = false;
                return;
            }

            // Works on the last grid row and the last definition, which are the location-error
            // entry for local events. Checking puts a text cell named LocError so a new column
            // name can be typed; unchecking rebuilds the combo cell from that definition's
            // candidates and preselection, as populateDataGrid does.
            int lastRow = dgvFields.Rows.Count - 1;
            FieldDefinition fieldDefinition = _eventFieldDefinitions.Last();
            if (chkCreateLocErrorField.Checked)
            {
                dgvFields[1, lastRow] = new DataGridViewTextBoxCell();
                dgvFields[1, lastRow].Value = "LocError";
            }
            else
            {
                dgvFields[1, lastRow] = new DataGridViewComboBoxCell();
                var comboBox = dgvFields[1, lastRow] as DataGridViewComboBoxCell;
                if (comboBox != null)
                {
                    comboBox.DataSource = fieldDefinition.MappingFields;
                    if (comboBox.Items.Count > 0)
                    {
                        if (string.IsNullOrEmpty(fieldDefinition.MappedField))
                            comboBox.Value = comboBox.Items[0];
                        else
                        {
                            try
                            {
                                string value = fieldDefinition.MappingFields.Find(obj => obj.Equals(fieldDefinition.MappedField, StringComparison.OrdinalIgnoreCase));
                                comboBox.Value = value;
                            }
                            catch
                            {}
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Determine how an event will be displayed. If spanning multiple routes - two Route Id's will be used to display event (from and to).
        /// Other wise - only one route Id field is necessary.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void chkEventsSpanRoutes_CheckedChanged(object sender, EventArgs e)
        {
            if (chkEventsSpanRoutes.Checked)
                updateGridForEventsSpanningRoutes();
            else
            {
                // Unchecking undoes updateGridForEventsSpanningRoutes by position. With route
                // names stored, row 7 is From Route Name and row 8 To Route Name in a local 10-row
                // grid; row 8 goes first, so index 3 (To Route Id) is still correct when it is
                // removed next. The Count > 1 check skips an empty grid.
                if (dgvFields.Rows.Count > 1)
                {
                    if (CanStoreRouteName)
                    {
                        dgvFields.Rows[7].Cells[0].Value = RouteNameLabel;
                        // For a new event typed from scratch, the relabelled rows get their plain
                        // default names back in place of FromRouteName and FromRouteId.
                        if (IsNewEvent && EventCreationProperties != null && EventCreationProperties.EventSource == EventSource.None)
                            dgvFields.Rows[7].Cells[1].Value = "RouteName";
                        dgvFields.Rows.RemoveAt(8);
                    }
          
                    dgvFields.Rows[1].Cells[0].Value = RouteIdLabel;
                    if (IsNewEvent && EventCreationProperties != null && EventCreationProperties.EventSource == EventSource.None)
                        dgvFields.Rows[1].Cells[1].Value = "RouteId";

                    dgvFields.Rows.RemoveAt(3);
                }
            }
        }

        /// <summary>
        /// Determine whether an event should store both the routeId and route name of the routes it spans.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void chkStoreRouteName_CheckedChanged(object sender, EventArgs e)
        {
            if (chkStoreRouteName.Checked)
                updateGridForRouteName();
            else
            {
                // Unchecking removes the route-name rows by fixed index. For a spanning line event
                // they are rows 7 and 8, with 8 removed first; for a non-spanning line event row
                // 6, after Event Id, Route Id, From Measure, To Measure, From Date and To Date;
                // for a point event row 5.
                if (dgvFields.Rows.Count > 1)
                {
                    int routeNameRowIndex;
                    if (CanSpanRoutes) 
                    {
                        routeNameRowIndex = rbLineEvent.Checked ? 7 : 6;
                        dgvFields.Rows.RemoveAt(routeNameRowIndex + 1);
                    }
                    else
                        routeNameRowIndex = rbLineEvent.Checked ? 6 : 5;
                    
                    dgvFields.Rows.RemoveAt(routeNameRowIndex);
                }
            }
        }

        /// <summary>
        ///  Insert extra row to store the second route for line events that span routes
        /// </summary>
        private void updateGridForEventsSpanningRoutes()
        {
            // Returns when the row count already includes the spanning rows: 8 for a local line
            // event without route names (7 base rows plus To Route Id), 7 when not local, and 10
            // or 9 when route names are stored, since From and To Route Name are then counted as
            // well.
            if (!CanStoreRouteName && ((ResultedEvent.IsLocal && dgvFields.RowCount == 8) || (!ResultedEvent.IsLocal && dgvFields.RowCount == 7)) ||
                CanStoreRouteName && ((ResultedEvent.IsLocal && dgvFields.RowCount == 10) || (!ResultedEvent.IsLocal && dgvFields.RowCount == 9)))
                return;
               
            // The new To Route Id row is a clone of the route id row at index 1, inserted at 3
            // just after From Measure; its label and the route id description are set on the
            // clone.
            DataGridViewRow newRouteIdRow = (DataGridViewRow)dgvFields.Rows[1].Clone();
            newRouteIdRow.Cells[0].Value = ToRouteIdLabel;
            newRouteIdRow.Cells[2].Value = dgvFields.Rows[1].Cells[2].Value;
            dgvFields.Rows.Insert(3, newRouteIdRow);

            dgvFields[0, 3].Style.BackColor = Color.LightGray;
            dgvFields[2, 3].Style.BackColor = Color.LightGray;

            dgvFields.Rows[1].Cells[0].Value = FromRouteIdLabel;

            // Text cells named FromRouteId and ToRouteId are used for a new event typed from
            // scratch; EventCreationProperties is read here without a null check, so it must be
            // set for new events.
            if (IsNewEvent && EventCreationProperties.EventSource == EventSource.None)
            {
                dgvFields.Rows[1].Cells[1].Value = "FromRouteId";
                newRouteIdRow.Cells[1] = new DataGridViewTextBoxCell();
                newRouteIdRow.Cells[1].Value = "ToRouteId";
            }
            else
            {
                // Otherwise the new row gets a combo bound to the route id candidates of
                // definition 1, preselecting the name SelectValue returns, or the first candidate
                // when it returns null or empty.
                var comboBox = new DataGridViewComboBoxCell();
                newRouteIdRow.Cells[1] = comboBox;
                if (comboBox != null)
                {
                    comboBox.DataSource = _eventFieldDefinitions[1].MappingFields;
                    if (comboBox.Items.Count > 0)
                    {
                        string value = ComboBoxHelper.SelectValue(_eventFieldDefinitions[1].MappingFields, new[] { "ToRouteId", "To_Route_Id", "To_RouteId" });
                        if (string.IsNullOrEmpty(value))
                            comboBox.Value = comboBox.Items[0];
                        else
                        {
                            try
                            {
                                comboBox.Value = value;
                            }
                            catch
                            {}
                        }
                    }
                }
            }
  
            // When route names are stored, the route-name row is split into From and To as well.
            if (CanStoreRouteName) 
            {
                insertToRouteNameAndUpdateRouteName();
            }
        }
        
        /// <summary>
        ///  Insert extra row to store the route name of the second route for line events that span routes
        ///  Update the name of the route name field to "From route name"
        /// </summary>
        private void insertToRouteNameAndUpdateRouteName()
        {
            // Takes the second-to-last row as the route-name row, which holds when a
            // location-error row is last. For example, a local line grid of 9 rows with Route Name
            // at 7 and Location Error at 8 gets To Route Name at 8, moving Location Error to 9.
            int rowIndex = dgvFields.Rows.Count - 2;
            int newRouteNameRowIndex = rowIndex + 1;
            DataGridViewRow newRouteNameRow = (DataGridViewRow)dgvFields.Rows[rowIndex].Clone();
            newRouteNameRow.Cells[0].Value = ToRouteNameLabel;
            newRouteNameRow.Cells[2].Value = dgvFields.Rows[rowIndex].Cells[2].Value;
            dgvFields.Rows.Insert(newRouteNameRowIndex, newRouteNameRow);

            dgvFields[0, newRouteNameRowIndex].Style.BackColor = Color.LightGray;
            dgvFields[2, newRouteNameRowIndex].Style.BackColor = Color.LightGray;

            dgvFields.Rows[rowIndex].Cells[0].Value = FromRouteNameLabel;

            // Same cell choice as the route id split; the To Route Name combo is bound to the
            // route id candidates of definition 1 and looks for to-route-name names among them.
            if (IsNewEvent && EventCreationProperties.EventSource == EventSource.None)
            {
                dgvFields.Rows[rowIndex].Cells[1].Value = "FromRouteName";
                newRouteNameRow.Cells[1] = new DataGridViewTextBoxCell();
                newRouteNameRow.Cells[1].Value = "ToRouteName";
            }
            else
            {
                var comboBox = new DataGridViewComboBoxCell();
                newRouteNameRow.Cells[1] = comboBox;
                if (comboBox != null)
                {
                    comboBox.DataSource = _eventFieldDefinitions[1].MappingFields;
                    if (comboBox.Items.Count > 0)
                    {
                        string value = ComboBoxHelper.SelectValue(_eventFieldDefinitions[1].MappingFields, new[] { "ToRouteName", "To_Route_Name", "To_RouteName" });
                        if (string.IsNullOrEmpty(value))
                            comboBox.Value = comboBox.Items[0];
                        else
                        {
                            try
                            {
                                comboBox.Value = value;
                            }
                            catch
                            {}
                        }
                    }
                }
            }
        }

        bool CanSpanRoutes
        {
            // True on a line-capable network when either the check box is on or the event already
            // spans routes, so it can be true while the box is unchecked; the line builder, the
            // row handlers and ValidateControl's labels all use it.
            get { return ParentNetwork.SupportsLines && (chkEventsSpanRoutes.Checked || (ResultedEvent != null && ResultedEvent.CanSpanRoutes)); }
        }

        bool CanStoreRouteName
        {
            // True when the network supports route names and either the check box is on or the
            // event already stores them; it decides whether route-name rows are built, inserted
            // and validated.
            get { return ParentNetwork.SupportsRouteName && (chkStoreRouteName.Checked || (ResultedEvent != null && ResultedEvent.SupportsRouteName)); }
        }

        /// <summary>
        ///  Insert extra row to store the route name of a route for point events and line events in which the
        ///  event doesn't span routes
        /// </summary>
        private void updateGridForRouteName()
        {
            // Returns when the route-name rows already exist, judged by row count: a local point
            // event with a route name has 7 rows (5 base rows, Route Name, Location Error), 6 when
            // not local; a non-spanning line event has 8 or 7, a spanning one 10 or 9.
            if (rbLineEvent.Checked && (!CanSpanRoutes && ((ResultedEvent.IsLocal && dgvFields.RowCount == 8) || (!ResultedEvent.IsLocal && dgvFields.RowCount == 7)) ||
                CanSpanRoutes && ((ResultedEvent.IsLocal && dgvFields.RowCount == 10) || (!ResultedEvent.IsLocal && dgvFields.RowCount == 9)))
                ||
                rbPointEvent.Checked && ((ResultedEvent.IsLocal && dgvFields.RowCount == 7) || (!ResultedEvent.IsLocal && dgvFields.RowCount == 6)))
                return;

            // Inserted before the last row, which keeps Location Error last for a local event; in
            // a local point grid of 6 rows the new row lands at 5.
            int insertIndex = dgvFields.Rows.Count - 1;

            // The clone of the route id row supplies the cell layout; the label and the
            // 38-character description are set on the copy.
            DataGridViewRow newRouteNameRow = (DataGridViewRow)dgvFields.Rows[1].Clone();
            newRouteNameRow.Cells[0].Value = RouteNameLabel;
            newRouteNameRow.Cells[2].Value = string.Format(Properties.Resources.TextGreaterEqualNumber, _minRouteNameFieldLength);
            dgvFields.Rows.Insert(insertIndex, newRouteNameRow);

            dgvFields[0, insertIndex].Style.BackColor = Color.LightGray;
            dgvFields[2, insertIndex].Style.BackColor = Color.LightGray;

            if (IsNewEvent && EventCreationProperties.EventSource == EventSource.None)
            {
                newRouteNameRow.Cells[1] = new DataGridViewTextBoxCell();
                newRouteNameRow.Cells[1].Value = "RouteName";
            }
            else
            {
                var comboBox = new DataGridViewComboBoxCell();
                newRouteNameRow.Cells[1] = comboBox;
                if (comboBox != null)
                {
                    // Candidates come from the route id definition's string list, with route-name
                    // names looked for first.
                    comboBox.DataSource = _eventFieldDefinitions[1].MappingFields;
                    if (comboBox.Items.Count > 0)
                    {
                        string value = ComboBoxHelper.SelectValue(_eventFieldDefinitions[1].MappingFields, new[] { "RouteName", "Route_Name" });
                        if (string.IsNullOrEmpty(value))
                            comboBox.Value = comboBox.Items[0];
                        else
                        {
                            try
                            {
                                comboBox.Value = value;
                            }
                            catch
                            {}
                        }
                    }
                }
            }

            // if a line event that spans routes - route name to represent the from route name therefore name has to change and 
            // add a new row for to route name
            if (rbLineEvent.Checked && CanSpanRoutes)
                insertToRouteNameAndUpdateRouteName();
        }
        
        /// <summary>
        /// Validate inputs on the control.
        /// Package the interface properties into the resulted event.
        /// </summary>
        internal bool ValidateControl()
        {
            // save the current property values
            string currFromRouteIdField = ResultedEvent.RouteIdFieldName;
            // Together with the route id name saved on the line before, these old values are
            // compared at the end to warn when an existing event's route or measure fields
            // changed.
            string currFromMeasureField = ResultedEvent.FromMeasureFieldName;
            string currToMeasureField = ResultedEvent.ToMeasureFieldName;

            // Every name is cleared before reading the grid, so a field whose row is absent, or
            // whose cell is empty, ends up empty and fails the required checks below.
            ResultedEvent.EventIdFieldName = "";
            ResultedEvent.RouteIdFieldName = "";
            ResultedEvent.RouteNameFieldName = "";
            ResultedEvent.FromMeasureFieldName = "";
            ResultedEvent.ToMeasureFieldName = "";
            ResultedEvent.ToRouteIdFieldName = "";
            ResultedEvent.ToRouteNameFieldName = "";
            ResultedEvent.FromDateFieldName = "";
            ResultedEvent.ToDateFieldName = "";
            ResultedEvent.LocErrorFieldName = "";


            // The geometry is taken from the buttons, not from the event flag.
            ResultedEvent.IsPointEvent = rbPointEvent.Checked;

            //get all the settings
            foreach (DataGridViewRow row in dgvFields.Rows)
            {
                // Rows are identified by label. Route Id and From Route Id both write
                // RouteIdFieldName, Route Name and From Route Name both write RouteNameFieldName,
                // and Measure and From Measure both write FromMeasureFieldName, so either label of
                // a pair fills the same property.
                if (row.Cells[1].Value == null)
                    continue;
       
                if (row.Cells[0].Value.ToString() == EventIdLabel)
                    ResultedEvent.EventIdFieldName = row.Cells[1].Value.ToString();
                else if (row.Cells[0].Value.ToString() == RouteIdLabel)
                    ResultedEvent.RouteIdFieldName = row.Cells[1].Value.ToString();
                else if (row.Cells[0].Value.ToString() == RouteNameLabel)
                    ResultedEvent.RouteNameFieldName = row.Cells[1].Value.ToString();
                else if (row.Cells[0].Value.ToString() == MeasureLabel)
                    ResultedEvent.FromMeasureFieldName = row.Cells[1].Value.ToString();
                else if (row.Cells[0].Value.ToString() == FromDateLabel)
                    ResultedEvent.FromDateFieldName = row.Cells[1].Value.ToString();
                else if (row.Cells[0].Value.ToString() == ToDateLabel)
                    ResultedEvent.ToDateFieldName = row.Cells[1].Value.ToString();
                else if (row.Cells[0].Value.ToString() == LocErrorLabel)
                    ResultedEvent.LocErrorFieldName = row.Cells[1].Value.ToString();
                else if (row.Cells[0].Value.ToString() == FromRouteIdLabel)
                    ResultedEvent.RouteIdFieldName = row.Cells[1].Value.ToString();
                else if (row.Cells[0].Value.ToString() == ToRouteIdLabel)
                    ResultedEvent.ToRouteIdFieldName = row.Cells[1].Value.ToString();
                else if (row.Cells[0].Value.ToString() == FromRouteNameLabel)
                    ResultedEvent.RouteNameFieldName = row.Cells[1].Value.ToString();
                else if (row.Cells[0].Value.ToString() == ToRouteNameLabel)
                    ResultedEvent.ToRouteNameFieldName = row.Cells[1].Value.ToString();
                else if (row.Cells[0].Value.ToString() == FromMeasureLabel)
                    ResultedEvent.FromMeasureFieldName = row.Cells[1].Value.ToString();
                else if (row.Cells[0].Value.ToString() == ToMeasureLabel)
                    ResultedEvent.ToMeasureFieldName = row.Cells[1].Value.ToString();
            }

            // Required checks run in a fixed order and stop at the first missing value with a
            // warning that names it.
            if (string.IsNullOrEmpty(ResultedEvent.EventIdFieldName))
            {
                MessageBox.Show(string.Format(Properties.Resources.SelectFieldForValue, EventIdLabel), Properties.Resources.FieldSelection, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }

            if (string.IsNullOrEmpty(ResultedEvent.RouteIdFieldName))
            {
                MessageBox.Show(string.Format(Properties.Resources.SelectFieldForValue, RouteIdLabel), Properties.Resources.FieldSelection, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }

           // For existing events the chosen route id column must be at least as long as the
           // network's route id field; for example a 30-character column against a 50-character
           // network field is rejected.
           if (IsNewEvent == false && EventFields != null)
           {
               var routeField = NetworkFeatureClass.Fields.GetField(ParentNetwork.PersistedFeatureClassRouteIdFieldName);
               int routeIdLength = EventFields.GetField(ResultedEvent.RouteIdFieldName).Length;
               if (routeIdLength < routeField.Length)
               {
                   MessageBox.Show(string.Format(Properties.Resources.MinRequiredNetworkFieldLegnthValue, Core.Properties.Resources.RouteID, routeField.Length), Properties.Resources.FieldSelection, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                   return false;
               }
           }

            if (CanStoreRouteName)
            {
                if (string.IsNullOrEmpty(ResultedEvent.RouteNameFieldName))
                {
                    MessageBox.Show(string.Format(Properties.Resources.SelectFieldForValue, CanSpanRoutes ? FromRouteNameLabel : RouteNameLabel), Properties.Resources.FieldSelection, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }

                // For existing events the route-name column must hold at least 38 characters.
                if (IsNewEvent == false && EventFields != null && EventFields.GetField(ResultedEvent.RouteNameFieldName).Length < _minRouteNameFieldLength)
                {
                    MessageBox.Show(string.Format(Properties.Resources.MinRequiredFieldLegnthValue, CanSpanRoutes ? FromRouteNameLabel : RouteNameLabel, _minRouteNameFieldLength), Properties.Resources.FieldSelection, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
            }

           if (string.IsNullOrEmpty(ResultedEvent.FromMeasureFieldName))
           {
               MessageBox.Show(string.Format(Properties.Resources.SelectFieldForValue, FromMeasureLabel), Properties.Resources.FieldSelection, MessageBoxButtons.OK, MessageBoxIcon.Warning);
               return false;
           }

            // Dates and the location-error field are required only for local events; external
            // events may leave them empty.
            if (string.IsNullOrEmpty(ResultedEvent.FromDateFieldName) && ResultedEvent.IsLocal)
            {
                MessageBox.Show(string.Format(Properties.Resources.SelectFieldForValue, FromDateLabel), Properties.Resources.FieldSelection, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }

            if (string.IsNullOrEmpty(ResultedEvent.ToDateFieldName) && ResultedEvent.IsLocal)
            {
                MessageBox.Show(string.Format(Properties.Resources.SelectFieldForValue, ToDateLabel), Properties.Resources.FieldSelection, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }

            if (string.IsNullOrEmpty(ResultedEvent.LocErrorFieldName) && ResultedEvent.IsLocal)
            {
                MessageBox.Show(string.Format(Properties.Resources.SelectFieldForValue, LocErrorLabel), Properties.Resources.FieldSelection, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            // Only a line event needs a To Measure; when spanning is checked, To Route Id and,
            // with route names, To Route Name are required under the same length rules as the from
            // fields.
            if (rbLineEvent.Checked)
            {
                if (string.IsNullOrEmpty(ResultedEvent.ToMeasureFieldName))
                {
                    MessageBox.Show(string.Format(Properties.Resources.SelectFieldForValue, ToMeasureLabel), Properties.Resources.FieldSelection, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
                if (chkEventsSpanRoutes.Checked)
                {
                    if (string.IsNullOrEmpty(ResultedEvent.ToRouteIdFieldName))
                    {
                        MessageBox.Show(string.Format(Properties.Resources.SelectFieldForValue, ToRouteIdLabel), Properties.Resources.FieldSelection, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return false;
                    }
                    if (IsNewEvent == false && EventFields != null)
                    {
                        var routeField = NetworkFeatureClass.Fields.GetField(ParentNetwork.PersistedFeatureClassRouteIdFieldName);
                        int routeIdLength = EventFields.GetField(ResultedEvent.ToRouteIdFieldName).Length;
                        if (routeIdLength < routeField.Length)
                        {
                            MessageBox.Show(string.Format(Properties.Resources.MinRequiredNetworkFieldLegnthValue, Properties.Resources.ToRouteID, routeField.Length), Properties.Resources.FieldSelection, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            return false;
                        }
                    }

                    if (CanStoreRouteName)
                    {
                        if (string.IsNullOrEmpty(ResultedEvent.ToRouteNameFieldName))
                        {
                            MessageBox.Show(string.Format(Properties.Resources.SelectFieldForValue, ToRouteNameLabel), Properties.Resources.FieldSelection, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            return false;
                        }

                        if (IsNewEvent == false && EventFields != null && EventFields.GetField(ResultedEvent.ToRouteNameFieldName).Length < _minRouteNameFieldLength)
                        {
                            MessageBox.Show(string.Format(Properties.Resources.MinRequiredFieldLegnthValue, ToRouteNameLabel, _minRouteNameFieldLength), Properties.Resources.FieldSelection, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            return false;
                        }
                    }
                }
                else
                {
                    // When spanning is off, any to-route names read from rows the grid still holds
                    // are discarded, so they are neither saved nor compared.
                    ResultedEvent.ToRouteIdFieldName = "";
                    ResultedEvent.ToRouteNameFieldName = "";   
                }
            }
            else  // point event 
            {
                ResultedEvent.ToRouteIdFieldName = "";
                ResultedEvent.ToRouteNameFieldName = "";   
            } 

            // Uniqueness compares names exactly as read, case included. Empty optional names can
            // equal one another, so the later checks are limited to cases where both sides can be
            // set.
            if (ResultedEvent.EventIdFieldName == ResultedEvent.RouteIdFieldName ||
                ResultedEvent.EventIdFieldName == ResultedEvent.ToRouteIdFieldName ||
                ResultedEvent.EventIdFieldName == ResultedEvent.RouteNameFieldName ||
                ResultedEvent.EventIdFieldName == ResultedEvent.ToRouteNameFieldName ||
                ResultedEvent.EventIdFieldName == ResultedEvent.LocErrorFieldName)
            {
                MessageBox.Show(EventIdLabel + ": " + Properties.Resources.SelectUniqueField, Properties.Resources.FieldSelectionNotUnique, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }

            if (ResultedEvent.RouteIdFieldName == ResultedEvent.ToRouteIdFieldName ||
                ResultedEvent.RouteIdFieldName == ResultedEvent.RouteNameFieldName ||
                ResultedEvent.RouteIdFieldName == ResultedEvent.ToRouteNameFieldName ||
                ResultedEvent.RouteIdFieldName == ResultedEvent.LocErrorFieldName)
            {
                MessageBox.Show(RouteIdLabel + ": " + Properties.Resources.SelectUniqueField, Properties.Resources.FieldSelectionNotUnique, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }

            if (chkEventsSpanRoutes.Checked)
            {
                // Checked only when spanning, since otherwise ToRouteIdFieldName and
                // ToRouteNameFieldName are both empty and would match each other.
                if (ResultedEvent.ToRouteIdFieldName == ResultedEvent.RouteNameFieldName ||
                    ResultedEvent.ToRouteIdFieldName == ResultedEvent.ToRouteNameFieldName ||
                    ResultedEvent.ToRouteIdFieldName == ResultedEvent.LocErrorFieldName)
                {
                    MessageBox.Show(ToRouteIdLabel + ": " + Properties.Resources.SelectUniqueField, Properties.Resources.FieldSelectionNotUnique, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
            }

            if (CanStoreRouteName)
            {
                if (ResultedEvent.RouteNameFieldName == ResultedEvent.ToRouteNameFieldName ||
                    ResultedEvent.RouteNameFieldName == ResultedEvent.LocErrorFieldName)
                {
                    MessageBox.Show((CanSpanRoutes ? FromRouteNameLabel : RouteNameLabel) + ": " + Properties.Resources.SelectUniqueField, Properties.Resources.FieldSelectionNotUnique, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
            }

            // The IsLocal condition matters: for an external point event LocErrorFieldName and
            // ToRouteIdFieldName are both empty and therefore equal, and that must not be
            // reported.
            if (ResultedEvent.LocErrorFieldName == ResultedEvent.ToRouteIdFieldName ||
                ResultedEvent.LocErrorFieldName == ResultedEvent.ToRouteNameFieldName)
            {
                if (ResultedEvent.IsLocal)
                {
                    MessageBox.Show(LocErrorLabel + ": " + Properties.Resources.SelectUniqueField, Properties.Resources.FieldSelectionNotUnique, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
            }

            // A point event's to measure is empty while its from measure is required, so only a
            // line event mapping one column to both measures fails here.
            if (ResultedEvent.FromMeasureFieldName == ResultedEvent.ToMeasureFieldName)
            {
                MessageBox.Show(FromMeasureLabel + ": " + Properties.Resources.SelectUniqueField, Properties.Resources.FieldSelectionNotUnique, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }

            // Dates are compared only when both are set, since both may be empty for external
            // events.
            if (!string.IsNullOrEmpty(ResultedEvent.FromDateFieldName) && !string.IsNullOrEmpty(ResultedEvent.ToDateFieldName) && ResultedEvent.FromDateFieldName == ResultedEvent.ToDateFieldName)
            {
                MessageBox.Show(FromDateLabel + ": " + Properties.Resources.SelectUniqueField, Properties.Resources.FieldSelectionNotUnique, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }

            // When a location-error column is to be created, its name must not already exist in
            // the table, compared ignoring case under the current culture.
            if (EventFields != null && chkCreateLocErrorField.Checked)
            {
                for (int j = 0; j < EventFields.FieldCount; j++)
                {
                    if (EventFields.get_Field(j).Name.Equals(ResultedEvent.LocErrorFieldName, StringComparison.CurrentCultureIgnoreCase))
                    {
                        MessageBox.Show(ResultedEvent.LocErrorFieldName + ": " + Properties.Resources.FieldAlreadyExists, Properties.Resources.FieldSelectionNotUnique, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return false;
                    }
                }
            }

            //Check if any field selection has special characters that aren't allowed on Personal Geodatabase
            if (IsNewEvent)
            {
                // The pattern matches any character outside the .NET word class (letters, digits,
                // underscore and similar), so a name such as Route Id with its space is rejected;
                // empty names never match. Route names are tested only when they are stored.
                Regex regex = new Regex(@"[^\w_]");

                // Checks if the entered character is other than alphanumeric or underscore. 
                if (regex.IsMatch(ResultedEvent.EventIdFieldName) || regex.IsMatch(ResultedEvent.RouteIdFieldName) || regex.IsMatch(ResultedEvent.FromMeasureFieldName) ||
                    regex.IsMatch(ResultedEvent.ToMeasureFieldName) || regex.IsMatch(ResultedEvent.ToRouteIdFieldName) || regex.IsMatch(ResultedEvent.LocErrorFieldName) ||
                    (CanStoreRouteName && (regex.IsMatch(ResultedEvent.RouteNameFieldName) || regex.IsMatch(ResultedEvent.ToRouteNameFieldName))) ||
                    regex.IsMatch(ResultedEvent.FromDateFieldName) || regex.IsMatch(ResultedEvent.ToDateFieldName))
                {
                    MessageBox.Show(Properties.Resources.FieldNameSpecialCharactersNotAllowed, Properties.Resources.FieldNameSpecialCharacters, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
            }
       
            // tell user shapes will be updated
            if (IsNewEvent == false)
            {
                // For existing events a changed route id or measure field only warns that shapes
                // will be updated; validation still succeeds.
                if (!currFromRouteIdField.IsEqual(ResultedEvent.RouteIdFieldName, StringComparison.OrdinalIgnoreCase) ||
                    !currFromMeasureField.IsEqual( ResultedEvent.FromMeasureFieldName, StringComparison.OrdinalIgnoreCase) ||
                    !currToMeasureField.IsEqual(ResultedEvent.ToMeasureFieldName, StringComparison.OrdinalIgnoreCase))
                {
                    MessageBox.Show(Properties.Resources.UpdateEventShapesWarning, Properties.Resources.ALRS, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
         
            return true;
        }

        /// <summary>
        /// Display Data Error ( just the cell's position )
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dgvFields_DataError(object sender, DataGridViewDataErrorEventArgs e)
        {
            // Handling DataError replaces the grid's default error dialog with a message giving
            // only the row and column index; the exception itself is not shown.
            MessageBox.Show("Row:" + e.RowIndex + "; Column:" + e.ColumnIndex);
        }

        /// <summary>
        /// If any measure field name changed then force the updated to be set.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dgvFields_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            // Only user edits on existing events are acted on; programmatic fills, new events and
            // an unset event are ignored.
            if (_initializing || IsNewEvent || ResultedEvent == null)
                return;

            // Clears EventIdFieldName and puts the same value back, so the name ends unchanged
            // while the EventTable setter runs twice; the edited cell's value is not read here,
            // and the grid is copied into the event only by ValidateControl.
            string currEventIdField = ResultedEvent.EventIdFieldName;
            ResultedEvent.EventIdFieldName = "";
            ResultedEvent.EventIdFieldName = currEventIdField;
        }
    }
}
