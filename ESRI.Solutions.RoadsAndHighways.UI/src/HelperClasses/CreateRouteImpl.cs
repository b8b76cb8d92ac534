/*
 * Backs a route-creation form. It fills a two-column DataGridView with one row per editable
 * attribute of the network feature class, the label in column 0 and the value in column 1, then
 * validates, refills and reads those cells, and checks the proposed route id, route name, time
 * range and centerline geometry. Column-0 cells carry the IField in Tag. Column-1 cells carry it
 * only when editable, and later methods use this to tell user-entered values from locked route id
 * cells. Coded-value domains become combo cells bound to a List<CodedValue> that shows Name, and
 * GetCellValue maps the shown name back to its code. SetupRouteAttributesDataGridView must build
 * the rows before the other grid methods, which index them by row and column 1.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ESRI.ArcGIS.Editor;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.AdvancedLRS.UI.Utils;
using ESRI.Solutions.RoadsAndHighways.Core;
using ESRI.Solutions.RoadsAndHighways.Core.Helpers;
using ESRI.Solutions.RoadsAndHighways.UI.Properties;
using NLog;

namespace ESRI.Solutions.RoadsAndHighways.UI.HelperClasses
{
    public class CreateRouteImpl
    {
        #region Implementation of private variables

        /// <summary>
        /// Used by the catch blocks, which swallow the exception after logging it. Callers then see
        /// false, DBNull or a partly filled grid instead of an exception.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Supplies the feature workspace for DomainManager lookups and is passed to
        /// NetworkRouteRepository for the route queries.
        /// </summary>
        private readonly Lrs _lrs;
        /// <summary>
        /// Source of the route id component fields, the date and persisted route id field names,
        /// the route name settings, the field separator and GetRouteId.
        /// </summary>
        private readonly Network _network;
        /// <summary>
        /// The feature class whose Fields become grid rows; it is also cast to ISubtypes and
        /// searched with FindField during route id validation.
        /// </summary>
        private readonly IFeatureClass _networkFC;

        #endregion

        #region Constructor implementation

        /// <summary>
        /// Stores the three references without checking them; a null one fails on first use inside
        /// a method's try block and is logged there.
        /// </summary>
        public CreateRouteImpl(Lrs lrs, Network network, IFeatureClass networkFC)
        {
            _lrs = lrs;
            _network = network;
            _networkFC = networkFC;
        }

        #endregion

        #region Implementation of public methods

        /// <summary>
        /// Builds one row per editable field of _networkFC. Fields of unsupported types,
        /// non-editable fields, the From/To date fields and the persisted route id field are left
        /// out. includeRouteIdFields false also drops the fields that make up the route id.
        /// </summary>
        public void SetupRouteAttributesDataGridView(DataGridView dgvRouteAttributes, bool includeRouteIdFields = true)
        {
            try
            {
                // Clearing first means a repeated call rebuilds the grid rather than appending a
                // second set of rows.
                dgvRouteAttributes.Rows.Clear();
                var fields = _networkFC.Fields;
                var routeNameFields = _network.GetRouteFieldNames();
                // Populate data grid view attribute values table
                for (var i = 0; i < fields.FieldCount; i++)
                {
                    var field = fields.Field[i];

                    // Omit unsupported data types
                    if (field.Type == esriFieldType.esriFieldTypeOID ||
                        field.Type == esriFieldType.esriFieldTypeGeometry ||
                        field.Type == esriFieldType.esriFieldTypeBlob ||
                        field.Type == esriFieldType.esriFieldTypeRaster ||
                        field.Type == esriFieldType.esriFieldTypeXML ||
                        field.Type == esriFieldType.esriFieldTypeGlobalID || 
                        !field.Editable ||
                        field.Name.Equals(_network.FromDateFieldName, StringComparison.InvariantCultureIgnoreCase) ||
                        field.Name.Equals(_network.ToDateFieldName, StringComparison.InvariantCultureIgnoreCase) || 
                        field.Name.Equals(_network.PersistedFeatureClassRouteIdFieldName, StringComparison.InvariantCultureIgnoreCase)) continue;

                    // Add cell to data grid view row as NewRow() && RouteId Field check
                    var isRouteNameField = routeNameFields.Exists(f => f != null && f.Name.IsEqual(field.Name, StringComparison.OrdinalIgnoreCase));
                    if (!isRouteNameField || includeRouteIdFields)
                    {
                        // Name is route id field && unique, populate with route id
                        var isAutoGenRouteNameField = !string.IsNullOrEmpty(_network.RouteNameFieldName) &&
                                      _network.AutoGenerateRouteName &&
                                      field.Name.IsEqual(_network.RouteNameFieldName, StringComparison.OrdinalIgnoreCase);
                       
                        var dcRow = new DataGridViewRow();
                        // The label cell always keeps the field in Tag. UpdateRouteIdCells and
                        // ResetSubtypeDependentCells read it from here, so they also reach rows
                        // whose value cell is locked.
                        var dcFieldNameCell = new DataGridViewTextBoxCell { Value = field.AliasName, Tag = field };
                        dcRow.Cells.Add(dcFieldNameCell);

                        // Prevent cell being selected, make field named cell grey
                        dcFieldNameCell.Style.BackColor = Color.LightGray;
                        dcFieldNameCell.ReadOnly = true;

                        DataGridViewCell dcFieldValueCell;
                        // Route id parts get a text cell even when their field has a coded domain.
                        // UpdateRouteIdCells later writes the resolved display name into that cell
                        // as plain text.
                        if (field.Domain is ICodedValueDomain && !isRouteNameField) // route id fields may have code value domains
                        {
                            // coded value, coded value && alias (name && desc)
                            var dcComboBox = new DataGridViewComboBoxCell();
                            dcFieldValueCell = dcComboBox;
                            AssignComboBoxCellDefaultValue(field, dcComboBox);
                        }
                        else
                        {
                            // non coded value text box cell with default value
                            var dcTextCell = new DataGridViewTextBoxCell { Value = field.DefaultValue };
                            dcFieldValueCell = dcTextCell;
                            if (field.Type == esriFieldType.esriFieldTypeString)
                                dcTextCell.MaxInputLength = field.Length;
                        }
                        dcRow.Cells.Add(dcFieldValueCell);
                        dgvRouteAttributes.Rows.Add(dcRow);

                        // Locked value cells get no Tag. ValidateCellValue, UpdateOptionalCells
                        // and ValidateRouteName see no field on them and skip them, so only Tagged
                        // cells count as user input.
                        if (isRouteNameField || isAutoGenRouteNameField)
                        {
                            dcFieldValueCell.Style.BackColor = Color.LightGray;
                            dcFieldValueCell.ReadOnly = true;
                        }
                        else
                        {
                            dcFieldValueCell.Tag = field;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure part way through leaves the rows added so far in the grid.
                Logger.ErrorException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Checks one edited value cell against its field. It returns false with a ready-to-show
        /// msg built from the row's label, and true for anything it does not check.
        /// </summary>
        public bool ValidateCellValue(DataGridView dgvRouteAttributes, int columnIndex, int rowIndex, out string msg)
        {
            msg = String.Empty;
            try
            {
                // Only validate fields
                if (columnIndex != 1 || rowIndex < 0)
                    return true;

                // Get cell
                var cell = dgvRouteAttributes[1, rowIndex];
                var field = cell.Tag as IField;
                // Locked route id and route name cells have no Tag and always pass.
                if (field == null) return true;

                // Get value
                var value = cell.EditedFormattedValue as string;
                if (string.IsNullOrEmpty(value))
                {
                    // Empty is rejected when the field is Required or not nullable; the message
                    // names the field by the alias shown in column 0.
                    if (field.Required || !field.IsNullable)
                    {
                        msg = String.Format(Resources.ValueCannotBeEmpty,
                                            dgvRouteAttributes[0, rowIndex].Value.ToString());
                        return false;
                    }

                    // Null values are valid
                    return true;
                }

                // Coded values are valid
                var combo = cell as DataGridViewComboBoxCell;
                // A combo can only hold entries from its domain list, so the type checks below
                // apply to text cells only.
                if (combo != null)
                    return true;

                // Nullable value provided, validate
                if (field.Type == esriFieldType.esriFieldTypeSmallInteger)
                {
                    short ival;
                    if (!short.TryParse(value, out ival))
                    {
                        msg = String.Format(Properties.Resources.ValueNotSmallInt,
                                            dgvRouteAttributes[0, rowIndex].Value.ToString());
                        return false;
                    }
                }
                else if (field.Type == esriFieldType.esriFieldTypeInteger)
                {
                    int ival;
                    if (!int.TryParse(value, out ival))
                    {
                        msg = String.Format(Properties.Resources.ValueNotInteger,
                                            dgvRouteAttributes[0, rowIndex].Value.ToString());
                        return false;
                    }
                }
                else if (field.Type == esriFieldType.esriFieldTypeDouble || field.Type == esriFieldType.esriFieldTypeSingle)
                {
                    double dval;
                    if (!double.TryParse(value, out dval))
                    {
                        msg = string.Format(Properties.Resources.ValueNotDouble,
                                            dgvRouteAttributes[0, rowIndex].Value.ToString());
                        return false;
                    }
                }
                else if (field.Type == esriFieldType.esriFieldTypeDate)
                {
                    DateTime tval;
                    if (!GlobalizationHelper.TryParse(value, out tval))
                    {
                        msg = String.Format(Resources.ValueNotDateFormat,
                            dgvRouteAttributes[0, rowIndex].Value.ToString(), GlobalizationHelper.GetDateFormat());
                        return false;
                    }
                }
                // Other types, such as strings and GUIDs, pass once non-empty; string length is
                // already held by MaxInputLength.
                return true;
            }
            catch (Exception ex)
            {
                Logger.ErrorException(ex.Message, ex);
                // An exception counts as invalid, and msg stays empty.
                return false;
            }
        }

        /// <summary>
        /// Fills the route id cells from fieldValues, which maps field names to stored codes as
        /// strings. Each code is turned into the text a user expects: a subtype name or a coded
        /// value's name.
        /// </summary>
        public bool UpdateRouteIdCells(DataGridView dgvRouteAttributes, Dictionary<string, string> fieldValues)
        {
            try
            {
                // No values means nothing to change, which counts as success.
                if (fieldValues == null) return true;

                var domainManager = new DomainManager(_lrs.FeatureWorkspace as IWorkspaceDomains);
                var subtypes = _networkFC as ISubtypes;
                // Subtype-aware lookups are used only when the class is subtyped and the
                // dictionary also carries the subtype field's value.
                var hasSubtype = subtypes != null && subtypes.HasSubtype &&
                                 fieldValues.ContainsKey(subtypes.SubtypeFieldName);
                var subtypeCode = 0;

                if (hasSubtype)
                {
                    string subtypeString;
                    fieldValues.TryGetValue(subtypes.SubtypeFieldName, out subtypeString);
                    // If the subtype string does not parse, subtypeCode stays 0 and the domains of
                    // subtype 0 are used.
                    int.TryParse(subtypeString, out subtypeCode);
                }

                // Update grid view table field values
                for (var i = 0; i < dgvRouteAttributes.RowCount; i++)
                {
                    // Clear existing field values to reset entire set
                    if (dgvRouteAttributes[1, i].ReadOnly) dgvRouteAttributes[1, i].Value = "";

                    var routeField = dgvRouteAttributes[0, i].Tag as IField;
                    // Rows are matched to dictionary keys by the field Name held in the label
                    // cell's Tag.
                    if (routeField == null || !fieldValues.ContainsKey(routeField.Name)) continue;
                    
                    // Lookup coded value name, assumption is no duplicate field names in FC
                    var value = fieldValues[routeField.Name];

                    // Subtypes things
                    if (hasSubtype)
                    {
                        // Are we updating the subtype field, get subtype field name
                        if (subtypes.SubtypeFieldName.IsEqual(routeField.Name, StringComparison.OrdinalIgnoreCase))
                        {
                            var subtypeName = "";
                            // The subtype code is shown as its subtype name; if the code has no
                            // name, the raw code string stays.
                            if (subtypes.TryGetValue(subtypeCode, out subtypeName))
                            {
                                value = subtypeName;   
                            }
                        }
                        else
                        {
                            // Subtype field is another property, like tovalue.
                            var domainObj = subtypes.get_Domain(subtypeCode, routeField.Name);
                            var codedValDomainAsCVD = domainObj as ICodedValueDomain;
                            if (codedValDomainAsCVD != null)
                            {
                                for (int k = 0; k < codedValDomainAsCVD.CodeCount; k++)
                                {
                                    if (value == codedValDomainAsCVD.get_Value(k).ToNullableString())
                                    {
                                        value = codedValDomainAsCVD.get_Name(k);
                                        break;
                                    }
                                }
                            }
                                //we did not find a domain in subtypes but the main class has a coded value domain for the field
                            else if (routeField.Domain is ICodedValueDomain && value != null)
                            {
                                var cvs = domainManager.GetCodedValueDomain(routeField.Domain.Name);
                                var foundCode = cvs.Find(cv => (cv.Value.ToNullableString() == value));
                                if (foundCode != null) value = foundCode.Name;
                            }
                        }
                    }
                    else
                    {
                        //if the FC is not subtyped but the field has a coded value domain then we need to set the code to the alias
                        if (routeField.Domain is ICodedValueDomain && value != null)
                        {
                            var cvs = domainManager.GetCodedValueDomain(routeField.Domain.Name);
                            var foundCode = cvs.Find(cv => (cv.Value.ToNullableString() == value));
                            if (foundCode != null) value = foundCode.Name;
                        }
                    }

                    // The translated or raw value is written whether or not a lookup succeeded.
                    dgvRouteAttributes[1, i].Value = value;
                }
                return true;
            }
            catch (Exception ex)
            {
                Logger.ErrorException(ex.Message, ex);
                return false;
            }
        }
        
        /// <summary>
        /// After the subtype value changes, rebuilds every editable value cell so it uses the
        /// domain that subtype assigns to its field. A coded domain gives a combo cell, and no
        /// domain gives a text cell.
        /// </summary>
        public bool ResetSubtypeDependentCells(DataGridView dgvRouteAttributes, Dictionary<string, string> fieldValues)
        {
            try
            {
                if (fieldValues == null) return true;

                var domainManager = new DomainManager(_lrs.FeatureWorkspace as IWorkspaceDomains);
                var subtypes = _networkFC as ISubtypes;
                var hasSubtype = subtypes != null && subtypes.HasSubtype &&
                                 fieldValues.ContainsKey(subtypes.SubtypeFieldName);
                var subtypeCode = 0;

                if (hasSubtype)
                {
                    string subtypeString;
                    fieldValues.TryGetValue(subtypes.SubtypeFieldName, out subtypeString);
                    int.TryParse(subtypeString, out subtypeCode);
                }
                else return true;

                for (var i = 0; i < dgvRouteAttributes.RowCount; i++)
                {
                    // Locked route id cells keep their cell type; the field for each row comes
                    // from the label cell's Tag.
                    if (dgvRouteAttributes[1, i].ReadOnly) continue;
                    var curValue = dgvRouteAttributes[1, i].EditedFormattedValue as string;
                    var routeField = dgvRouteAttributes[0, i].Tag as IField;

                    var domainObj = subtypes.get_Domain(subtypeCode, routeField.Name);
                    var codedValDomain = domainObj as ICodedValueDomain;
                    if (codedValDomain == null)
                    {
                        // The replacement text cell carries the current text and the field in Tag,
                        // so validation and GetCellValue keep treating it as editable.
                        var dcTextCell = new DataGridViewTextBoxCell {Tag = routeField, Value = curValue};
                        if (routeField.Type == esriFieldType.esriFieldTypeString)
                            dcTextCell.MaxInputLength = routeField.Length;
                        dgvRouteAttributes[1, i] = dcTextCell;
                        continue;
                    }

                    // Lookup coded value name, assumptions are edit datagridview cells are strings && no duplicate field names
                    var cvdomain = domainManager.GetCodedValueDomain(((IDomain) codedValDomain).Name);
                    // The cell's current text is compared with each code's string form. On a match
                    // that code's name is selected, otherwise the first entry of the new domain.
                    var foundCode = cvdomain.Find(cv => cv.Value.ToNullableString() == curValue);
                    // This list has no "<null>" entry inserted, unlike the lists built by
                    // AssignComboBoxCellDefaultValue.
                    var combo = new DataGridViewComboBoxCell {Tag = routeField, DataSource = cvdomain, DisplayMember = "Name"};
                    if (foundCode != null)
                        combo.Value = foundCode.Name;
                    else if (cvdomain.Count > 0)
                        combo.Value = cvdomain[0].Name;
                    dgvRouteAttributes[1, i] = combo;
                }
                return true;
            }
            catch (Exception ex)
            {
                Logger.ErrorException(ex.Message, ex);
                return false;
            }
        }

        /// <summary>
        /// Copies attribute values from an existing feature into the editable value cells. Each
        /// cell is matched to a feature field by name or alias, and the first matching field wins.
        /// </summary>
        public bool UpdateOptionalCells(DataGridView dgvRouteAttributes, IFeature feature)
        {
            try
            {
                if (feature == null) return true;

                // Update grid view table field values
                for (var i = 0; i < dgvRouteAttributes.RowCount; i++)
                {
                    var dataCell = dgvRouteAttributes[1, i];
                    var routeField = dataCell.Tag as IField;
                    // Locked cells and cells without a field are left untouched.
                    if (dataCell.ReadOnly || routeField == null) continue;

                    var fieldName = routeField.Name;
                    var aliasName = routeField.AliasName;
                    var fieldType = routeField.Type;
                    var fieldLength = routeField.Length;
                    var textCell = dataCell as DataGridViewTextBoxCell;
                    var correctCell = dataCell as DataGridViewComboBoxCell;

                    // A feature field is taken when its alias equals the cell field's alias. It is
                    // also taken when its type matches and its name equals the cell field's name
                    // or alias, or its alias equals the cell field's name.
                    for (var j = 0; j < feature.Fields.FieldCount; j++)
                    {
                        routeField = feature.Fields.Field[j];
                        if (((fieldType != routeField.Type) ||
                            (!routeField.Name.Equals(fieldName, StringComparison.InvariantCultureIgnoreCase) && 
                             !routeField.Name.Equals(aliasName, StringComparison.InvariantCultureIgnoreCase) && 
                             !routeField.AliasName.Equals(fieldName, StringComparison.InvariantCultureIgnoreCase))) && 
                             !routeField.AliasName.Equals(aliasName, StringComparison.InvariantCultureIgnoreCase))
                        {
                            continue;
                        }

                        // For a text cell, a DBNull value clears the cell. A string longer than
                        // the field length is cut, e.g. 60 characters into a length-50 field keep
                        // the first 50.
                        var fval = feature.Value[j];
                        if (textCell != null)
                        {
                            if (fval == DBNull.Value)
                            {
                                textCell.Value = null;
                                break;
                            }
                            var sval = fval.ToString();
                            if (fieldType == esriFieldType.esriFieldTypeString && sval.Length > fieldLength)
                            {
                                textCell.Value = sval.Substring(0, fieldLength);
                                break;
                            }
                            textCell.Value = sval;
                            break;
                        }
                        // For a combo, a null value leaves the selection alone. A code with no
                        // entry in the bound list also leaves it unchanged; otherwise that entry's
                        // name is selected.
                        if (correctCell != null && !fval.IsNullOrDBNull())
                        {
                            var sval = fval.ToString();
                            var cvdomain = correctCell.DataSource as List<CodedValue>;
                            if (cvdomain == null) break;
                            var foundCode = cvdomain.Find(cv => (cv.Value.ToNullableString() == sval));
                            if (foundCode == null) break;
                            dgvRouteAttributes[1, i].Value = foundCode.Name;
                            break;
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                Logger.ErrorException(ex.Message, ex);
                return false;
            }
        }

        /// <summary>
        /// Returns true when a stored route matches the given route id, or all the given route id
        /// parts, and its From/To dates overlap startDate..toDate.
        /// </summary>
        public bool RouteOverlapsInTime(IHighwaysToolsShared ext, List<string> routeIdValues, string routeId, DateTime? startDate, DateTime? toDate)
        {
            try
            {
                // Create a query filter to where conditions where...
                var sameRouteFc = DynamicFeatureClass.GetNetworkFeatureClass(_lrs, _network, null);
                // The persisted route id field is read from the network feature class to decide
                // whether its value needs string quoting.
                var i = sameRouteFc.Fields.FindField(_network.PersistedFeatureClassRouteIdFieldName);
                var routeIdField = sameRouteFc.Fields.get_Field(i);
                var isStringField = (routeIdField.Type == esriFieldType.esriFieldTypeString ||
                                  routeIdField.Type == esriFieldType.esriFieldTypeGUID);
                // The clause starts with the full route id term followed by " OR "; a null routeId
                // is passed on as null.
                var whereClause = routeIdField.Name + " = " + (routeId == null ? null : routeId.EscapeSingleQuotes()).Enquote(isStringField) + " OR ";
                
                // Compose where clauses and wrap them in quotes for string types
                var routeIdFields = ext.GetRouteIdFields();
                // Component terms are added only for multi-field route ids. routeIdValues is read
                // by position, so it needs at least as many entries as there are fields. A null
                // part becomes an "is null" test.
                if (routeIdFields != null && routeIdFields.Count > 1)
                {
                    for (var j = 0; j < routeIdFields.Count; j++)
                    {
                        routeIdField = routeIdFields.ElementAt(j);
                        var value = routeIdValues[j];
                        isStringField = (routeIdField.Type == esriFieldType.esriFieldTypeString ||
                                  routeIdField.Type == esriFieldType.esriFieldTypeGUID);
                        if (value == null)
                            whereClause += routeIdField.Name + " is null AND ";
                        else
                            whereClause += routeIdField.Name + " = " + value.EscapeSingleQuotes().Enquote(isStringField) + " AND ";
                    }
                }
                // Cutting 4 characters removes the trailing " OR " whole, or the "AND " of a
                // trailing " AND ". For example "ID = x OR F1 = a AND F2 is null AND " ends as "ID
                // = x OR F1 = a AND F2 is null ".
                whereClause = whereClause.Substring(0,whereClause.Length-4);

                // ComReleaser releases the query filter's COM object when the using block ends.
                using (var releaser = new ComReleaser())
                {
                    // construct query.
                    var queryFilter = new QueryFilterClass { WhereClause = whereClause };
                    releaser.ManageLifetime(queryFilter);

                    // Search class to get list of features which match routeid field values and overlap in validity times
                    var routeRepository = new NetworkRouteRepository(_lrs, _network.NetworkId);
                    // Any returned route whose From/To span overlaps the requested one is enough;
                    // the dates are handed to TimeSpansOverlap as nullable values.
                    var overlapIds = routeRepository.GetMultipleAsList(queryFilter);
                    if (overlapIds != null)
                        return
                            overlapIds.Any(
                                o =>
                                GenericUtils.TimeSpansOverlap(startDate, toDate, o.FromDate, o.ToDate));
                }
                // Reached when the repository returns no list, which counts as no overlap.
                return false;
            }
            catch (Exception ex)
            {
                Logger.ErrorException(ex.Message, ex);
                return false;
            }
        }
        
        /// <summary>
        /// Returns true when any centerline's parts intersect each other, or when two different
        /// centerlines cross or overlap.
        /// </summary>
        public bool CenterlinesSelfIntersect(List<Centerline> centerlines)
        {
            try
            {
                if (centerlines == null) return false;
                
                // Look for any single input geometry self intersection
                for (var i = 0; i < centerlines.Count; i++)
                {
                    // Shapes are cloned so the checks, and the Simplify calls below, never alter
                    // the caller's centerlines.
                    var geom = centerlines[i].Shape.Clone();
                    if (PolylineSelfIntersect(geom as IPolyline))
                        return true;
                }

                // Compare each geometry to the others
                for (var i = 0; i < centerlines.Count - 1; i++)
                {
                    // Each pair is compared once, i<j, on simplified clones.
                    var geom1 = centerlines[i].Shape.Clone();
                    geom1.Simplify(true, true);

                    for (var j = i + 1; j < centerlines.Count; j++)
                    {
                        var geom2 = centerlines[j].Shape.Clone();
                        geom2.Simplify(true, true);
                        
                        var relOper = geom1 as IRelationalOperator;
                        // Lines that meet only at their boundaries, such as two centerlines joined
                        // end to end, touch and pass. An X-shaped crossing or a shared stretch
                        // returns true.
                        if (!relOper.Disjoint(geom2) && !relOper.Touches(geom2))
                        {
                            if (relOper.Crosses(geom2) || relOper.Overlaps(geom2))
                                return true;
                        }
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                Logger.ErrorException(ex.Message, ex);
                return false;
            }
        }
        
        /// <summary>
        /// Turns a value cell into what is stored in the field: DBNull for empty text, the text
        /// itself for a text cell, or the code whose Name matches a combo's text.
        /// </summary>
        public object GetCellValue(DataGridViewCell cell)
        {
            try
            {
                // Empty or non-string text becomes DBNull rather than an empty string.
                object value = DBNull.Value;
                var strValue = cell.EditedFormattedValue as string;
                if (!string.IsNullOrEmpty(strValue)) value = strValue;

                var combo = cell as DataGridViewComboBoxCell;
                if (combo == null) return value;
                
                // Find the code value corresponding to the text in the combo box, DataGridViewComboBox cells don't have BoxValue.
                var cvdomain = combo.DataSource as List<CodedValue>;
                var icode = 0;
                foreach (var cv in cvdomain)
                {
                    if (cv.Name != strValue)
                    {
                        icode++;
                        continue;
                    }
                    // Only the "<null>" entry that AssignComboBoxCellDefaultValue inserts at index
                    // 0 meets all three tests, and choosing it stores DBNull.
                    if (icode == 0 && string.IsNullOrEmpty(cv.Value.ToNullableString()) && cv.Name == Resources.LessNullGreater)
                    {
                        // If it's the null entry where the property has no domain, return null rather than the empty string
                        return DBNull.Value;
                    }
                    // The code object itself is returned, e.g. an integer for an integer domain,
                    // not its name.
                    return cv.Value;
                }

                // A combo text found in no entry is returned as that text; if DataSource is not a
                // List<CodedValue>, the foreach throws and the catch returns DBNull.
                return value;
            }
            catch (Exception ex)
            {
                Logger.ErrorException(ex.Message, ex);
                return DBNull.Value;
            }
        }

        /// <summary>
        /// Checks the route id parts against the network's route id fields and shows a message box
        /// for the first rule broken. It returns true only when the composed route id passes.
        /// </summary>
        public bool ValidateRouteIdString(IHighwaysToolsShared ext, List<string> routeIdValues)
        {
            var retVal = false;
            // IfNotNull yields null when the extension or its network is missing, and the
            // per-field loop is then skipped.
            var routeIdFields = ext.IfNotNull(x => x.Network).IfNotNull(network => network.GetRouteFieldNames());
            var extensionFields = ext.IfNotNull(x => x.GetRouteIdFields());
            var fieldCount = 0;
            var totallength = 0;
            if (routeIdFields != null)
            {
                fieldCount = routeIdFields.Count;
                for (var i = 0; i < fieldCount; i++)
                {
                    var networkFieldName = routeIdFields[i];
                    var value = routeIdValues[i];
                    var fixedLength = networkFieldName.FixedLength;
                    var field = extensionFields.FirstOrDefault(f => f != null && f.Name.IsEqual(networkFieldName.Name, StringComparison.OrdinalIgnoreCase));
                    // A field with no configured fixed length falls back to its database length.
                    // totallength sums these, e.g. parts of 4 and 6 give 10.
                    if (fixedLength == 0 && field != null)
                        fixedLength = field.FieldLength();
                    totallength += fixedLength;
                    if (fieldCount > 1)
                    {
                        // With several parts, each part must be non-empty unless nulls are
                        // allowed. A fixed-length string part without padding must have exactly
                        // that length, e.g. "12" fails a fixed length of 3.
                        if ((!networkFieldName.IsNullAllowed && string.IsNullOrEmpty(value)) ||
                            (field != null && field.Type == esriFieldType.esriFieldTypeString && value != null &&
                             !networkFieldName.IsPaddingEnabled &&
                             networkFieldName.IsFixedLength && value.Length != networkFieldName.FixedLength))
                        {
                            MsgHelper.ShowProblemMesssage(Resources.InvalidRouteId, Resources.RouteIdValidation);
                            return retVal;
                        }
                    }
                }
            }
            // The full route id is composed from the parts here and checked as a whole below.
            var routeId = _network.GetRouteId(routeIdValues);
            if (fieldCount == 1)
            {
                // one field, data driven, check for invalid chars
                if (routeIdValues.IsEmpty()) return false;
                if (routeId.Length > totallength)
                {
                    MsgHelper.ShowProblemMesssage(
                        Resources.RouteIDGreaterThanFieldLength, Resources.RouteIdValidation);
                    return false;
                }
                else return true;

            }

            // The separator is read from ext.Network directly.
            var separator = ext.Network.FieldSeparator;
            if (!string.IsNullOrWhiteSpace(separator))
            {
                // Only the separator's first character is used. n fields need at least n-1
                // separators, so "A-B" passes for two fields and "AB" fails.
                var separatorCharacter = separator[0];
                var count = routeId.Count(f => f == separatorCharacter);
                retVal = true;
                if (count < fieldCount - 1)
                {
                    MsgHelper.ShowProblemMesssage(Resources.RouteIDNotHaveEnoughEntries,
                        Resources.RouteIdValidation);
                    retVal = false;
                }
            }
            else
            {
                // Without a separator the parts are joined directly, so the whole id must fit the
                // summed lengths. A message is shown on failure, but the per-field value checks
                // still run.
                if (routeId.Length > totallength)
                {
                    MsgHelper.ShowProblemMesssage(Resources.RouteIDTooManyCharacters,
                        Resources.RouteIdValidation);
                }
                else retVal = true;
                // check composite string for query string chars
                string errorMessage;
                // Each part is checked against its own field in _networkFC, and the collected
                // messages are shown together.
                if (ext.IfNotNull(x => x.Network) != null &&
                    !ValidateRouteIdNoSep(routeIdValues, out errorMessage))
                {
                    MsgHelper.ShowProblemMesssage(errorMessage, Resources.RouteIdValidation);
                    retVal = false;
                }
            }

            return retVal;
        }

        /// <summary>
        /// When users type the route name, checks that it is non-empty and that no other route, one
        /// with a different route id, already has it; msg names the route that holds it.
        /// </summary>
        public bool ValidateRouteName(DataGridView dgvRouteAttributes, string routeId, out string msg)
        {
            msg = string.Empty;
            try
            {
                if (string.IsNullOrEmpty(_network.RouteNameFieldName) || _network.AutoGenerateRouteName) return true;

                // Update grid view table field values
                for (var i = 0; i < dgvRouteAttributes.RowCount; i++)
                {
                    var dataCell = dgvRouteAttributes[1, i];
                    var routeField = dataCell.Tag as IField;
                    if (dataCell.ReadOnly || routeField == null) continue;
                    // Only the editable cell of the route name field is checked; other rows are
                    // skipped.
                    if (!routeField.Name.IsEqual(_network.RouteNameFieldName, StringComparison.OrdinalIgnoreCase)) continue;

                    // we got it!
                    var routeName = dataCell.Value == null ? null : dataCell.Value.ToString();
                    if (string.IsNullOrEmpty(routeName))
                    {
                        msg = Resources.RouteNameCannotBeEmpty;
                        return false;
                    }

                    var queryFilter = new QueryFilterClass();
                    // Routes with this name but a different persisted route id are searched, so
                    // editing an existing route does not clash with itself.
                    queryFilter.WhereClause = _network.RouteNameFieldName + " = " + routeName.EscapeSingleQuotes().Enquote(true) +
                                              " AND " + _network.PersistedFeatureClassRouteIdFieldName + " <> " + routeId.EscapeSingleQuotes().Enquote(true);
                    var routeRepository = new NetworkRouteRepository(_lrs, _network.NetworkId);
                    var retval = routeRepository.GetMultipleAsList(queryFilter);
                    if (retval.IsEmpty()) continue;

                    // The first conflicting route's id is quoted in the message.
                    msg = string.Format(Resources.RouteNameNotUnique, routeName, retval[0].RouteId);
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                Logger.ErrorException(ex.Message, ex);
                return false;
            }
        }

        #endregion

        #region Implementation of private methods

        /// <summary>
        /// Binds the field's coded values to the combo and selects the entry that matches the field
        /// default. It inserts a "&lt;null&gt;" entry at index 0 when the field is nullable.
        /// </summary>
        private void AssignComboBoxCellDefaultValue(IField field, DataGridViewComboBoxCell comboBoxCell)
        {
            try
            {
                var domainManager = new DomainManager(_lrs.FeatureWorkspace as IWorkspaceDomains);
                var codedValues = domainManager.GetCodedValueDomain(field.Domain.Name);
                if (field.IsNullable)
                {
                    // This placeholder entry has an empty value; GetCellValue recognises it by
                    // position, value and name and stores DBNull.
                    var nullCv = new CodedValue { Name = Resources.LessNullGreater, Value = string.Empty };
                    codedValues.Insert(0, nullCv);
                }

                comboBoxCell.DataSource = codedValues;
                comboBoxCell.DisplayMember = "Name";

                // With no default, the first entry is selected, which is the "<null>" entry for
                // nullable fields.
                if (field.DefaultValue == null || string.IsNullOrEmpty(field.DefaultValue.ToString()))
                {
                    if (codedValues.Count > 0)
                        comboBoxCell.Value = codedValues[0].Name;//assign the first value
                    return;
                }

                if (field.Type == esriFieldType.esriFieldTypeInteger ||
                    field.Type == esriFieldType.esriFieldTypeSmallInteger)
                {
                    var ival = Convert.ToInt32(field.DefaultValue);
                    // Integer defaults are compared numerically. Entries with an empty value, such
                    // as "<null>", are skipped before Convert.ToInt32 sees them. With no match, no
                    // entry is selected.
                    foreach (var value in codedValues.Where(value => ((value != null) && !string.IsNullOrEmpty(Convert.ToString(value.Value)) && (Convert.ToInt32(value.Value) == ival))))
                    {
                        comboBoxCell.Value = value.Name;
                        return;
                    }
                }
                else
                {
                    var sval = Convert.ToString(field.DefaultValue);
                    // Other types compare the default and each code as strings.
                    foreach (var value in codedValues.Where(value => (value != null) && (Convert.ToString(value.Value) == sval)))
                    {
                        comboBoxCell.Value = value.Name;
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.ErrorException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Returns true when two parts of one polyline meet in ways beyond a single shared point. A
        /// single-part line returns false.
        /// </summary>
        private bool PolylineSelfIntersect(IPolyline polyline)
        {
            try
            {
                var geomColl = polyline as IGeometryCollection;
                if ((geomColl == null) || (geomColl.GeometryCount < 2))
                    return false;

                for (var partNo = 0; partNo <= (geomColl.GeometryCount - 2); partNo++)
                {
                    // Parts are copied into standalone polylines so each can be used as a
                    // topological operator.
                    var lastPart = ExtractPartFromPolyline(polyline, partNo);
                    if (lastPart == null)
                        continue;

                    var topOp = lastPart as ITopologicalOperator;
                    if (topOp == null) continue;

                    for (var partNo2 = partNo + 1; partNo2 < geomColl.GeometryCount; partNo2++)
                    {
                        var nextPart = ExtractPartFromPolyline(polyline, partNo2);
                        // Only the point intersections of the two parts are computed.
                        var intrsct = topOp.Intersect(nextPart, esriGeometryDimension.esriGeometry0Dimension);
                        if (intrsct == null || intrsct.IsEmpty) continue;

                        var point = intrsct as IPointCollection;
                        // A single shared point, such as parts joined end to end, is allowed.
                        if (point == null || point.PointCount <= 1) continue;
                        
                        // Two parts meeting at both ends of the second part, e.g. a closed loop
                        // drawn as two parts, are also allowed.
                        if (point.PointCount == 2 && geomColl.GeometryCount == 2) // 2 points && 2 geometries within polyline, both must touch
                        {
                            if (nextPart.FromPoint.TouchesPoint(point.get_Point(0)) && nextPart.ToPoint.TouchesPoint(point.get_Point(1)))
                                continue;
                            if (nextPart.FromPoint.TouchesPoint(point.get_Point(1)) && nextPart.ToPoint.TouchesPoint(point.get_Point(0)))
                                continue;
                        }
                          
                        return true;
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                Logger.ErrorException(ex.Message, ex);
                return false;
            }
        }

        /// <summary>
        /// Copies one part into a new polyline with the source's spatial reference and Z/M
        /// awareness, so operations between parts use the same settings. It returns null for an
        /// index past the last part.
        /// </summary>
        private IPolyline ExtractPartFromPolyline(IPolyline polyline, int partNo)
        {
            try
            {
                var geomColl = polyline as IGeometryCollection;
                if ((geomColl == null) || (partNo > geomColl.GeometryCount - 1))
                    return null;

                var path = geomColl.get_Geometry(partNo) as IPath;
                var onePartPolyline = new PolylineClass();

                var segCol = onePartPolyline as ISegmentCollection;
                onePartPolyline.SpatialReference = polyline.SpatialReference;
                (onePartPolyline as IZAware).ZAware = (polyline as IZAware).ZAware;
                (onePartPolyline as IMAware).MAware = (polyline as IMAware).MAware;
                
                segCol.AddSegmentCollection(path as ISegmentCollection);
                // Simplify prepares the new polyline for the topological operations in
                // PolylineSelfIntersect.
                onePartPolyline.Simplify(true, true);
                return onePartPolyline;
            }
            catch (Exception ex)
            {
                Logger.ErrorException(ex.Message, ex);
                return null;
            }
        }

        /// <summary>
        /// Checks each route id part against its field in _networkFC, matched by position. It
        /// collects one message per problem into errorMessage and returns false when a value fails
        /// or a field is missing.
        /// </summary>
        private bool ValidateRouteIdNoSep(List<string> listOfFldValues, out string errorMessage)
        {
            var retVal = true;
            var errList = new System.Text.StringBuilder();
            var fieldList = _network.GetRouteFieldNames();

            if (fieldList.Count == 1)
            {
                // A single route id field checks only the first value.
                var fieldIdx = _networkFC.FindField(fieldList[0].Name);
                if (fieldIdx != -1)
                {
                    if (!_networkFC.Fields.Field[fieldIdx].CheckFieldValue(listOfFldValues[0]))
                    {
                        errList.AppendLine(string.Format(Resources.ValueInputFailedFieldsCheckValue, fieldList[0].Name) + Environment.NewLine);
                        retVal = false;
                    }
                }
                else
                {
                    errList.AppendLine(string.Format(Resources.ValueFieldNotFound, fieldList[0].Name) + Environment.NewLine);
                    retVal = false;
                }
            }
            else
            {
                var count = 0;
                foreach (var fld in fieldList)
                {
                    var idx = _networkFC.FindField(fld.Name);
                    if (idx > -1)
                    {
                        var field = _networkFC.Fields.Field[idx];
                        // More fields than values adds a "missing" message for each field left
                        // over.
                        if (count < listOfFldValues.Count)
                        {
                            if (!field.CheckFieldValue(listOfFldValues[count]))
                            {
                                errList.AppendLine(string.Format(Resources.ValueInputFailedFieldsCheckValue, fld.Name) + Environment.NewLine);
                                retVal = false;
                            }
                        }
                        else
                        {
                            errList.AppendLine(string.Format(Resources.ValueInputMissing, fld.Name)  + Environment.NewLine);
                        }
                    }
                    else
                    {
                        errList.AppendLine(string.Format(Resources.ValueFieldNotFound, fld.Name) + Environment.NewLine);
                        retVal = false;
                    }
                    count++;
                }
            }
            // AppendLine plus an extra NewLine puts a blank line between messages.
            errorMessage = errList.ToString();
            return retVal;
        }

        #endregion
    }
}
