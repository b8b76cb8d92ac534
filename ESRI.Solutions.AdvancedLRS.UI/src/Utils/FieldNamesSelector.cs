/*
 * Builds lists of field entries from a geodatabase field collection, for filling selection
 * controls. There is one method per kind of field, plus a general method that takes a list of
 * accepted field types. Every method walks the fields in collection order and can start the list
 * with an empty string so that nothing need be chosen. Each matching field is added as its bare
 * name or, when requested and the alias differs, as name and alias formatted through the
 * FieldNameAndAlias resource. The methods share no state and can be called in any order.
 */
using System;
using System.Collections.Generic;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Geodatabase;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.UI.Extension;
using ESRI.Solutions.AdvancedLRS.UI.Properties;

namespace ESRI.Solutions.AdvancedLRS.UI.Utils
{
    static class FieldNamesSelector
    {
        #region Populate OID fields list

        /// <summary>
        /// Lists text and integer-like fields usable as identifiers, including GUID columns but not
        /// GlobalID columns.
        /// </summary>
        internal static List<string> PopulateIdFieldsList(IFields fields, bool addEmptyEntry = false, bool addAlias = false)
        {
            List<string> strList = new List<string>();
            // When requested, the empty entry is always first, ahead of every field, so index 0
            // then means no selection.
            if (addEmptyEntry)
            {
                strList.Add(string.Empty);
            }

            for (int fieldIndex = 0; fieldIndex < fields.FieldCount; fieldIndex++)
            {
                IField field = fields.get_Field(fieldIndex);

                // Accepted types are string, short and long integer, object ID and GUID; a field
                // of any other type, such as GlobalID, double or date, is left out.
                if (field.Type == esriFieldType.esriFieldTypeString ||
                    field.Type == esriFieldType.esriFieldTypeSmallInteger ||
                    field.Type == esriFieldType.esriFieldTypeOID ||
                    field.Type == esriFieldType.esriFieldTypeGUID ||
                    field.Type == esriFieldType.esriFieldTypeInteger)
                {
                    // The alias form is used only when asked for and the alias differs from the
                    // name ignoring case; a field named ROUTE_ID with alias route_id still yields
                    // just ROUTE_ID.
                    if (addAlias && !field.Name.Equals(field.AliasName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        strList.Add(string.Format(Resources.FieldNameAndAlias, field.Name, field.AliasName));
                    }
                    else
                    {
                        strList.Add(field.Name);
                    }
                }

            }

            return strList;
        }

        #endregion

        #region Populate GUID fields list

        /// <summary>
        /// Lists GUID and GlobalID fields under the same empty-entry and alias rules as the other
        /// methods; a class with neither type yields no field entries.
        /// </summary>
        internal static List<string> PopulateGuidFieldsList(IFields fields, bool addEmptyEntry = false, bool addAlias = false)
        {
            List<string> strList = new List<string>();
            if (addEmptyEntry)
            {
                strList.Add(string.Empty);
            }

            for (int fieldIndex = 0; fieldIndex < fields.FieldCount; fieldIndex++)
            {
                IField field = fields.get_Field(fieldIndex);

                if (field.Type == esriFieldType.esriFieldTypeGUID ||
                    field.Type == esriFieldType.esriFieldTypeGlobalID)
                {
                    if (addAlias && !field.Name.Equals(field.AliasName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        strList.Add(string.Format(Resources.FieldNameAndAlias, field.Name, field.AliasName));
                    }
                    else
                    {
                        strList.Add(field.Name);
                    }
                }

            }

            return strList;
        }

        #endregion

        #region Populate GUID fields list

        /// <summary>
        /// Lists only GUID fields, so unlike PopulateGuidFieldsList a GlobalID column is not
        /// offered.
        /// </summary>
        internal static List<string> PopulateGuidOnlyFieldsList(IFields fields, bool addEmptyEntry = false, bool addAlias = false)
        {
            List<string> strList = new List<string>();
            if (addEmptyEntry)
            {
                strList.Add(string.Empty);
            }

            for (int fieldIndex = 0; fieldIndex < fields.FieldCount; fieldIndex++)
            {
                IField field = fields.get_Field(fieldIndex);

                if (field.Type == esriFieldType.esriFieldTypeGUID)
                {
                    if (addAlias && !field.Name.Equals(field.AliasName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        strList.Add(string.Format(Resources.FieldNameAndAlias, field.Name, field.AliasName));
                    }
                    else
                    {
                        strList.Add(field.Name);
                    }
                }

            }

            return strList;
        }

        #endregion

        #region Populate string fields list

        /// <summary>
        /// Lists string fields whose declared length is at least minimumFieldLength; with the
        /// default of 0 every string field passes, while a minimum of 50 drops a 10-character
        /// field.
        /// </summary>
        internal static List<string> PopulateStringFieldsList(IFields fields, bool addEmptyEntry = false, bool addAlias = false, int minimumFieldLength = 0)
        {
            List<string> strList = new List<string>();
            if (addEmptyEntry)
            {
                strList.Add(string.Empty);
            }

            for (int fieldIndex = 0; fieldIndex < fields.FieldCount; fieldIndex++)
            {
                IField field = fields.get_Field(fieldIndex);

                if (field.Type == esriFieldType.esriFieldTypeString &&
                    field.Length >= minimumFieldLength)
                {
                    if (addAlias && !field.Name.Equals(field.AliasName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        strList.Add(string.Format(Resources.FieldNameAndAlias, field.Name, field.AliasName));
                    }
                    else
                    {
                        strList.Add(field.Name);
                    }
                }

            }

            return strList;
        }

        #endregion

        #region Populate numeric fields list

        /// <summary>
        /// Lists short, long, single and double fields; object ID fields are not included, unlike
        /// in PopulateIdFieldsList.
        /// </summary>
        internal static List<string> PopulateNumericFieldsList(IFields fields, bool addEmptyEntry = false, bool addAlias = false)
        {
            List<string> strList = new List<string>();
            if (addEmptyEntry)
            {
                strList.Add(string.Empty);
            }

            for (int fieldIndex = 0; fieldIndex < fields.FieldCount; fieldIndex++)
            {
                IField field = fields.get_Field(fieldIndex);

                if (field.Type == esriFieldType.esriFieldTypeInteger ||
                    field.Type == esriFieldType.esriFieldTypeSmallInteger ||
                    field.Type == esriFieldType.esriFieldTypeSingle ||
                    field.Type == esriFieldType.esriFieldTypeDouble)
                {
                    if (addAlias && !field.Name.Equals(field.AliasName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        strList.Add(string.Format(Resources.FieldNameAndAlias, field.Name, field.AliasName));
                    }
                    else
                    {
                        strList.Add(field.Name);
                    }
                }
            }

            return strList;
        }

        #endregion

        #region Populate date fields list

        /// <summary>
        /// Lists date fields only, under the shared empty-entry and alias rules.
        /// </summary>
        internal static List<string> PopulateDateFieldsList(IFields fields, bool addEmptyEntry = false, bool addAlias = false)
        {
            List<string> strList = new List<string>();
            if (addEmptyEntry)
            {
                strList.Add(string.Empty);
            }

            for (int fieldIndex = 0; fieldIndex < fields.FieldCount; fieldIndex++)
            {
                IField field = fields.get_Field(fieldIndex);

                if (field.Type == esriFieldType.esriFieldTypeDate)
                {
                    if (addAlias && !field.Name.Equals(field.AliasName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        strList.Add(string.Format(Resources.FieldNameAndAlias, field.Name, field.AliasName));
                    }
                    else
                    {
                        strList.Add(field.Name);
                    }
                }
            }

            return strList;
        }

        #endregion
        #region Populate fields list

        /// <summary>
        /// Lists every field regardless of type, so the result holds FieldCount entries, or
        /// FieldCount plus one when the empty entry is added.
        /// </summary>
        internal static List<string> PopulateFieldsList(IFields fields, bool addEmptyEntry = false, bool addAlias = false)
        {
            List<string> strList = new List<string>();
            if (addEmptyEntry)
            {
                strList.Add(string.Empty);
            }

            for (int fieldIndex = 0; fieldIndex < fields.FieldCount; fieldIndex++)
            {
                IField field = fields.get_Field(fieldIndex);
                if (addAlias && !field.Name.Equals(field.AliasName, StringComparison.InvariantCultureIgnoreCase))
                {
                    strList.Add(string.Format(Resources.FieldNameAndAlias, field.Name, field.AliasName));
                }
                else
                {
                    strList.Add(field.Name);
                }
            }

            return strList;
        }

        #endregion

        #region Populate fields list

        /// <summary>
        /// Generalizes the typed methods: a field is listed when its type appears in
        /// acceptableFieldTypes, and a string field must also meet minimumFieldLength, while other
        /// types ignore the length.
        /// </summary>
        internal static List<string> PopulateFieldsList(IFields fields, List<esriFieldType> acceptableFieldTypes, bool addEmptyEntry = false,
            bool addAlias = false, int minimumFieldLength = 0)
        {
            List<string> strList = new List<string>();
            if (addEmptyEntry)
            {
                strList.Add(string.Empty);
            }
            // With a null type list the result holds at most the empty entry, and the field loop
            // is not run.
            if (acceptableFieldTypes == null)
                return strList;

            for (int fieldIndex = 0; fieldIndex < fields.FieldCount; fieldIndex++)
            {
                IField field = fields.get_Field(fieldIndex);
                // Each field is checked against the accepted types in turn; the break after the
                // first match means a type listed twice still adds the field only once.
                foreach (esriFieldType fieldType in acceptableFieldTypes)
                {
                    // A string field shorter than the minimum fails every string entry in the list
                    // and is left out; for example a 20-character field with minimumFieldLength 30
                    // is never added.
                    if (field.Type != fieldType ||
                        field.Type == esriFieldType.esriFieldTypeString && field.Length < minimumFieldLength)
                        continue;

                    if (addAlias && !field.Name.Equals(field.AliasName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        strList.Add(string.Format(Resources.FieldNameAndAlias, field.Name, field.AliasName));
                        break;
                    }
                    strList.Add(field.Name);
                    break;
                }
            }

            return strList;
        }
        #endregion
    }
}
