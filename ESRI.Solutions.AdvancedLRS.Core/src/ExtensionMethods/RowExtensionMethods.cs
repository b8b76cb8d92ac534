using System;
using System.Linq;

using ESRI.ArcGIS.Geodatabase;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using ESRI.Solutions.AdvancedLRS.Core.Utils;

namespace ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods
{
	/// <summary>
	/// Contains {{IRowBuffer}} extension methods
	/// </summary>
	public static class RowExtensionMethods
	{
		/// <summary>
		/// Get the value of the {{FieldInfo}} from the specified row.
		/// </summary>
		/// <param name="row">{{IRowBuffer}} containing the field.</param>
		/// <param name="fieldInfo">Field information for the field in the row.</param>
		/// <returns>{{IRowBuffer.Value}} if found or null.</returns>
		public static object GetValue(this IRowBuffer row, FieldInfo fieldInfo)
		{
			// A missing row or field info, or a negative index (the field was not found), yields
			// null, indistinguishable from a field that exists but has no value.
			if (row != null && fieldInfo != null && fieldInfo.Index > -1)
				return row.Value[fieldInfo.Index];

			return null;
		}

		/// <summary>
		/// Set the value of the {{FieldInfo}} from the specified row with the specified value.
		/// If the value is null, the {{FieldInfo.IsNullable}} value will be checked and set to {{DBNull}} if true
		/// or {{Guid.Empty}} if false.
		/// </summary>
		/// <typeparam name="T"><see cref="IRowBuffer"/> containing the field.</typeparam>
		/// <param name="row">{{IRowBuffer}} containing the field.</param>
		/// <param name="fieldInfo">Field information for the field in the row.</param>
		/// <param name="guidValue">Value to set.</param>
		/// <returns>Updated row</returns>
		public static T SetValue<T>(this T row, FieldInfo fieldInfo, Guid? guidValue)
			where T : IRowBuffer
		{
			// When the row, field info or index is invalid the write is skipped silently and the
			// row is returned unchanged, so calls can still be chained.
			if (row != null && fieldInfo != null && fieldInfo.Index > -1)
			{
				// Guids are written as bracketed upper-case strings, including the non-nullable
				// fallback.
				if (guidValue != null)
					row.Value[fieldInfo.Index] = guidValue.Value.ToBracketedUpperCaseString();
				else if (fieldInfo.IsNullable)
					row.Value[fieldInfo.Index] = DBNull.Value;
				else
					row.Value[fieldInfo.Index] = Guid.Empty.ToBracketedUpperCaseString();
			}

			return row;
		}

		/// <summary>
		/// Set the value of the {{FieldInfo}} from the specified row with the specified value.
		/// </summary>
		/// <typeparam name="T"><see cref="IRowBuffer"/> containing the field.</typeparam>
		/// <param name="row">{{IRowBuffer}} containing the field.</param>
		/// <param name="fieldInfo">Field information for the field in the row.</param>
		/// <param name="guidValue">Value to set.</param>
		/// <returns>Updated row</returns>
		public static T SetValue<T>(this T row, FieldInfo fieldInfo,  Guid guidValue)
			where T : IRowBuffer
		{
			if (row != null && fieldInfo != null && fieldInfo.Index > -1)
				row.Value[fieldInfo.Index] = guidValue.ToBracketedUpperCaseString();

			return row;
		}

		/// <summary>
		/// Set the value of the {{FieldInfo}} from the specified row with the specified value.
		/// If the value is null, the {{FieldInfo.IsNullable}} value will be checked and set to {{DBNull}} if true
		/// or an empty string if false.
		/// </summary>
		/// <typeparam name="T"><see cref="IRowBuffer"/> containing the field.</typeparam>
		/// <param name="row">{{IRowBuffer}} containing the field.</param>
		/// <param name="fieldInfo">{{FieldInfo}} for the field in the row.</param>
		/// <param name="stringValue">Value to set.</param>
		/// <returns>Updated row</returns>
		public static T SetValue<T>(this T row, FieldInfo fieldInfo, string stringValue)
			where T : IRowBuffer
		{
			if (row != null && fieldInfo != null && fieldInfo.Index > -1)
			{
				// An empty string is written as is; only null falls back to DBNull or, for
				// non-nullable fields, an empty string.
				if (stringValue != null)
					row.Value[fieldInfo.Index] = stringValue;
				else if (fieldInfo.IsNullable)
					row.Value[fieldInfo.Index] = DBNull.Value;
				else
					row.Value[fieldInfo.Index] = "";
			}

			return row;
		}

		/// <summary>
		/// Set the value of the {{FieldInfo}} from the specified row with the specified value.
		/// If the value is null, the {{FieldInfo.IsNullable}} value will be checked and set to {{DBNull}} if true
		/// or {{DateTime.MinValue}} if false.
		/// </summary>
		/// <typeparam name="T"><see cref="IRowBuffer"/> containing the field.</typeparam>
		/// <param name="row">{{IRowBuffer}} containing the field.</param>
		/// <param name="fieldInfo">{{FieldInfo}} for the field in the row.</param>
		/// <param name="dateTimeValue">Value to set.</param>
		/// <returns>Updated row</returns>
		public static T SetValue<T>(this T row, FieldInfo fieldInfo, DateTime? dateTimeValue)
			where T : IRowBuffer
		{
			if (row != null && fieldInfo != null && fieldInfo.Index > -1)
			{
				// A non-nullable date field given null receives DateTime.MinValue, so readers must
				// treat that value as "no date".
				if (dateTimeValue != null)
					row.Value[fieldInfo.Index] = dateTimeValue.Value;
				else if (fieldInfo.IsNullable)
					row.Value[fieldInfo.Index] = DBNull.Value;
				else
					row.Value[fieldInfo.Index] = DateTime.MinValue;
			}

			return row;
		}

		/// <summary>
		/// Set the value of the {{FieldInfo}} from the specified row with the specified value.
		/// If the value is null, the {{FieldInfo.IsNullable}} value will be checked and set to {{DBNull}} if true
		/// or zero if false.
		/// </summary>
		/// <typeparam name="T"><see cref="IRowBuffer"/> containing the field.</typeparam>
		/// <param name="row">{{IRowBuffer}} containing the field.</param>
		/// <param name="fieldInfo">{{FieldInfo}} for the field in the row.</param>
		/// <param name="intValue">Value to set.</param>
		/// <returns>Updated row</returns>
		public static T SetValue<T>(this T row, FieldInfo fieldInfo, int? intValue)
			where T : IRowBuffer
		{
			if (row != null && fieldInfo != null && fieldInfo.Index > -1)
			{
				// For a non-nullable int field, null and an explicit 0 end up stored the same way
				// and cannot be told apart afterwards.
				if (intValue != null)
					row.Value[fieldInfo.Index] = intValue.Value;
				else if (fieldInfo.IsNullable)
					row.Value[fieldInfo.Index] = DBNull.Value;
				else
					row.Value[fieldInfo.Index] = 0;
			}

			return row;
		}

		/// <summary>
		/// Set the value of the {{FieldInfo}} from the specified row with the specified value.
		/// </summary>
		/// <typeparam name="T"><see cref="IRowBuffer"/> containing the field.</typeparam>
		/// <param name="row">{{IRowBuffer}} containing the field.</param>
		/// <param name="fieldInfo">{{FieldInfo}} for the field in the row.</param>
		/// <param name="shortValue">Value to set.</param>
		/// <returns>Updated row</returns>
		public static T SetValue<T>(this T row, FieldInfo fieldInfo, short shortValue)
			where T : IRowBuffer
		{
			if (row != null && fieldInfo != null && fieldInfo.Index > -1)
			{
				row.Value[fieldInfo.Index] = shortValue;
			}
			return row;
		}

		/// <summary>
		/// Set the value of the {{FieldInfo}} from the specified row with the specified value.
		/// If the value is null, the {{FieldInfo.IsNullable}} value will be checked and set to {{DBNull}} if true
		/// or {{double.NaN}} if false.
		/// </summary>
		/// <typeparam name="T"><see cref="IRowBuffer"/> containing the field.</typeparam>
		/// <param name="row">{{IRowBuffer}} containing the field.</param>
		/// <param name="fieldInfo">{{FieldInfo}} for the field in the row.</param>
		/// <param name="doubleValue">Value to set.</param>
		/// <returns>Updated row</returns>
		public static T SetValue<T>(this T row, FieldInfo fieldInfo, double? doubleValue)
			where T : IRowBuffer
		{
			if (row != null && fieldInfo != null && fieldInfo.Index > -1)
			{
				// A non-nullable double field given null receives NaN rather than zero, so
				// comparisons against the stored value always fail.
				if (doubleValue != null)
					row.Value[fieldInfo.Index] = doubleValue.Value;
				else if (fieldInfo.IsNullable)
					row.Value[fieldInfo.Index] = DBNull.Value;
				else
					row.Value[fieldInfo.Index] = double.NaN;
			}

			return row;
		}

		/// <summary>
		/// Copy the value of editable fields from this row to another (based on field position)
		/// </summary>
		/// <param name="sourceRow">Source row</param>
		/// <param name="destinationRow">Destination row</param>
		public static void CopyFields(this IRow sourceRow, IRow destinationRow)
		{
			if (sourceRow == null || destinationRow == null)
				return;

			// Fields are matched by position, not by name, so both rows must share the same field
			// order; the destination must have at least as many fields as the source.
			for (int i = 0; i < sourceRow.Fields.FieldCount; i++)
			{
				IField sourceField = sourceRow.Fields.Field[i];
				// Non-editable fields are skipped because setting them would fail.
				if (!sourceField.Editable)
					continue;

				destinationRow.set_Value(i, sourceRow.get_Value(i));
			}
		}
	}
}
