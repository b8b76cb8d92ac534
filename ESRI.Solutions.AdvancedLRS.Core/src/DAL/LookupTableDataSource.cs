/*
 * Looks up coded values in a geodatabase table. The constructor finds the key field and an
 * optional display field and notes whether the key is text. Three query methods use that state.
 * GetCandidates suggests display texts that start with a typed prefix. GetKeyValueCandidate maps a
 * display text back to its key. GetDisplayValueCandidate maps a key to its display text. Each
 * returns null when the key field was not found, and query exceptions are logged rather than
 * thrown, so callers see null or a partial result instead of an error.
 */
using System;
using System.Globalization;
using NLog;
using System.Collections.Generic;
using ESRI.ArcGIS.Geodatabase;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;

namespace ESRI.Solutions.AdvancedLRS.Core.DAL
{
	public class LookupTableDataSource
	{
		private readonly ITable _lookupTable;
		private readonly string _keyFieldName;
		private readonly string _displayFieldName;
		/// <summary>
		/// -1 means the field was not found or no display field was given; every query method
		/// checks these indices before searching.
		/// </summary>
		private readonly int _keyFieldIndex = -1;
		private readonly int _displayFieldIndex = -1;
		private readonly bool _isKeyFieldString = true;
		private bool _isDisplayFieldString = true;

		private static readonly NLog.Logger Logger = LogManager.GetCurrentClassLogger();

		private LookupTableDataSource() { }

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="lookupTable">Table that holds the valid codes</param>
		/// <param name="keyFieldName">Field that holds the keys</param>
		/// <param name="displayFieldName">Field that holds the displayed (user friendly) values</param>
		/// <remarks>If the displayFieldName is omitted/empty then the keyFieldName is assumed to also store the displayed values and no additional lookup will be performed</remarks>
		public LookupTableDataSource(ITable lookupTable, string keyFieldName, string displayFieldName)
		{
			if (lookupTable == null) throw new ArgumentNullException("lookupTable");
			if (string.IsNullOrEmpty(keyFieldName)) throw new ArgumentNullException("keyFieldName");
			_lookupTable = lookupTable;
			_keyFieldName = keyFieldName;
			_displayFieldName = displayFieldName;
			// FindField gives -1 for an unknown name, and the constructor does not throw in that
			// case, so later queries simply return null.
			_keyFieldIndex = _lookupTable.Fields.FindField(_keyFieldName);
			if (_keyFieldIndex >= 0)
			{
				_isKeyFieldString = _lookupTable.Fields.Field[_keyFieldIndex].Type == esriFieldType.esriFieldTypeString;
			}
			// With no display field name the display index stays -1, and the key field then serves
			// as both key and display text.
			if (!string.IsNullOrEmpty(_displayFieldName))
			{
				_displayFieldIndex = _lookupTable.Fields.FindField(_displayFieldName);
				if (_displayFieldIndex >= 0)
				{
					_isDisplayFieldString = _lookupTable.Fields.Field[_displayFieldIndex].Type == esriFieldType.esriFieldTypeString;
				}
			}
		}

		/// <summary>
		/// Returns a map from display text to raw key value, holding at most maxCandidates distinct
		/// display texts. It returns null for an empty match or a missing key field, and an empty
		/// map if the query itself fails.
		/// </summary>
		public IDictionary<string, object> GetCandidates(string match, int maxCandidates = 10)
		{
			if (_lookupTable == null || string.IsNullOrEmpty(match)) return null;
			var result = new Dictionary<string, object>(maxCandidates);

			// The prefix is upper-cased to match the SQL upper function applied to the field, so
			// the database comparison ignores case.
			var escapedMatch = match.EscapeSingleQuotes().ToUpper();
			if (_keyFieldIndex < 0) return null;

			try
			{
				// The wildcard character and the upper-case function name come from the workspace
				// instead of being hard-coded, so the clause follows that workspace's SQL dialect.
				var wks = (_lookupTable as IDataset).IfNotNull(ds => ds.Workspace);
				var wildcardMatch = wks.GetWildcardManyMatchCharacter();
				var sqlUpper = wks.GetSqlUpperFunctionName();
				using (var releaser = new ComReleaser())
				{
					var queryFilter = new QueryFilterClass
					{
						SubFields = _keyFieldName
					};
					releaser.ManageLifetime(queryFilter);
					// When a separate display field exists, both fields are fetched and the prefix
					// is matched against the display text instead of the key.
					if (_displayFieldIndex >= 0 && _displayFieldIndex != _keyFieldIndex)
					{
						queryFilter.SubFields += "," + _displayFieldName;
						queryFilter.WhereClause = sqlUpper + "(" + _displayFieldName + ") LIKE '" + escapedMatch + wildcardMatch + "'";
					}
					else
					{
						queryFilter.WhereClause = sqlUpper + "(" + _keyFieldName + ") LIKE '" + escapedMatch + wildcardMatch + "'";
					}
					// A recycling cursor reuses one row object, so values are read out inside the
					// loop and not kept as rows.
					var cursor = _lookupTable.Search(queryFilter, true);
					releaser.ManageLifetime(cursor);
					IRow row;
					var count = 0;
					// count grows only when an entry is added, so skipped, null or duplicate rows
					// do not use up the cap.
					while ((row = cursor.Next()) != null && count < maxCandidates)
					{
						try
						{
							var keyValue = row.Value[_keyFieldIndex];
							if (keyValue == null || keyValue == DBNull.Value) continue;
							string displayValue;
							if (_displayFieldIndex >= 0)
							{
								displayValue = row.Value[_displayFieldIndex].ToNullableString();
							}
							else
							{
								displayValue = keyValue.ToNullableString();
							}
							// The prefix is tested again in .NET against the unescaped input,
							// ignoring case, and rows whose text does not start with it are
							// dropped.
							if (displayValue == null || !displayValue.StartsWith(match, StringComparison.InvariantCultureIgnoreCase)) continue;
							// For duplicate display texts the first row's key wins.
							if (!result.ContainsKey(displayValue))
							{
								result.Add(displayValue, keyValue);
								count++;
							}
						}
						catch (Exception ex)
						{
							Logger.ErrorException(ex.Message, ex);
						}
					}
				}
			}
			catch (Exception ex)
			{
				Logger.ErrorException(ex.Message, ex);
			}
			return result;
		}

		/// <summary>
		/// Returns, as a string, the first non-null key whose display field equals description
		/// exactly. Without a separate display field, description is looked up as a key itself.
		/// Returns null when nothing matches.
		/// </summary>
		public string GetKeyValueCandidate(string description)
		{
			if (_lookupTable == null || string.IsNullOrEmpty(description)) return null;

			string escapedDescription = description.EscapeSingleQuotes();
			if (_keyFieldIndex < 0) return null;

			try
			{
				using (var releaser = new ComReleaser())
				{
					var queryFilter = new QueryFilterClass
					{
						SubFields = _keyFieldName
					};
					releaser.ManageLifetime(queryFilter);
					if (_displayFieldIndex >= 0 && _displayFieldIndex != _keyFieldIndex)
					{
						queryFilter.WhereClause = _displayFieldName + "='" + escapedDescription + "'";
					}
					else
					{
						if (!_isKeyFieldString)
						{
							decimal numericDescription;
							// A numeric key must parse under the invariant culture with
							// NumberStyles.Float. For example, "1e3" becomes 1000 in the where
							// clause, while "1,5" fails and returns null.
							if (!decimal.TryParse(description, NumberStyles.Float, CultureInfo.InvariantCulture, out numericDescription)) return null;
							escapedDescription = numericDescription.ToString(CultureInfo.InvariantCulture);
						}
						queryFilter.WhereClause = _keyFieldName + "=" + escapedDescription.Enquote(_isKeyFieldString);
					}
					var cursor = _lookupTable.Search(queryFilter, true);
					releaser.ManageLifetime(cursor);
					IRow row;
					// Only the first row with a non-null key counts; any further matches are
					// ignored.
					while ((row = cursor.Next()) != null)
					{
						try
						{
							var keyValue = row.Value[_keyFieldIndex].ToNullableString();
							if (keyValue == null) continue;
							return keyValue;
						}
						catch (Exception ex)
						{
							Logger.ErrorException(ex.Message, ex);
						}
					}
				}
			}
			catch (Exception ex)
			{
				Logger.ErrorException(ex.Message, ex);
			}
			return null;
		}

		public string GetDisplayValueCandidate(string keyValue)
		{
			if (_lookupTable == null || string.IsNullOrEmpty(keyValue)) return null;
			if (_keyFieldIndex < 0) return null;
			// When there is no separate display field, the key is its own display text and is
			// returned without a query.
			if (_displayFieldIndex < 0 || _displayFieldIndex == _keyFieldIndex) return keyValue;

			var escapedKeyValue = keyValue.EscapeSingleQuotes();
			// Numeric keys are normalised before the try block, so text that does not parse
			// returns null without touching the table.
			if (!_isKeyFieldString)
			{
				decimal numericKey;
				if (!decimal.TryParse(keyValue, NumberStyles.Float, CultureInfo.InvariantCulture, out numericKey)) return null;
				escapedKeyValue = numericKey.ToString(CultureInfo.InvariantCulture);
			}
			try
			{
				using (var releaser = new ComReleaser())
				{
					var queryFilter = new QueryFilterClass
					{
						SubFields = _displayFieldName,
						WhereClause = _keyFieldName + "=" + escapedKeyValue.Enquote(_isKeyFieldString)
					};
					releaser.ManageLifetime(queryFilter);
					var cursor = _lookupTable.Search(queryFilter, true);
					releaser.ManageLifetime(cursor);
					IRow row;
					while ((row = cursor.Next()) != null)
					{
						try
						{
							var displayValue = row.Value[_displayFieldIndex].ToNullableString();
							if (displayValue == null) continue;
							return displayValue;
						}
						catch (Exception ex)
						{
							Logger.ErrorException(ex.Message, ex);
						}
					}
				}
			}
			catch (Exception ex)
			{
				Logger.ErrorException(ex.Message, ex);
			}
			return null;
		}
	}
}
