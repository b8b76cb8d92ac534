/*
 * Fills WinForms combo boxes with the names of geodatabase fields filtered by field type, and
 * picks a default entry from a list of preferred names. Each Populate method clears the box, walks
 * IFields in index order adding the names whose type passes its filter, and then selects index 0
 * if anything was added; most of them can also put an empty string first. SelectItem then moves
 * the selection onto the first item that matches a caller's preferred names. SelectValue does the
 * same kind of matching over a plain string sequence and returns the chosen string instead of
 * touching a control.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;

using System.Windows.Forms;

using ESRI.ArcGIS.Geodatabase;

namespace ESRI.Solutions.AdvancedLRS.UI
{
    static class ComboBoxHelper
    {
        /// <summary>
        /// Accepts string, GlobalID, GUID, double and 32-bit integer fields, plus the ObjectID
        /// field when includeObjectId is set; single and small integer fields are not offered here.
        /// </summary>
        internal static void PopulateIdFieldsList(ComboBox cboToPopulate, IFields fields, bool includeObjectId = false, bool addEmptyChoice = false)
        {
            cboToPopulate.Items.Clear();
            // The empty entry is added first so that it sits at index 0 and becomes the default
            // selection at the end of the method.
            if (addEmptyChoice) cboToPopulate.Items.Add("");
            for (int j = 0; j < fields.FieldCount; j++)
            {
                IField field = fields.get_Field(j);
                if (field.Type == esriFieldType.esriFieldTypeString ||
                    field.Type == esriFieldType.esriFieldTypeGlobalID ||
                    field.Type == esriFieldType.esriFieldTypeGUID ||
                    field.Type == esriFieldType.esriFieldTypeDouble ||
                    field.Type == esriFieldType.esriFieldTypeInteger ||
                    (includeObjectId && (field.Type == esriFieldType.esriFieldTypeOID)) )
                    cboToPopulate.Items.Add(field.Name);
            }
            // Only set when something was added, since assigning index 0 to an empty list throws
            // ArgumentOutOfRangeException; with the empty choice this selects the blank entry,
            // otherwise the first matching field.
            if (cboToPopulate.Items.Count > 0)
                cboToPopulate.SelectedIndex = 0;
        }

        /// <summary>
        /// Unlike PopulateIdFieldsList it offers no empty entry, also accepts single fields, and
        /// only takes double or single fields whose Scale is 0; small integer fields are not
        /// accepted.
        /// </summary>
        internal static void PopulateIdOrDoubleFieldsList(ComboBox cboToPopulate, IFields fields, bool includeObjectId = false)
        {
            cboToPopulate.Items.Clear();
            for (int j = 0; j < fields.FieldCount; j++)
            {
                IField field = fields.get_Field(j);
                if (field.Type == esriFieldType.esriFieldTypeString ||
                    field.Type == esriFieldType.esriFieldTypeGlobalID ||
                    field.Type == esriFieldType.esriFieldTypeGUID ||
                    field.Type == esriFieldType.esriFieldTypeInteger ||
                    (((field.Type == esriFieldType.esriFieldTypeDouble) ||
                    (field.Type == esriFieldType.esriFieldTypeSingle)) && field.Scale == 0)  || // Doubles without decimal places
                    (includeObjectId && (field.Type == esriFieldType.esriFieldTypeOID)))
                    cboToPopulate.Items.Add(field.Name);
            }
            if (cboToPopulate.Items.Count > 0)
                cboToPopulate.SelectedIndex = 0;
        }

        /// <summary>
        /// Accepts the four numeric types double, single, integer and small integer, with no check
        /// on scale, and never the ObjectID field.
        /// </summary>
        internal static void PopulateNumericFieldsList(ComboBox cboToPopulate, IFields fields, bool addEmptyChoice = false)
        {
            cboToPopulate.Items.Clear();
            if (addEmptyChoice) cboToPopulate.Items.Add("");
            for (int j = 0; j < fields.FieldCount; j++)
            {
                IField field = fields.get_Field(j);
                if (field.Type == esriFieldType.esriFieldTypeDouble ||
                    field.Type == esriFieldType.esriFieldTypeInteger ||
                    field.Type == esriFieldType.esriFieldTypeSingle ||
                    field.Type == esriFieldType.esriFieldTypeSmallInteger) 
                    cboToPopulate.Items.Add(field.Name);
            }
            if (cboToPopulate.Items.Count > 0)
                cboToPopulate.SelectedIndex = 0;
        }
        /// <summary>
        /// Populate combobox with integer domain fields
        /// </summary>
        /// <param name="cboToPopulate">Combobox to populate</param>
        /// <param name="fields">Collection of fields to search</param>
        /// <param name="addEmptyChoice">Indicates whether to add an empty choice to combo box</param>
        internal static void PopulateIntDomainFieldsList(ComboBox cboToPopulate, IFields fields, string domainName, bool addEmptyChoice = false)
        {
            cboToPopulate.Items.Clear();
            if (addEmptyChoice) cboToPopulate.Items.Add("");
            for (int j = 0; j < fields.FieldCount; j++)
            {
                IField field = fields.get_Field(j);
                // Integer fields pass whatever their domain; small integer fields pass only when
                // they carry a domain whose name equals domainName ignoring case, so with a null
                // domainName no small integer field is added.
                if (field.Type == esriFieldType.esriFieldTypeInteger|| 
                    (field.Type == esriFieldType.esriFieldTypeSmallInteger && field.Domain != null && 
                        field.Domain.Name.Equals(domainName, StringComparison.InvariantCultureIgnoreCase)))
                    cboToPopulate.Items.Add(field.Name);
            }
            if (cboToPopulate.Items.Count > 0)
                cboToPopulate.SelectedIndex = 0;
        }
        /// <summary>
        /// Populate combobox with specified field type field names
        /// </summary>
        /// <param name="cboToPopulate">Combobox to populate</param>
        /// <param name="fields">Collection of fields to search</param>
        /// <param name="addEmptyChoice">Indicates whether to add an empty choice to combo box</param>
        internal static void PopulateSpecificFieldsList(ComboBox cboToPopulate, IFields fields, esriFieldType fieldType, bool addEmptyChoice = false)
        {
            cboToPopulate.Items.Clear();
            if (addEmptyChoice) cboToPopulate.Items.Add("");
            for (int j = 0; j < fields.FieldCount; j++)
            {
                IField field = fields.get_Field(j);
                // Exact type comparison, so asking for esriFieldTypeInteger does not bring in
                // small integer fields.
                if (field.Type == fieldType)
                    cboToPopulate.Items.Add(field.Name);
            }
            if (cboToPopulate.Items.Count > 0)
                cboToPopulate.SelectedIndex = 0;
        }
        /// <summary>
        /// Populate combobox with string fields only
        /// </summary>
        /// <param name="cboToPopulate">Combobox to populate</param>
        /// <param name="fields">Collection of fields to search</param>
        /// <param name="addEmptyChoice">Indicates whether to add an empty choice to combo box</param>
        internal static void PopulateStringFieldsList(ComboBox cboToPopulate, IFields fields, bool addEmptyChoice = false, int minimumFieldLength = 0, bool allowGUIDFieldType = false)
        {
            cboToPopulate.Items.Clear();
            if (addEmptyChoice) cboToPopulate.Items.Add("");
            for (int j = 0; j < fields.FieldCount; j++)
            {
                IField field = fields.get_Field(j);
                // A string field needs a Length of at least minimumFieldLength; the default 0 lets
                // every string field through.
                if (field.Type == esriFieldType.esriFieldTypeString && field.Length >= minimumFieldLength)
                    cboToPopulate.Items.Add(field.Name);
                // GlobalID and GUID fields are added without any length check; a field has only
                // one type, so no name is added twice.
                if (allowGUIDFieldType)
                {
                    if (field.Type == esriFieldType.esriFieldTypeGlobalID || field.Type == esriFieldType.esriFieldTypeGUID)
                        cboToPopulate.Items.Add(field.Name);
                }
            }
            if (cboToPopulate.Items.Count > 0)
                cboToPopulate.SelectedIndex = 0;
        }

        /// <summary>
        /// Populate combobox with integer and string fields
        /// </summary>
        /// <param name="cboToPopulate">Combobox to populate</param>
        /// <param name="fields">Collection of fields to search</param>
        /// <param name="addEmptyChoice">Indicates whether to add an empty choice to combo box</param>
        internal static void PopulateIntOrStringFieldsList(ComboBox cboToPopulate, IFields fields, bool addEmptyChoice = false)
        {
            cboToPopulate.Items.Clear();
            if (addEmptyChoice) cboToPopulate.Items.Add("");
            for (int j = 0; j < fields.FieldCount; j++)
            {
                IField field = fields.get_Field(j);
                if (field.Type == esriFieldType.esriFieldTypeString ||
                    field.Type == esriFieldType.esriFieldTypeInteger ||
                    field.Type == esriFieldType.esriFieldTypeSmallInteger)
                    cboToPopulate.Items.Add(field.Name);
            }
            if (cboToPopulate.Items.Count > 0)
                cboToPopulate.SelectedIndex = 0;
        }

        internal static void PopulateDateFieldsList(ComboBox cboToPopulate, IFields fields, bool addEmptyChoice = false)
        {
            cboToPopulate.Items.Clear();
            if (addEmptyChoice) cboToPopulate.Items.Add("");
            for (int j = 0; j < fields.FieldCount; j++)
            {
                IField field = fields.get_Field(j);
                if (field.Type == esriFieldType.esriFieldTypeDate)
                    cboToPopulate.Items.Add(field.Name);
            }
            if (cboToPopulate.Items.Count > 0)
                cboToPopulate.SelectedIndex = 0;
        }

        /// <summary>
        /// Adds every field name with no type filter, including the ObjectID field and any geometry
        /// field.
        /// </summary>
        internal static void PopulateFieldsList(ComboBox cboToPopulate, IFields fields, bool addEmptyChoice = false)
        {
            cboToPopulate.Items.Clear();
            if (addEmptyChoice) cboToPopulate.Items.Add("");
            for (int j = 0; j < fields.FieldCount; j++)
            {
                IField field = fields.get_Field(j);
                cboToPopulate.Items.Add(field.Name);
            }
            if (cboToPopulate.Items.Count > 0)
                cboToPopulate.SelectedIndex = 0;
        }

        /// <summary>
        /// Tries each default value in order and selects the first item that matches it, so an
        /// earlier default wins even when a later one matches an item higher in the list. Null or
        /// empty defaults are skipped. In exact mode an item must equal the default ignoring case
        /// in the current culture, and skipValues are not consulted. Otherwise an item matches when
        /// its uppercased text contains the uppercased default and none of the skip values. Items
        /// are read as strings, so the box must hold only strings.
        /// </summary>
        internal static void SelectItem(ComboBox comboBox, IEnumerable<string> defaultValues,
            bool isExactMatch = false, IEnumerable<string> skipValues = null)                                  
        {
            // When no default matches, the box is left with no selection rather than keeping the
            // entry a Populate call chose.
            comboBox.SelectedIndex = -1; // in case the item doesn't exist
            foreach (string defaultValue in defaultValues)
            {
                if (!string.IsNullOrEmpty(defaultValue))
                {
                    if (isExactMatch)
                    {
                        foreach (string item in comboBox.Items)
                        {
                            if (item.Equals(defaultValue, StringComparison.CurrentCultureIgnoreCase))
                            {
                                comboBox.SelectedItem = item;
                                return;
                            }
                        }
                    }
                    else
                    {
                        string searchValue = defaultValue.ToUpper(System.Globalization.CultureInfo.CurrentCulture);
                        foreach (string item in comboBox.Items)
                        {
                            string uppercaseItem = item.ToUpper(System.Globalization.CultureInfo.CurrentCulture);
                            // Example: defaults {"route"}, skipValues {"name"}, items
                            // {"ROUTE_NAME", "ROUTEID"}: ROUTE_NAME contains ROUTE but also NAME,
                            // so it is passed over and ROUTEID is selected.
                            if (uppercaseItem.Contains(searchValue))
                            {
                                bool isValid = true;
                                if (skipValues != null)
                                {
                                    foreach (string skipValue in skipValues)
                                    {
                                        if (uppercaseItem.Contains(skipValue.ToUpper(System.Globalization.CultureInfo.CurrentCulture)))
                                        {
                                            isValid = false;
                                            break;
                                        }
                                    }
                                }
                                if (isValid)
                                {
                                    comboBox.SelectedItem = item;
                                    return;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs two full passes over the defaults: the first looks for an item equal to a default
        /// ignoring case, the second for an item that contains it. An exact match for any default
        /// therefore wins over a containment match, even one for an earlier default. Null entries
        /// on either side are skipped, and selectionSet is enumerated again for each default in
        /// each pass.
        /// </summary>
        public static string SelectValue(IEnumerable<string> selectionSet, IEnumerable<string> defaultValues)
        {
            foreach (string defaultValue in defaultValues)
            {
                if (defaultValue != null)
                {
                    string defaultValueUpper = defaultValue.ToUpper();
                    foreach (string selectionItem in selectionSet)
                    {
                        if (selectionItem != null)
                        {
                            if (selectionItem.ToUpper() == defaultValueUpper)
                                return selectionItem;
                        }
                    }
                }
            }
            // Example: selectionSet {"ROUTEID", "ROUTE"} with defaults {"route"} returns ROUTE
            // from the first pass; with selectionSet {"ROUTEID"} only, this pass returns ROUTEID.
            foreach (string defaultValue in defaultValues)
            {
                if (defaultValue != null)
                {
                    string defaultValueUpper = defaultValue.ToUpper();
                    foreach (string selectionItem in selectionSet)
                    {
                        if (selectionItem != null)
                        {
                            if (selectionItem.ToUpper().Contains(defaultValueUpper))
                                return selectionItem;
                        }
                    }
                }
            }
            // Callers get an empty string rather than null when nothing matched, the same value as
            // the empty entry the Populate methods can add.
            return "";
        }
    }
}
