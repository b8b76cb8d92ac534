/*
 * Lets the user map fields of a network's persisted feature class to route roles (route ID,
 * optional route name, from date, to date) and line roles (line ID, line name, line order), one
 * role per grid row, with the chosen field in column 1. Assigning Model re-subscribes to network
 * property changes, drops the cached feature class and rebuilds both grids from FieldDefinition
 * objects built by GetFieldsForNetwork and the two route mapping methods. Registry support
 * settings decide which checkboxes appear, and the route name checkbox inserts or removes a row at
 * index 1. ValidateControl reads the grids back by fixed row positions into Model.ResultedNetwork,
 * so row order here and there must match.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using ESRI.ArcGIS.Geodatabase;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.AdvancedLRS.UI.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.UI.Utils;
using NLog;
using TLVResources = ESRI.Solutions.AdvancedLRS.UI.Properties.Resources;

namespace ESRI.Solutions.AdvancedLRS.UI
{
    public partial class NetworkColumnsControl : UserControl
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Lazily opened feature class of the resulted network; cleared whenever Model changes so
        /// the next access opens the new network's class.
        /// </summary>
        private IFeatureClass _networkFeatureClass;
        private NetworkPropertiesModel _model;
        
        /// <summary>
        /// Every grid-building method checks this property to choose between free-text mapping
        /// cells (null) and combo boxes listing real fields.
        /// </summary>
        private IFeatureClass NetworkFeatureClass
        {
            get
            {
                // No model, no resulted network, or no persisted feature class name all mean there
                // is nothing to open yet.
                if (Model == null || Model.ResultedNetwork == null || string.IsNullOrEmpty(Model.ResultedNetwork.PersistedFeatureClassName))
                    return null;
                // The class is cached only when opening succeeds; after a caught failure the field
                // stays null, so each later access tries to open it again.
                if (_networkFeatureClass == null)
                {
                    try
                    {
                        _networkFeatureClass = DynamicFeatureClass.GetNetworkFeatureClass(Model.LRS, Model.ResultedNetwork);
                    }
                    catch (Exception)
                    {
                        // For a new network a failure to open is treated as "no feature class" and
                        // the grids fall back to default names; for an existing network the
                        // exception propagates to the caller.
                        if (Model.IsNewNetwork)
                            return null;
                        throw;
                    }                    
                }
                return _networkFeatureClass;
            }
        }
        
        /// <summary>
        /// Owns the wiring between this control and the network being edited; assigning the same
        /// instance again does nothing, so the grids are not rebuilt needlessly.
        /// </summary>
        internal NetworkPropertiesModel Model
        {
            get { return _model; }

            set
            {
                if (_model != value)
                {
                    // Detaches from the previous network before swapping so its later property
                    // changes no longer reach this control.
                    if (_model != null && _model.ResultedNetwork != null)
                        _model.ResultedNetwork.PropertyChanged -= ResultedNetwork_PropertyChanged;
                    _model = value;
                    if (_model != null && _model.ResultedNetwork != null)
                        _model.ResultedNetwork.PropertyChanged += ResultedNetwork_PropertyChanged;
                    // Reset before InitializeControls so NetworkFeatureClass opens the class of
                    // the new network rather than returning the old cached one.
                    _networkFeatureClass = null;
                    InitializeControls();
                }
            }
        }

        public NetworkColumnsControl()
        {
            // Must run first, since the checkboxes sized below are created by InitializeComponent.
            InitializeComponent();
            chkIncludeRouteNameColumn.SetSize();
            chkAutomaticRouteName.SetSize();
            chkIncludeLineColumns.SetSize();
        }

        #region
        
        /// <summary>
        /// Reacts to only two property names. A network becoming derived forces line columns off
        /// (which fires chkIncludeLineColumns_CheckedChanged and updates the model flag), then the
        /// line checkbox visibility and the route ID and route name rows are recomputed, because
        /// their descriptions and candidate lists depend on the source network.
        /// </summary>
        private void ResultedNetwork_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsDerived")
            {
                if (Model.ResultedNetwork.IsDerived)
                    chkIncludeLineColumns.Checked = false;
                UpdateLineSupportCheckboxVisiblity();
                RefreshDerivedFieldMappings();
            }
            else if (e.PropertyName == "DerivedFromNetwork")
            {
                // Changing the source network alters the field lengths read in
                // GetRouteIdFieldMapping and GetRouteNameFieldMapping, so those rows are rebuilt.
                RefreshDerivedFieldMappings();
            }
        }

        #endregion

        /// <summary>
        /// Rebuilds both grids and checkbox states from Model. Rows are cleared before the route
        /// name checkbox is changed so chkIncludeRouteNameColumn_CheckedChanged sees an empty grid
        /// and exits early instead of inserting or removing a row during the reset.
        /// </summary>
        private void InitializeControls()
        {
            // clear the model
            if (Model == null)
            {
                dgvRouteFields.Rows.Clear();
                dgvRouteLineFields.Rows.Clear();
                chkIncludeRouteNameColumn.Checked = false;
                return;
            }
            // Same ordering as the null branch: empty grids first, then uncheck, so the handler's
            // "Rows.Count == 0" guard makes the uncheck a no-op.
            dgvRouteFields.Rows.Clear();
            dgvRouteLineFields.Rows.Clear();
            chkIncludeRouteNameColumn.Checked = false;
            // getting the default field mappings
            List<FieldDefinition> routeFields;
            List<FieldDefinition> lineFields;
            // routeFields arrive in the order route ID, from date, to date; lineFields in the
            // order line ID, line name, line order. ValidateControl indexes rows on that order.
            GetFieldsForNetwork(out routeFields, out lineFields);
            foreach (var fieldDefinition in routeFields)
            {
                var rowNum = dgvRouteFields.Rows.Add();
                dgvRouteFields[0, rowNum].Value = fieldDefinition.FieldLabel;
                dgvRouteFields[2, rowNum].Value = fieldDefinition.Description;
                // fill in the field mapping combo with db fields
                if (Model.IsNewNetwork && NetworkFeatureClass == null)
                {
                    // simple text cells
                    dgvRouteFields[1, rowNum] = new DataGridViewTextBoxCell();
                    dgvRouteFields[1, rowNum].Value = fieldDefinition.MappingFields.FirstOrDefault();
                }
                else
                {
                    // Column 1 is a combo box column, so the template cell casts;
                    // InitializeFieldMappingCell returns at once if the cast yields null.
                    var comboBoxCell = dgvRouteFields[1, rowNum] as DataGridViewComboBoxCell;
                    InitializeFieldMappingCell(fieldDefinition, comboBoxCell);                    
                }              

                // The label and description columns are read-only; the gray background shows that
                // only column 1 is editable.
                SetDisabledCellStyle(dgvRouteFields[0, rowNum]);
                SetDisabledCellStyle(dgvRouteFields[2, rowNum]);
            }
            
            foreach (var fieldDefinition in lineFields)
            {
                var rowNum = dgvRouteLineFields.Rows.Add();
                dgvRouteLineFields[0, rowNum].Value = fieldDefinition.FieldLabel;
                dgvRouteLineFields[2, rowNum].Value = fieldDefinition.Description;

                // Same text-versus-combo choice as for the route grid, applied to the line rows.
                if (Model.IsNewNetwork && NetworkFeatureClass == null)
                {
                    dgvRouteLineFields[1, rowNum] = new DataGridViewTextBoxCell();
                    dgvRouteLineFields[1, rowNum].Value = fieldDefinition.MappingFields.FirstOrDefault();
                }
                else
                {
                    var comboBoxCell = dgvRouteLineFields[1, rowNum] as DataGridViewComboBoxCell;
                    InitializeFieldMappingCell(fieldDefinition, comboBoxCell);                    
                }

                SetDisabledCellStyle(dgvRouteLineFields[0, rowNum]);
                SetDisabledCellStyle(dgvRouteLineFields[2, rowNum]);
            }
            // Support settings come from the installer registry subkey; NotSupported is passed to
            // ToEnum as the fallback value.
            var key = RegistryHelper.GetInstallerRegistrySubKey();
            var routeSupport = RegistryHelper.GetRegistryStrKey(key, "RouteNameSupport").ToEnum(SupportTypes.NotSupported);
            
            // Setting Checked here fires the CheckedChanged handlers now that the grid has rows,
            // so a checked route name box inserts the route name row at index 1 and the line
            // checkbox updates the model and line grid.
            if (!Model.IsNewNetwork)
            {
                // An existing network counts as having a route name column exactly when a route
                // name field name is stored.
                chkIncludeRouteNameColumn.Checked = !string.IsNullOrEmpty(Model.ResultedNetwork.RouteNameFieldName);
                chkAutomaticRouteName.Checked = Model.ResultedNetwork.AutoGenerateRouteName;
                chkIncludeLineColumns.Checked = Model.ResultedNetwork.SupportsLines;
            }
            else
                chkIncludeRouteNameColumn.Checked = routeSupport == SupportTypes.Required; //set default when creating new network

            // The user may toggle the route name only when the setting is Optional. Example:
            // Required leaves the box checked but hidden, NotSupported leaves it unchecked and
            // hidden.
            if (routeSupport != SupportTypes.Optional){
                chkIncludeRouteNameColumn.Visible = false;
            }

            var guidRouteSupport = RegistryHelper.GetRegistryStrKey(key, "GuidGeneratedRouteNameSupport").ToEnum(SupportTypes.NotSupported);
            // Automatic route naming is offered only when its own setting is Optional and a route
            // name column is included; chkIncludeRouteNameColumn_CheckedChanged recomputes this on
            // later toggles.
            if (guidRouteSupport != SupportTypes.Optional || !chkIncludeRouteNameColumn.Checked){
                chkAutomaticRouteName.Visible = false;
            }

            // An existing network that other networks are derived from keeps its current line
            // support, because the checkbox is disabled.
            if (!Model.IsNewNetwork && Model.LRS.Networks.Any(net => net.IsDerived && net.DerivedFromNetwork == Model.ResultedNetwork.NetworkId))
                chkIncludeLineColumns.Enabled = false; //when updating and has derived networks
            UpdateLineSupportCheckboxVisiblity();
            // Written explicitly because CheckedChanged fires only when the value actually
            // changes, so the model flag would otherwise not be set when the checkbox already held
            // this value.
            Model.IsLineSupportRequested = chkIncludeLineColumns.Checked;
        }

        /// <summary>
        /// Registry value is read on every call, so each refresh uses the current setting.
        /// </summary>
        private void UpdateLineSupportCheckboxVisiblity()
        {
            var key = RegistryHelper.GetInstallerRegistrySubKey();
            var lineSupport = RegistryHelper.GetRegistryStrKey(key, "LinesSupport").ToEnum(SupportTypes.NotSupported);
            // Visible only when line support is Optional and the network is not derived; derived
            // networks have their line columns forced off by ResultedNetwork_PropertyChanged.
            chkIncludeLineColumns.Visible = (lineSupport == SupportTypes.Optional && !Model.ResultedNetwork.IsDerived);
        }

        private void SetDisabledCellStyle(DataGridViewCell cell)
        {
            cell.Style.BackColor = Color.LightGray;
        }

        /// <summary>
        /// Fills a combo cell with the definition's candidate fields and selects one. Null inputs
        /// or an empty candidate list leave the cell without a value set here.
        /// </summary>
        private void InitializeFieldMappingCell(FieldDefinition fieldDefinition, DataGridViewComboBoxCell cell)
        {
            if (fieldDefinition == null || cell == null)
                return;
            cell.DataSource = fieldDefinition.MappingFields;

            if (cell.Items.Count > 0)
            {
                // With nothing mapped, the first candidate becomes the default selection.
                if (string.IsNullOrEmpty(fieldDefinition.MappedField))
                    cell.Value = cell.Items[0];
                else
                {
                    try
                    {
                        // Case-insensitive match so the cell holds the list's own spelling.
                        // Example: MappedField "fromdate" against candidates ["FromDate",
                        // "ToDate"] yields "FromDate"; with no match Find returns null and the
                        // cell value is set to null.
                        var value =
                            fieldDefinition.MappingFields.Find(
                                obj => obj.Equals(fieldDefinition.MappedField, StringComparison.OrdinalIgnoreCase));
                        // Any exception while assigning the value is ignored and the cell is left
                        // without the selection.
                        cell.Value = value;
                    }
                    catch
                    {
                    }
                }
            }
        }

        // Populate the lists
        private void GetFieldsForNetwork(out List<FieldDefinition> routeFields, out List<FieldDefinition> lineFields)
        {
            // Null when no feature class is open; each definition then offers only its default
            // name as a single candidate instead of fields filtered by type.
            var fields = NetworkFeatureClass != null ? NetworkFeatureClass.Fields : null;

            routeFields = new List<FieldDefinition>();
            lineFields = new List<FieldDefinition>();

            // Route-level support                        

            var fieldDefinition = this.GetRouteIdFieldMapping();
            
            // Route ID is always row 0 of the route grid; RefreshDerivedFieldMappings and
            // ValidateControl both rely on that position.
            routeFields.Add(fieldDefinition);

            // from date
            fieldDefinition = new FieldDefinition
                                  {
                                      FieldLabel = TLVResources.FromDate,
                                      Description = TLVResources.DateTime
                                  };

            // Default name is the fixed "FromDate" for a new network or when nothing is stored;
            // otherwise the stored field name, so existing mappings are preserved.
            var defaultName = string.IsNullOrEmpty(Model.ResultedNetwork.FromDateFieldName) || Model.IsNewNetwork
                                  ? "FromDate"
                                  : Model.ResultedNetwork.FromDateFieldName;

            // Candidates are date fields of the feature class, or just the default name when no
            // fields are available.
            fieldDefinition.MappingFields = fields == null
                                                ? new List<string> { defaultName }
                                                : FieldNamesSelector.PopulateDateFieldsList(fields, false, false);

            // With real fields and nothing stored (or a new network), the first preferred name
            // found among candidates is picked; otherwise a new network takes the first candidate
            // and an existing one keeps its stored name. Example: existing network storing
            // "START_DT" maps to "START_DT".
            fieldDefinition.MappedField = fields != null && (Model.IsNewNetwork || string.IsNullOrEmpty(Model.ResultedNetwork.FromDateFieldName))
                                              ? ComboBoxHelper.SelectValue(fieldDefinition.MappingFields, new[] { "FromDate", "From_Date" })
                                              : (Model.IsNewNetwork
                                                     ? fieldDefinition.MappingFields.FirstOrDefault()
                                                     : defaultName);

            routeFields.Add(fieldDefinition);

            // to date

            fieldDefinition = new FieldDefinition
                                  {
                                      FieldLabel = TLVResources.ToDate,
                                      Description = TLVResources.DateTime
                                  };

            defaultName = string.IsNullOrEmpty(Model.ResultedNetwork.ToDateFieldName) || Model.IsNewNetwork
                              ? "ToDate"
                              : Model.ResultedNetwork.ToDateFieldName;

            fieldDefinition.MappingFields = fields == null
                                                ? new List<string> { defaultName }
                                                : FieldNamesSelector.PopulateDateFieldsList(fields, false, false);

            // Same rule as from date; the preferred names include retired-date spellings as well
            // as to-date spellings.
            fieldDefinition.MappedField = fields != null && (Model.IsNewNetwork || string.IsNullOrEmpty(Model.ResultedNetwork.ToDateFieldName))
                                              ? ComboBoxHelper.SelectValue(fieldDefinition.MappingFields, new[] { "ToDate", "To_Date", "RetiredDate", "Retired_Date", "Retired" })
                                              : (Model.IsNewNetwork
                                                     ? fieldDefinition.MappingFields.FirstOrDefault()
                                                     : defaultName);

            routeFields.Add(fieldDefinition);

            // Line-level support fields

            // line ID
            fieldDefinition = new FieldDefinition
                                  {
                                      FieldLabel = TLVResources.LineID,
                                      Description = string.Format(TLVResources.TextNumber, 38)
                                  };

            defaultName = string.IsNullOrEmpty(Model.ResultedNetwork.LineIdFieldName) || Model.IsNewNetwork
                              ? "LineId"
                              : Model.ResultedNetwork.LineIdFieldName;

            fieldDefinition.MappingFields = fields == null
                                                ? new List<string> { defaultName }
                                                : FieldNamesSelector.PopulateStringFieldsList(fields, false, false, 38);

            // Unlike the date rows, this condition does not test IsNewNetwork, so a new network
            // with fields and a stored line ID name takes the first candidate rather than a
            // preferred-name match.
            fieldDefinition.MappedField = fields != null && string.IsNullOrEmpty(Model.ResultedNetwork.LineIdFieldName)
                                              ? ComboBoxHelper.SelectValue(fieldDefinition.MappingFields, new[] { "LineId" })
                                              : (Model.IsNewNetwork
                                                     ? fieldDefinition.MappingFields.FirstOrDefault()
                                                     : defaultName);
            lineFields.Add(fieldDefinition);

            // line name
            fieldDefinition = new FieldDefinition
                                  {
                                      FieldLabel = TLVResources.LineName,
                                      Description = TLVResources.Text
                                  };

            defaultName = string.IsNullOrEmpty(Model.ResultedNetwork.LineNameFieldName) || Model.IsNewNetwork
                              ? "LineName"
                              : Model.ResultedNetwork.LineNameFieldName;

            fieldDefinition.MappingFields = fields == null
                                                ? new List<string> { defaultName }
                                                : FieldNamesSelector.PopulateStringFieldsList(fields, false, false, 0);

            fieldDefinition.MappedField = fields != null && string.IsNullOrEmpty(Model.ResultedNetwork.LineNameFieldName)
                                              ? ComboBoxHelper.SelectValue(fieldDefinition.MappingFields, new[] { "LineName" })
                                              : (Model.IsNewNetwork
                                                     ? fieldDefinition.MappingFields.FirstOrDefault()
                                                     : defaultName);
            lineFields.Add(fieldDefinition);

            //line order field, integer types
            fieldDefinition = new FieldDefinition
            {
                FieldLabel = TLVResources.LineOrder,
                Description = ESRI.Solutions.AdvancedLRS.Core.Properties.Resources.Integer
            };
            defaultName = string.IsNullOrEmpty(Model.ResultedNetwork.LineOrderFieldName) || Model.IsNewNetwork
                  ? "LineOrder"
                  : Model.ResultedNetwork.LineOrderFieldName;
            // Only esriFieldTypeInteger fields are offered for line order.
            var supportedIntegerFieldTypes = new List<esriFieldType>() { esriFieldType.esriFieldTypeInteger };
            fieldDefinition.MappingFields = fields == null
                                                ? new List<string> { defaultName }
                                                : FieldNamesSelector.PopulateFieldsList(fields, supportedIntegerFieldTypes, false, false, 0);

            fieldDefinition.MappedField = fields != null && string.IsNullOrEmpty(Model.ResultedNetwork.LineOrderFieldName)
                                              ? ComboBoxHelper.SelectValue(fieldDefinition.MappingFields, new[] { "LineOrder" })
                                              : (Model.IsNewNetwork
                                                     ? fieldDefinition.MappingFields.FirstOrDefault()
                                                     : defaultName);
            lineFields.Add(fieldDefinition);

        }

        /// <summary>
        /// Builds the route ID row. fieldLength is the length argument for the string field filter
        /// (0 with an open feature class, else 255); defaultFieldLength is the length shown in the
        /// description.
        /// </summary>
        private FieldDefinition GetRouteIdFieldMapping()
        {
            var fields = NetworkFeatureClass != null ? NetworkFeatureClass.Fields : null;
            int fieldLength = NetworkFeatureClass != null ? 0 : 255;
            int defaultFieldLength = 255;
            // A derived network with a real source (DerivedFromNetwork not -1) takes its length
            // from the source network's line ID field, for both filter and description. Example: a
            // source line ID field of length 50 gives the filter argument 50 and a description
            // formatted with 50.
            if (Model.ResultedNetwork.IsDerived && Model.ResultedNetwork.DerivedFromNetwork != -1)
            {
                try
                {
                    // try to find the original network
                    var net = Model.SiblingNetworks.Safe().FirstOrDefault(network => network.NetworkId == Model.ResultedNetwork.DerivedFromNetwork);
                    fieldLength = DynamicFeatureClass.GetNetworkFeatureClass(Model.LRS, net).Fields.GetField(net.LineIdFieldName).Length;
                    defaultFieldLength = fieldLength;
                }
                catch (Exception ex)
                {
                    // Any exception while looking up the source is logged and the lengths keep
                    // their earlier values.
                    Logger.ErrorException("Unable to get the source network Line ID field length.", ex);
                }
            }                
            else if (Model.IsNewNetwork)
            {
                try
                {
                    // A new, non-derived network shows the length of the centerline sequence route
                    // ID field; on failure the 255 default stays.
                    defaultFieldLength = Model.LRS.CenterlineSequenceTable.Fields.GetField(Model.LRS.FieldNames.CenterlineSequence.RouteId).Length;
                }
                catch (Exception ex)
                {
                    Logger.ErrorException("Unable to get the CenterlineSequence Route ID field length.", ex);
                }
            }

            var fieldDefinition = new FieldDefinition { FieldLabel = ESRI.Solutions.AdvancedLRS.Core.Properties.Resources.RouteID };
            var defaultName = string.IsNullOrEmpty(Model.ResultedNetwork.PersistedFeatureClassRouteIdFieldName) || Model.IsNewNetwork
                                  ? "RouteId"
                                  : Model.ResultedNetwork.PersistedFeatureClassRouteIdFieldName;

            // For an existing network with fields, when the product type matches the one tested
            // here, the type of the currently mapped route ID field decides between a GUID
            // description and a text description.
            if (!Model.IsNewNetwork && fields != null && ProductEnvironment.GetProductType() == ProductType.EsriLRM) //only for LRM
            {
                if (fields.GetField(defaultName).Type == esriFieldType.esriFieldTypeGUID)
                {
                    fieldDefinition.Description = TLVResources.Guid;
                }
                else
                {
                    fieldDefinition.Description = string.Format(TLVResources.TextNumber, defaultFieldLength);
                }
            }
            else
            {
                fieldDefinition.Description = string.Format(ESRI.Solutions.AdvancedLRS.UI.Properties.Resources.TextNumber, defaultFieldLength);
            }


            if (fields != null)
            {
                // The same test chooses the candidates: GUID-typed fields when the current route
                // ID is a GUID, otherwise string fields filtered by fieldLength.
                if (!Model.IsNewNetwork && ProductEnvironment.GetProductType() == ProductType.EsriLRM) //only for LRM
                {
                    if (fields.GetField(defaultName).Type == esriFieldType.esriFieldTypeGUID)
                    {
                        fieldDefinition.MappingFields = FieldNamesSelector.PopulateGuidOnlyFieldsList(fields, false, false);
                    }
                    else
                    {
                        fieldDefinition.MappingFields = FieldNamesSelector.PopulateStringFieldsList(fields, false, false, fieldLength);
                    }
                }
                else
                {
                    fieldDefinition.MappingFields = FieldNamesSelector.PopulateStringFieldsList(fields, false, false, fieldLength);
                }

            }
            else
                fieldDefinition.MappingFields = new List<string> { defaultName };

            // Preferred names "RouteId" or "Route_Id" are searched only when real fields exist and
            // no route ID name is stored; otherwise new networks take the first candidate and
            // existing ones keep the stored name.
            fieldDefinition.MappedField = fields != null && string.IsNullOrEmpty(Model.ResultedNetwork.PersistedFeatureClassRouteIdFieldName)
                                              ? ComboBoxHelper.SelectValue(fieldDefinition.MappingFields, new[] { "RouteId", "Route_Id" })
                                              : (Model.IsNewNetwork
                                                     ? fieldDefinition.MappingFields.FirstOrDefault()
                                                     : defaultName);
            return fieldDefinition;
        }

        /// <summary>
        /// Builds the route name row, which sits at index 1 whenever chkIncludeRouteNameColumn is
        /// checked.
        /// </summary>
        private FieldDefinition GetRouteNameFieldMapping()
        {
            var fields = NetworkFeatureClass != null ? NetworkFeatureClass.Fields : null;
            // Stays 0 unless a derived network's source line name field length can be read; 0 also
            // selects the plain text description below.
            int fieldLength = 0;
            if (Model.ResultedNetwork.IsDerived && Model.ResultedNetwork.DerivedFromNetwork != -1)
            {
                try
                {
                    // try to find the original network
                    var net = Model.SiblingNetworks.Safe().FirstOrDefault(network => network.NetworkId == Model.ResultedNetwork.DerivedFromNetwork);
                    // Example: a source line name field of length 100 produces a description
                    // formatted with 100 and a filter length argument of 100.
                    fieldLength = DynamicFeatureClass.GetNetworkFeatureClass(Model.LRS, net).Fields.GetField(net.LineNameFieldName).Length;
                }
                catch (Exception ex)
                {
                    Logger.ErrorException("Unable to get the source network Line Name field length.", ex);
                }
            }                
            var fieldDefinition = new FieldDefinition
                                      {
                                          FieldLabel = TLVResources.RouteName,
                                          Description = fieldLength == 0 ? TLVResources.Text : string.Format(TLVResources.TextNumber, fieldLength)
                                      };
            var defaultName = string.IsNullOrEmpty(Model.ResultedNetwork.RouteNameFieldName) || Model.IsNewNetwork
                                  ? "RouteName"
                                  : Model.ResultedNetwork.RouteNameFieldName;

            fieldDefinition.MappingFields = fields == null
                                                ? new List<string> { defaultName }
                                                : FieldNamesSelector.PopulateStringFieldsList(fields, false, false, fieldLength);

            // Preferred names "RouteName" or "Route_Name" are searched only with real fields and
            // no stored name; otherwise the same new-versus-existing rule as the other rows
            // applies.
            fieldDefinition.MappedField = fields != null && string.IsNullOrEmpty(Model.ResultedNetwork.RouteNameFieldName)
                                              ? ComboBoxHelper.SelectValue(fieldDefinition.MappingFields, new[] { "RouteName", "Route_Name" })
                                              : (Model.IsNewNetwork
                                                     ? fieldDefinition.MappingFields.FirstOrDefault()
                                                     : defaultName);
            return fieldDefinition;
        }

        /// <summary>
        /// Called after derived-network changes; only the route ID row (0) and, when included, the
        /// route name row (1) depend on the source network.
        /// </summary>
        private void RefreshDerivedFieldMappings()
        {
            // An empty grid means InitializeControls is mid-rebuild, so there are no rows to
            // refresh.
            if (dgvRouteFields.Rows.Count == 0) //loading in progress?
                return;
            RefreshFieldMappingCells(GetRouteIdFieldMapping(), dgvRouteFields, 0);
            if (chkIncludeRouteNameColumn.Checked)
            {
                RefreshFieldMappingCells(GetRouteNameFieldMapping(), dgvRouteFields, 1);
            }
        }

        /// <summary>
        /// Replaces one row's description and mapping cell with values from a freshly built
        /// definition; the label in column 0 is left as it is.
        /// </summary>
        private void RefreshFieldMappingCells(FieldDefinition fieldDefinition, DataGridView dataGrid, int rowIndex)
        {
            dataGrid[2, rowIndex].Value = fieldDefinition.Description;
            if (Model.IsNewNetwork && NetworkFeatureClass == null)
            {
                dataGrid[1, rowIndex] = new DataGridViewTextBoxCell();
                dataGrid[1, rowIndex].Value = fieldDefinition.MappingFields.FirstOrDefault();
            }
            else
            {
                // A new combo cell is created instead of reusing the existing one, so a text cell
                // or a stale data source from an earlier state is replaced.
                dataGrid[1, rowIndex] = new DataGridViewComboBoxCell();
                var comboBoxCell = dataGrid[1, rowIndex] as DataGridViewComboBoxCell;
                InitializeFieldMappingCell(fieldDefinition, comboBoxCell);
            }
        }
        #region Event handling

        /// <summary>
        /// Adds or removes the route name row at index 1 and updates the automatic-naming checkbox
        /// visibility.
        /// </summary>
        private void chkIncludeRouteNameColumn_CheckedChanged(object sender, EventArgs e)
        {
            // InitializeControls changes this checkbox after clearing the grid; an empty grid
            // makes the handler skip so no row is inserted into a half-built grid.
            if (dgvRouteFields.Rows.Count == 0) //loading in progress?
                return;
            var key = RegistryHelper.GetInstallerRegistrySubKey();
            var guidRouteSupport = RegistryHelper.GetRegistryStrKey(key, "GuidGeneratedRouteNameSupport").ToEnum(SupportTypes.NotSupported);
            chkAutomaticRouteName.Visible = chkIncludeRouteNameColumn.Checked && guidRouteSupport == SupportTypes.Optional;

            if (chkIncludeRouteNameColumn.Checked)
            {
                var fieldDefinition = GetRouteNameFieldMapping();
                // Cloning row 0 gives the new row the same cell types as the route ID row, so
                // column 1 is already a text or combo cell matching the current mode.
                var gridViewRow = (DataGridViewRow)dgvRouteFields.Rows[0].Clone();

                gridViewRow.Cells[0].Value = fieldDefinition.FieldLabel;
                gridViewRow.Cells[2].Value = fieldDefinition.Description;
                // Inserting at 1 shifts from date and to date down one row, which ValidateControl
                // accounts for with its index offset.
                dgvRouteFields.Rows.Insert(1, gridViewRow);
                if (Model.IsNewNetwork && NetworkFeatureClass == null)
                {                    
                    dgvRouteFields[1, 1] = new DataGridViewTextBoxCell();
                    dgvRouteFields[1, 1].Value = fieldDefinition.MappingFields.FirstOrDefault();
                }
                else
                {
                    var comboBoxCell = dgvRouteFields[1, 1] as DataGridViewComboBoxCell;
                    InitializeFieldMappingCell(fieldDefinition, comboBoxCell);
                }

                // set style
                SetDisabledCellStyle(dgvRouteFields[0, 1]);
                SetDisabledCellStyle(dgvRouteFields[2, 1]);
            }
            else
            {
                // Guarded so an unchecked state never removes row 0 when the grid holds a single
                // row.
                if (dgvRouteFields.Rows.Count > 1)
                    dgvRouteFields.Rows.RemoveAt(1);
            }
        }

        private void chkAutomaticRouteName_CheckedChanged(object sender, EventArgs e)
        {
            // Written straight to the model on each toggle rather than during ValidateControl.
            Model.ResultedNetwork.AutoGenerateRouteName = chkAutomaticRouteName.Checked;
        }

        /// <summary>
        /// Keeps the model flag and the line grid's enabled and visible states in step with the
        /// checkbox.
        /// </summary>
        private void chkIncludeLineColumns_CheckedChanged(object sender, EventArgs e)
        {
            bool isLineSupportRequested = chkIncludeLineColumns.Checked;
            Model.IsLineSupportRequested = isLineSupportRequested;
            dgvRouteLineFields.Enabled = isLineSupportRequested;
            dgvRouteLineFields.Visible = isLineSupportRequested;
        }

        #endregion

        /// <summary>
        /// Copies the grid selections into Model.ResultedNetwork and returns false at the first
        /// failed check after a warning. Values are written as they are read, so fields read before
        /// a failed check stay assigned on the model; any exception is shown as a validation error
        /// and also returns false.
        /// </summary>
        internal bool ValidateControl()
        {
            try
            {
                // Row 0 column 1 holds the route ID selection; ToNullableString converts the cell
                // value, and an empty result counts as nothing selected.
                Model.ResultedNetwork.PersistedFeatureClassRouteIdFieldName = dgvRouteFields[1, 0].Value.ToNullableString();

                // route ID
                if (string.IsNullOrEmpty(Model.ResultedNetwork.PersistedFeatureClassRouteIdFieldName))
                {
                    MessageBox.Show(string.Format(TLVResources.SelectFieldForValue, ESRI.Solutions.AdvancedLRS.Core.Properties.Resources.RouteID),
                        TLVResources.FieldSelection,
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
                // route name                
                Model.ResultedNetwork.RouteNameFieldName = chkIncludeRouteNameColumn.Checked
                                                               ? dgvRouteFields[1, 1].Value.ToNullableString()
                                                               : null;

                if (chkIncludeRouteNameColumn.Checked && string.IsNullOrEmpty(Model.ResultedNetwork.RouteNameFieldName))
                {
                    MessageBox.Show(string.Format(TLVResources.SelectFieldForValue, TLVResources.RouteName),
                        TLVResources.FieldSelection,
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
                // from date
               
                var i = chkIncludeRouteNameColumn.Checked ? 2 : 1; //index is off because of conditional columns
                Model.ResultedNetwork.FromDateFieldName = dgvRouteFields[1, i].Value.ToNullableString();

                if (string.IsNullOrEmpty(Model.ResultedNetwork.FromDateFieldName))
                {
                    MessageBox.Show(string.Format(TLVResources.SelectFieldForValue, TLVResources.FromDate),
                        TLVResources.FieldSelection,
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
                // to date
                Model.ResultedNetwork.ToDateFieldName = dgvRouteFields[1, i + 1].Value.ToNullableString();

                if (string.IsNullOrEmpty(Model.ResultedNetwork.ToDateFieldName))
                {
                    MessageBox.Show(string.Format(TLVResources.SelectFieldForValue, TLVResources.ToDate),
                        TLVResources.FieldSelection,
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
                // Line rows are read only when line support is requested, at rows 0, 1 and 2 of
                // the line grid.
                if (chkIncludeLineColumns.Checked)
                {
                    // line ID
                    Model.ResultedNetwork.LineIdFieldName = dgvRouteLineFields[1, 0].Value.ToNullableString();
                    if (string.IsNullOrEmpty(Model.ResultedNetwork.LineIdFieldName))
                    {
                        MessageBox.Show(string.Format(TLVResources.SelectFieldForValue, TLVResources.LineID),
                            TLVResources.FieldSelection,
                            MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return false;
                    }
                    // line name
                    Model.ResultedNetwork.LineNameFieldName = dgvRouteLineFields[1, 1].Value.ToNullableString();

                    if (string.IsNullOrEmpty(Model.ResultedNetwork.LineNameFieldName))
                    {
                        MessageBox.Show(string.Format(TLVResources.SelectFieldForValue, TLVResources.LineName),
                            TLVResources.FieldSelection,
                            MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return false;
                    }
                    //line order
                    Model.ResultedNetwork.LineOrderFieldName = dgvRouteLineFields[1, 2].Value.ToNullableString();

                    if (string.IsNullOrEmpty(Model.ResultedNetwork.LineOrderFieldName))
                    {
                        MessageBox.Show(string.Format(TLVResources.SelectFieldForValue, TLVResources.LineOrder),
                            TLVResources.FieldSelection,
                            MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return false;
                    }
                }
                else
                {
                    // With lines off, all line names are cleared so no earlier names are stored or
                    // compared in the uniqueness checks below.
                    Model.ResultedNetwork.LineIdFieldName = null;
                    Model.ResultedNetwork.LineNameFieldName = null;
                    Model.ResultedNetwork.LineOrderFieldName = null;
                }
                // the following consistency checks occur for all cases

                // route ID and [if applicable] route name and line attributes must not be the same field
                if (Model.ResultedNetwork.PersistedFeatureClassRouteIdFieldName == Model.ResultedNetwork.RouteNameFieldName ||
                    Model.ResultedNetwork.PersistedFeatureClassRouteIdFieldName == Model.ResultedNetwork.LineNameFieldName ||
                    Model.ResultedNetwork.PersistedFeatureClassRouteIdFieldName == Model.ResultedNetwork.LineIdFieldName)
                {
                    MessageBox.Show(string.Format(TLVResources.FieldAndMessage, ESRI.Solutions.AdvancedLRS.Core.Properties.Resources.RouteID, TLVResources.SelectUniqueField),
                        TLVResources.FieldSelectionNotUnique,
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
                // With no route name row the route name is null, so this pair check is skipped.
                if (chkIncludeRouteNameColumn.Checked)
                {
                    if (Model.ResultedNetwork.RouteNameFieldName == Model.ResultedNetwork.LineIdFieldName
                                || Model.ResultedNetwork.RouteNameFieldName == Model.ResultedNetwork.LineNameFieldName)
                    {
                        MessageBox.Show(string.Format(TLVResources.FieldAndMessage, TLVResources.RouteName, TLVResources.SelectUniqueField),
                            TLVResources.FieldSelectionNotUnique,
                            MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return false;
                    }
                }
                // from date and to date must not be the same field
                if (Model.ResultedNetwork.FromDateFieldName == Model.ResultedNetwork.ToDateFieldName)
                {
                    MessageBox.Show(string.Format(TLVResources.FieldAndMessage, TLVResources.FromDate, TLVResources.SelectUniqueField),
                        TLVResources.FieldSelectionNotUnique,
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
                // if applicable, line ID and line name fields must not be the same
                if (chkIncludeLineColumns.Checked && Model.ResultedNetwork.LineIdFieldName == Model.ResultedNetwork.LineNameFieldName)
                {
                    MessageBox.Show(string.Format(TLVResources.FieldAndMessage, TLVResources.LineID, TLVResources.SelectUniqueField),
                        TLVResources.FieldSelectionNotUnique,
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
                // check that route ID field is not present in field list
                if (Model.ResultedNetwork.RouteFieldNames.IsEmpty() || 
                    (Model.ResultedNetwork.RouteFieldNames.Count == 1 && Model.ResultedNetwork.RouteFieldNames[0].Name != Model.ResultedNetwork.PersistedFeatureClassRouteIdFieldName))
                {
                    var nfn = new NetworkFieldName();
                    nfn.Name = Model.ResultedNetwork.PersistedFeatureClassRouteIdFieldName;
                    Model.ResultedNetwork.RouteFieldNames.Clear();
                    Model.ResultedNetwork.RouteFieldNames.Add(nfn);
                }

                // Check that there are no invalid characters
                var rex = new Regex(@"[^\w_]");
                if (rex.IsMatch(Model.ResultedNetwork.PersistedFeatureClassRouteIdFieldName)
                    || rex.IsMatch(Model.ResultedNetwork.FromDateFieldName)
                    || rex.IsMatch(Model.ResultedNetwork.ToDateFieldName)
                    || (!string.IsNullOrEmpty(Model.ResultedNetwork.RouteNameFieldName) && rex.IsMatch(Model.ResultedNetwork.RouteNameFieldName))
                    || (Model.ResultedNetwork.SupportsLines && (rex.IsMatch(Model.ResultedNetwork.LineNameFieldName)
                    || rex.IsMatch(Model.ResultedNetwork.LineOrderFieldName)
                    || rex.IsMatch(Model.ResultedNetwork.LineIdFieldName))))
                {
                    MessageBox.Show(TLVResources.FieldNameSpecialCharactersNotAllowed,
                            TLVResources.FieldNameSpecialCharacters,
                            MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }

            }
            catch (Exception ex)
            {
                MessageBoxHelper.ShowErrorMesssageBox(Logger, ex, TLVResources.ValidationError);
                return false;
            }
            return true;
        }
        
        /// <summary>
        /// Attaching this handler replaces the grid's default data-error dialog with a message
        /// giving the zero-based row and column indexes; only the route grid has it attached.
        /// </summary>
        private void dgvRouteFields_DataError(object sender, DataGridViewDataErrorEventArgs e)
        {
            MessageBox.Show(string.Format(TLVResources.FieldMappingErrorRowColumnValue, 
                e.RowIndex, e.ColumnIndex));
        }
    }
}
