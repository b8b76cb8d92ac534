/*
 * Lets the user pick, for each role in the calibration point, centerline, centerline sequence and
 * redline datasets, which existing field fills it, then writes those picks back into FieldNames.
 * The caller must set the four named datasets and FieldNames before the form loads. On Load, each
 * Get* method builds a MappedTable of FieldDefinitions whose candidate lists are filtered by field
 * type and preselected from the current FieldNames. The table combo box decides which MappedTable
 * fills the grid, CellLeave copies grid choices back into the shared FieldDefinitions, and Ok
 * copies every definition, found by its label, into FieldNames after stripping the alias.
 */
using System;
using System.Collections.Generic;
using ESRI.ArcGIS.Geodatabase;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.FieldNames;
using ESRI.Solutions.AdvancedLRS.UI.Properties;
using ESRI.Solutions.AdvancedLRS.UI.Utils;

namespace ESRI.Solutions.AdvancedLRS.UI
{
	public partial class FieldMappingForm : System.Windows.Forms.Form
	{
		#region Instance Fields

		/// <summary>
		/// Set by DisallowEdits and read when grid rows are built and when Ok is clicked, so it
		/// must be set before the form loads for the rows to come out locked and grey.
		/// </summary>
		private bool _readOnly;
		/// <summary>
		/// Built once in Load, in a fixed order: calibration point, centerline, centerline
		/// sequence, redline. It stays null if Load returned early, which is why btnOk_Click checks
		/// IsInitializedProperly before reading it.
		/// </summary>
		private List<MappedTable> _mappedTables;
		/// <summary>
		/// The table whose rows are currently in the grid, so CellLeave can map a grid row index
		/// back to its FieldDefinition.
		/// </summary>
		private MappedTable _selectedMappedTable;

		#endregion Instance Fields

		#region Constructor

		/// <summary>
		/// Designer controls must exist before the right-to-left setting is applied to them.
		/// </summary>
		public FieldMappingForm()
		{
			InitializeComponent();
			GlobalizationHelper.SetRightToLeft(this);
		}

		#endregion Constructor

		#region Public Properties

		// These Named Feature classes and tables contain the geodatabase objects that need to be mapped
		internal NamedFeatureClass CalibrationPointFeatureClass { get; set; }
		internal NamedFeatureClass CenterlineFeatureClass { get; set; }
		internal NamedTable CenterlineSequenceTable { get; set; }
		internal NamedFeatureClass RedlineFeatureClass { get; set; }

		// These field names will be filled in from the selections made in the form.
		public LrsEntitiesFieldNames FieldNames { get; set; }

		#endregion Public Properties

		#region Internal Methods

		/// <summary>
		/// Turns the dialog into a viewer: Ok is hidden, and the Cancel button, whose DialogResult
		/// is Cancel, becomes the only way out. Call it before the form loads so the grey,
		/// read-only rows are built with _readOnly already true.
		/// </summary>
		public void DisallowEdits()
		{
			_readOnly = true;
			btnOk.Visible = false;
			btnCancel.Text = Resources.Close;
		}

		#endregion Internal Methods

		#region Private Methods

		/// <summary>
		/// True only when FieldNames and all four named datasets are set. Load and Ok both depend
		/// on this, because every Get* method and every write in Ok dereferences these properties.
		/// </summary>
		private bool IsInitializedProperly()
		{
			var lrsNamesInitialized = FieldNames != null;
			var featureClassesInitialized = CalibrationPointFeatureClass != null &&
										  CenterlineFeatureClass != null &&
										  CenterlineSequenceTable != null &&
										  RedlineFeatureClass != null;
			return lrsNamesInitialized && featureClassesInitialized;
		}

		/// <summary>
		/// Runs once when the form is shown. It builds every MappedTable up front, so Ok can write
		/// all four datasets even if the user never opens some of them in the combo box.
		/// </summary>
		private void FieldMappingForm_Load(object sender, EventArgs e)
		{
			if (!IsInitializedProperly())
			{
				// The form stays open with an empty combo box and grid, and Ok then just closes it
				// without touching FieldNames.
				System.Windows.Forms.MessageBox.Show(Resources.LRSIsNotSetError, Resources.Error,
													 System.Windows.Forms.MessageBoxButtons.OK,
													 System.Windows.Forms.MessageBoxIcon.Error);
				return;
			}

			// fill all tables to map in the list above and populate fields by type.
			_mappedTables = new List<MappedTable>();
			_mappedTables.Add(GetFieldsForCalibrationPoint());
			_mappedTables.Add(GetFieldsForCenterline());
			_mappedTables.Add(GetFieldsForCenterlineSequence());
			_mappedTables.Add(GetFieldsForRedline());

			// Any definition with no preselected value but at least one candidate gets its first
			// candidate. This way tables the user never views still carry a value into Ok; a
			// definition with no candidates keeps whatever SelectValue returned.
			foreach (var table in _mappedTables)
				foreach (var fieldDefinition in table.FieldNames)
					if (string.IsNullOrEmpty(fieldDefinition.MappedField) && fieldDefinition.MappingFields.Count > 0)
						fieldDefinition.MappedField = fieldDefinition.MappingFields[0];

			// Items are the table labels, and cboMappedTable_SelectedIndexChanged finds the
			// MappedTable by that label text, so labels must be distinct across the four tables.
			cboMappedTable.Items.Clear();
			foreach (var mappedTable in _mappedTables)
				cboMappedTable.Items.Add(mappedTable.TableLabel);

			// Setting the index raises SelectedIndexChanged, which fills the grid with the first
			// table's rows.
			if (cboMappedTable.Items.Count > 0)
				cboMappedTable.SelectedIndex = 0;
		}

		#region Tables and their Fields

		/// <summary>
		/// Each block below follows the same pattern: a label and description for display, a
		/// type-filtered candidate list taken from the dataset's fields, and a preselection chosen
		/// from the name currently held in FieldNames. Ok later finds each definition again by its
		/// FieldLabel, so labels must stay unique within one table.
		/// </summary>
		private MappedTable GetFieldsForCalibrationPoint()
		{
			// Fields come from the geodatabase feature class, so the candidates reflect the fields
			// that actually exist in the dataset.
			var allFields = CalibrationPointFeatureClass.FeatureClass.Fields;
			var calibrationPointFieldsList = new MappedTable {TableLabel = Resources.CalibrationPointFeatureClass};

			// Calibration Point Measure
			var fieldNameTemp = new FieldDefinition
			{
				FieldLabel = Resources.Measure,
				Description = Resources.MeasureValue,
				MappingFields = FieldNamesSelector.PopulateNumericFieldsList(allFields)
			};
			// The configured name is passed as the only name to look for when preselecting the
			// Measure candidate.
			var fieldsSought = new List<string> {FieldNames.CalibrationPoint.Measure};
			// The value chosen from the candidates becomes the preselected entry in the grid. An
			// empty result falls back to the first candidate when the form loads.
			fieldNameTemp.MappedField = ComboBoxHelper.SelectValue(fieldNameTemp.MappingFields, fieldsSought);
			calibrationPointFieldsList.FieldNames.Add(fieldNameTemp);

			// Calibration Point FromDate
			fieldNameTemp = new FieldDefinition
			{
				FieldLabel = Resources.FromDate,
				Description = string.Format(Resources.DateValueOperational, Resources.CalibrationPointLowerCase),
				MappingFields = FieldNamesSelector.PopulateDateFieldsList(allFields)
			};
			fieldsSought = new List<string> { FieldNames.CalibrationPoint.FromDate };
			fieldNameTemp.MappedField = ComboBoxHelper.SelectValue(fieldNameTemp.MappingFields, fieldsSought);
			calibrationPointFieldsList.FieldNames.Add(fieldNameTemp);

			// Calibration Point ToDate
			fieldNameTemp = new FieldDefinition
			{
				FieldLabel = Resources.ToDate,
				Description = Resources.DateCalibrationPointRetired,
				MappingFields = FieldNamesSelector.PopulateDateFieldsList(allFields)
			};
			fieldsSought = new List<string> { FieldNames.CalibrationPoint.ToDate };
			fieldNameTemp.MappedField = ComboBoxHelper.SelectValue(fieldNameTemp.MappingFields, fieldsSought);
			calibrationPointFieldsList.FieldNames.Add(fieldNameTemp);

			// Calibration Point RouteId
			fieldNameTemp = new FieldDefinition
			{
				FieldLabel = Core.Properties.Resources.RouteID,
				Description = Resources.RouteIDForeignKeyRouteTable,
				MappingFields = FieldNamesSelector.PopulateIdFieldsList(allFields)
			};
			fieldsSought = new List<string> { FieldNames.CalibrationPoint.RouteId };
			fieldNameTemp.MappedField = ComboBoxHelper.SelectValue(fieldNameTemp.MappingFields, fieldsSought);
			calibrationPointFieldsList.FieldNames.Add(fieldNameTemp);

            // Calibration Point NetworkId
            fieldNameTemp = new FieldDefinition
            {
                FieldLabel = Resources.NetworkID,
                Description = Resources.NetworkIDDescription,
                MappingFields = FieldNamesSelector.PopulateFieldsList(allFields, new List<esriFieldType> {esriFieldType.esriFieldTypeInteger, esriFieldType.esriFieldTypeSmallInteger})
            };
            fieldsSought = new List<string> { FieldNames.CalibrationPoint.NetworkId };
            fieldNameTemp.MappedField = ComboBoxHelper.SelectValue(fieldNameTemp.MappingFields, fieldsSought);
            calibrationPointFieldsList.FieldNames.Add(fieldNameTemp);

			return calibrationPointFieldsList;
		}

		private MappedTable GetFieldsForCenterline()
		{
			var allFields = CenterlineFeatureClass.FeatureClass.Fields;
			var centerlineFieldsList = new MappedTable { TableLabel = Resources.CenterlineFeatureClass };

			// Centerline Route ID (Unique Key for Centerline)
			var fieldNameTemp = new FieldDefinition
			{
				FieldLabel = Resources.CenterlineID,
				Description = Resources.CenterlineGeometryIDDescription,
				MappingFields = FieldNamesSelector.PopulateGuidFieldsList(allFields)
			};
			// The value looked up is the roadway id, although the grid labels this row as the
			// centerline id; Ok writes it back to Centerline.RoadwayId.
			var fieldsSought = new List<string> { FieldNames.Centerline.RoadwayId };
			fieldNameTemp.MappedField = ComboBoxHelper.SelectValue(fieldNameTemp.MappingFields, fieldsSought);
			centerlineFieldsList.FieldNames.Add(fieldNameTemp);

			return centerlineFieldsList;
		}

		private MappedTable GetFieldsForCenterlineSequence()
		{
			// Unlike the other three datasets, this one is a plain table, so its fields come from
			// Table rather than FeatureClass.
			var allFields = CenterlineSequenceTable.Table.Fields;
			var centerlineSequenceTable = new MappedTable { TableLabel = Resources.CenterlineSequenceTable };

			// Centerline Sequence CenterlineId (Unique ID for Geometry)
			var fieldNameTemp = new FieldDefinition
			{
				FieldLabel = Resources.CenterlineID,
				Description = Resources.CenterlineIDCenterlineSequenceDescription,
				MappingFields = FieldNamesSelector.PopulateGuidFieldsList(allFields)
			};
			// Both centerline tables use the same CenterlineID label; Ok finds the table by its
			// label first, so the repeated label does not clash.
			var fieldsSought = new List<string> { FieldNames.CenterlineSequence.RoadwayId };
			fieldNameTemp.MappedField = ComboBoxHelper.SelectValue(fieldNameTemp.MappingFields, fieldsSought);
			centerlineSequenceTable.FieldNames.Add(fieldNameTemp);

			// Centerline Sequence RouteID (Foreign Key for Route)
			fieldNameTemp = new FieldDefinition
			{
				FieldLabel = Core.Properties.Resources.RouteID,
				Description = Resources.RouteIDForeignKeyRouteTable,
				MappingFields = FieldNamesSelector.PopulateIdFieldsList(allFields)
			};
			fieldsSought = new List<string> { FieldNames.CenterlineSequence.RouteId };
			fieldNameTemp.MappedField = ComboBoxHelper.SelectValue(fieldNameTemp.MappingFields, fieldsSought);
			centerlineSequenceTable.FieldNames.Add(fieldNameTemp);

			// Centerline Sequence FromDate
			fieldNameTemp = new FieldDefinition
			{
				FieldLabel = Resources.FromDate,
				Description = string.Format(Resources.DateValueOperational, Resources.SegmentLowerCase),
				MappingFields = FieldNamesSelector.PopulateDateFieldsList(allFields)
			};
			fieldsSought = new List<string> { FieldNames.CenterlineSequence.FromDate };
			fieldNameTemp.MappedField = ComboBoxHelper.SelectValue(fieldNameTemp.MappingFields, fieldsSought);
			centerlineSequenceTable.FieldNames.Add(fieldNameTemp);

			// Centerline Sequence ToDate
			fieldNameTemp = new FieldDefinition
			{
				FieldLabel = Resources.ToDate,
				Description = Resources.DateSegmentRetired,
				MappingFields = FieldNamesSelector.PopulateDateFieldsList(allFields)
			};
			fieldsSought = new List<string> { FieldNames.CenterlineSequence.ToDate };
			fieldNameTemp.MappedField = ComboBoxHelper.SelectValue(fieldNameTemp.MappingFields, fieldsSought);
			centerlineSequenceTable.FieldNames.Add(fieldNameTemp);

            // Centerline Sequence NetworkId
            fieldNameTemp = new FieldDefinition
            {
                FieldLabel = Resources.NetworkID,
                Description = Resources.NetworkIDDescription,
                MappingFields = FieldNamesSelector.PopulateFieldsList(allFields, new List<esriFieldType> { esriFieldType.esriFieldTypeInteger, esriFieldType.esriFieldTypeSmallInteger })
            };
            fieldsSought = new List<string> { FieldNames.CenterlineSequence.NetworkId };
            fieldNameTemp.MappedField = ComboBoxHelper.SelectValue(fieldNameTemp.MappingFields, fieldsSought);
            centerlineSequenceTable.FieldNames.Add(fieldNameTemp);

			return centerlineSequenceTable;
		}

		/// <summary>
		/// Builds the largest set, seven roles, mixing numeric, id, string, date and integer
		/// filters.
		/// </summary>
		private MappedTable GetFieldsForRedline()
		{
			var allFields = RedlineFeatureClass.FeatureClass.Fields;
			var redlineFieldsList = new MappedTable { TableLabel = Resources.RedlineFeatureClass };

			// Redline FromMeasure
			var fieldNameTemp = new FieldDefinition
			{
				FieldLabel = Resources.FromMeasure,
				Description = Resources.FromMeasureDescription,
				MappingFields = FieldNamesSelector.PopulateNumericFieldsList(allFields)
			};
			var fieldsSought = new List<string> { FieldNames.Redline.FromMeasure };
			fieldNameTemp.MappedField = ComboBoxHelper.SelectValue(fieldNameTemp.MappingFields, fieldsSought);
			redlineFieldsList.FieldNames.Add(fieldNameTemp);

			// Redline ToMeasure
			fieldNameTemp = new FieldDefinition
			{
				FieldLabel = Resources.ToMeasure,
				Description = Resources.ToMeasureDescription,
				MappingFields = FieldNamesSelector.PopulateNumericFieldsList(allFields)
			};
			fieldsSought = new List<string> { FieldNames.Redline.ToMeasure };
			fieldNameTemp.MappedField = ComboBoxHelper.SelectValue(fieldNameTemp.MappingFields, fieldsSought);
			redlineFieldsList.FieldNames.Add(fieldNameTemp);

			// Redline RouteID
			fieldNameTemp = new FieldDefinition
			{
				FieldLabel = Core.Properties.Resources.RouteID,
				Description = Resources.RouteIDDescriptionPrimaryKey,
				MappingFields = FieldNamesSelector.PopulateIdFieldsList(allFields)
			};
			fieldsSought = new List<string> { FieldNames.Redline.RouteId };
			fieldNameTemp.MappedField = ComboBoxHelper.SelectValue(fieldNameTemp.MappingFields, fieldsSought);
			redlineFieldsList.FieldNames.Add(fieldNameTemp);

			// Redline Route Name
			fieldNameTemp = new FieldDefinition
			{
				FieldLabel = Resources.RouteName,
				Description = Resources.RouteNameDescription,
				MappingFields = FieldNamesSelector.PopulateStringFieldsList(allFields)
			};
			fieldsSought = new List<string> { FieldNames.Redline.RouteName };
			fieldNameTemp.MappedField = ComboBoxHelper.SelectValue(fieldNameTemp.MappingFields, fieldsSought);
			redlineFieldsList.FieldNames.Add(fieldNameTemp);

			// Redline Effective Date
			fieldNameTemp = new FieldDefinition
			{
				FieldLabel = Resources.EffectiveDate,
				Description = Resources.EffectiveDateDescription,
				MappingFields = FieldNamesSelector.PopulateDateFieldsList(allFields)
			};
			fieldsSought = new List<string> { FieldNames.Redline.EffectiveDate };
			fieldNameTemp.MappedField = ComboBoxHelper.SelectValue(fieldNameTemp.MappingFields, fieldsSought);
			redlineFieldsList.FieldNames.Add(fieldNameTemp);

			// Redline Activity Type
			fieldNameTemp = new FieldDefinition
			{
				FieldLabel = Resources.ActivityType,
				Description = Resources.ActivityTypeDescription,
				MappingFields = FieldNamesSelector.PopulateFieldsList(allFields, new List<esriFieldType> { esriFieldType.esriFieldTypeInteger, esriFieldType.esriFieldTypeSmallInteger })
			};
			fieldsSought = new List<string> { FieldNames.Redline.ActivityType };
			fieldNameTemp.MappedField = ComboBoxHelper.SelectValue(fieldNameTemp.MappingFields, fieldsSought);
			redlineFieldsList.FieldNames.Add(fieldNameTemp);

            // Redline Network Id
            fieldNameTemp = new FieldDefinition
            {
                FieldLabel = Resources.NetworkID,
                Description = Resources.NetworkIDDescription,
                MappingFields = FieldNamesSelector.PopulateFieldsList(allFields, new List<esriFieldType> { esriFieldType.esriFieldTypeInteger, esriFieldType.esriFieldTypeSmallInteger })
            };
            // Two names are given here, the configured one and "Network_Id", so SelectValue has a
            // second name to look for when picking the preselected candidate.
            fieldsSought = new List<string> { FieldNames.Redline.NetworkId, "Network_Id" };
            fieldNameTemp.MappedField = ComboBoxHelper.SelectValue(fieldNameTemp.MappingFields, fieldsSought);
            redlineFieldsList.FieldNames.Add(fieldNameTemp);

			return redlineFieldsList;
		}

		#endregion Tables and their Fields

		// Update the field names class.
		private void btnOk_Click(object sender, EventArgs e)
		{
			// In view mode nothing is written, and DialogResult is not set to OK.
			if (_readOnly)
			{
				Close();
				return;
			}

			// handy error checking if all layer and table tools were not present
			if (!IsInitializedProperly())
			{
				Close();
				return;
			}

			// Each table and field is looked up by its resource label, the same text set in the
			// Get* methods. If a label is not found, that FieldNames entry is left unchanged.
			var mappedTable = _mappedTables.Find(mt => mt.TableLabel == Resources.CalibrationPointFeatureClass);
			if (mappedTable != null)
			{
				// GetFieldName strips any " (alias)" suffix, so FieldNames receives the bare field
				// name.
				var mappedField = mappedTable.FieldNames.Find(fn => fn.FieldLabel == Resources.Measure);
				if (mappedField != null)
					FieldNames.CalibrationPoint.Measure = GetFieldName(mappedField.MappedField);

				mappedField = mappedTable.FieldNames.Find(fn => fn.FieldLabel == Resources.FromDate);
				if (mappedField != null)
					FieldNames.CalibrationPoint.FromDate = GetFieldName(mappedField.MappedField);

				mappedField = mappedTable.FieldNames.Find(fn => fn.FieldLabel == Resources.ToDate);
				if (mappedField != null)
					FieldNames.CalibrationPoint.ToDate = GetFieldName(mappedField.MappedField);

				mappedField = mappedTable.FieldNames.Find(fn => fn.FieldLabel == Core.Properties.Resources.RouteID);
				if (mappedField != null)
					FieldNames.CalibrationPoint.RouteId = GetFieldName(mappedField.MappedField);

                mappedField = mappedTable.FieldNames.Find(fn => fn.FieldLabel == Resources.NetworkID);
                if (mappedField != null)
                    FieldNames.CalibrationPoint.NetworkId = GetFieldName(mappedField.MappedField);
			}

			mappedTable = _mappedTables.Find(mt => mt.TableLabel == Resources.CenterlineFeatureClass);
			if (mappedTable != null)
			{
				// The centerline table's single definition is written back to RoadwayId.
				var mappedField = mappedTable.FieldNames.Find(fn => fn.FieldLabel == Resources.CenterlineID);
				if (mappedField != null) 
					FieldNames.Centerline.RoadwayId = GetFieldName(mappedField.MappedField);
			}

			mappedTable = _mappedTables.Find(mt => mt.TableLabel == Resources.CenterlineSequenceTable);
			if (mappedTable != null)
			{
				var mappedField = mappedTable.FieldNames.Find(fn => fn.FieldLabel == Resources.CenterlineID);
				if (mappedField != null) 
					FieldNames.CenterlineSequence.RoadwayId = GetFieldName(mappedField.MappedField);

				mappedField = mappedTable.FieldNames.Find(fn => fn.FieldLabel == Core.Properties.Resources.RouteID);
				if (mappedField != null) 
					FieldNames.CenterlineSequence.RouteId = GetFieldName(mappedField.MappedField);

				mappedField = mappedTable.FieldNames.Find(fn => fn.FieldLabel == Resources.FromDate);
				if (mappedField != null) 
					FieldNames.CenterlineSequence.FromDate = GetFieldName(mappedField.MappedField);

				mappedField = mappedTable.FieldNames.Find(fn => fn.FieldLabel == Resources.ToDate);
				if (mappedField != null) 
					FieldNames.CenterlineSequence.ToDate = GetFieldName(mappedField.MappedField);

                mappedField = mappedTable.FieldNames.Find(fn => fn.FieldLabel == Resources.NetworkID);
                if (mappedField != null)
                    FieldNames.CenterlineSequence.NetworkId = GetFieldName(mappedField.MappedField);
			}

			// Redline has seven roles, and each is written only if its definition is found by
			// label.
			mappedTable = _mappedTables.Find(mt => mt.TableLabel == Resources.RedlineFeatureClass);
			if (mappedTable != null)
			{
				var mappedField = mappedTable.FieldNames.Find(fn => fn.FieldLabel == Resources.FromMeasure);
				if (mappedField != null)
					FieldNames.Redline.FromMeasure = GetFieldName(mappedField.MappedField);

				mappedField = mappedTable.FieldNames.Find(fn => fn.FieldLabel == Resources.ToMeasure);
				if (mappedField != null)
					FieldNames.Redline.ToMeasure = GetFieldName(mappedField.MappedField);

				mappedField = mappedTable.FieldNames.Find(fn => fn.FieldLabel == Core.Properties.Resources.RouteID);
				if (mappedField != null)
					FieldNames.Redline.RouteId = GetFieldName(mappedField.MappedField);

				mappedField = mappedTable.FieldNames.Find(fn => fn.FieldLabel == Resources.RouteName);
				if (mappedField != null)
					FieldNames.Redline.RouteName = GetFieldName(mappedField.MappedField);

				mappedField = mappedTable.FieldNames.Find(fn => fn.FieldLabel == Resources.EffectiveDate);
				if (mappedField != null)
					FieldNames.Redline.EffectiveDate = GetFieldName(mappedField.MappedField);

				mappedField = mappedTable.FieldNames.Find(fn => fn.FieldLabel == Resources.ActivityType);
				if (mappedField != null)
					FieldNames.Redline.ActivityType = GetFieldName(mappedField.MappedField);

				mappedField = mappedTable.FieldNames.Find(fn => fn.FieldLabel == Resources.NetworkID);
				if (mappedField != null)
					FieldNames.Redline.NetworkId = GetFieldName(mappedField.MappedField);
			}

			// Setting OK tells the caller that FieldNames now holds the user's choices; the Cancel
			// path leaves it untouched.
			DialogResult = System.Windows.Forms.DialogResult.OK;
			Close();
		}

		// Fill field values when the user selects a table
		private void cboMappedTable_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Rows are cleared first so that switching tables never leaves rows from the previous
			// table in the grid.
			dgvFieldsToMap.Rows.Clear();
			if (cboMappedTable.SelectedIndex < 0)
				return;

			// Matches on the label text shown in the combo box; with duplicate labels, the first
			// table in _mappedTables would win.
			_selectedMappedTable = _mappedTables.Find(mt => mt.TableLabel == cboMappedTable.SelectedItem.ToString());
			if (_selectedMappedTable == null)
				return;

			// Rows are added in the same order as FieldNames, so grid row index N always refers to
			// FieldNames[N], the invariant CellLeave relies on.
			foreach (var fieldDefinition in _selectedMappedTable.FieldNames)
			{
				// Fill the grid with the field name, its mapping, and a description of the field.
				var rowIndex = dgvFieldsToMap.Rows.Add();
				dgvFieldsToMap[0, rowIndex].Value = fieldDefinition.FieldLabel;
				// Column 1 is the designer's combo box column, so the cast normally succeeds; the
				// null check just skips the value setup if it does not.
				var comboBox = dgvFieldsToMap[1, rowIndex] as System.Windows.Forms.DataGridViewComboBoxCell;
				if (comboBox != null)
				{
					// The candidate list is bound directly, so the cell offers exactly the strings
					// built by the Get* methods.
					comboBox.DataSource = fieldDefinition.MappingFields;
					if (comboBox.Items.Count > 0)
					{
						if (string.IsNullOrEmpty(fieldDefinition.MappedField))
							comboBox.Value = comboBox.Items[0];
						else
						{
							try
							{
								// Compares case-insensitively, so a stored "routeid" still selects
								// the candidate "RouteID". If nothing matches, Find returns null
								// and the cell is left without a selection.
								var matchingField = fieldDefinition.MappingFields.Find(obj => obj.Equals(fieldDefinition.MappedField, StringComparison.OrdinalIgnoreCase));
								// Any exception raised while assigning the value is swallowed by
								// the empty catch, and the row is still shown.
								comboBox.Value = matchingField;
							}
							catch { }
						}
					}
				}
				dgvFieldsToMap[2, rowIndex].Value = fieldDefinition.Description;

				// Color the cells if readonly
				if (_readOnly)
				{
					// Only the Map To column needs locking, because the name and description
					// columns are read-only in the designer.
					dgvFieldsToMap[1, rowIndex].ReadOnly = true;
					dgvFieldsToMap[0, rowIndex].Style.BackColor = System.Drawing.Color.LightGray;
					dgvFieldsToMap[1, rowIndex].Style.BackColor = System.Drawing.Color.LightGray;
					dgvFieldsToMap[2, rowIndex].Style.BackColor = System.Drawing.Color.LightGray;
				}
			}
		}

		// Store the Text value of the ComboBox in the FieldDefinition when user leaves the cell.
		private void dgvFieldsToMap_CellLeave(object sender, System.Windows.Forms.DataGridViewCellEventArgs e)
		{
			// Only the Map To column (index 1) holds an editable choice; leaving any other cell is
			// ignored.
			if (e.ColumnIndex != 1)
				return;

			if (_selectedMappedTable == null)
				return;

			// Relies on rows having been added in FieldNames order. For example, leaving row 2 of
			// the redline table updates its third definition, RouteID.
			var fieldDefinition = _selectedMappedTable.FieldNames[e.RowIndex];
			if (fieldDefinition == null)
				return;

			// EditedFormattedValue returns the text currently shown in the cell, including a
			// choice not yet committed to the cell's Value, so the pick is kept even when the user
			// leaves the cell right after choosing.
			var dgvComboBoxCell = dgvFieldsToMap[1, e.RowIndex] as System.Windows.Forms.DataGridViewComboBoxCell;
			if (dgvComboBoxCell != null)
				fieldDefinition.MappedField = dgvComboBoxCell.EditedFormattedValue as string;
			
		}

		// Strips out the alias from the field name.  ex) OBJECTID (OBJECTID).
		private string GetFieldName(string fieldAndAliasName)
		{
			// Cuts one character before the parenthesis, the space that separates name and alias.
			// For "OBJECTID (OBJECTID)", pos is 9 and Substring(0, 8) gives "OBJECTID". A string
			// with no "(" (pos is -1), or one that starts with "(", is returned whole.
			var pos = fieldAndAliasName.IndexOf("(");
			return pos > 0 ? fieldAndAliasName.Substring(0, pos - 1) : fieldAndAliasName;
		}

		#endregion Private Methods

		#region Private class: MappedTable

		/// <summary>
		/// Pairs a display label, which Load, the combo box and Ok all use as its key, with the
		/// ordered definitions that become grid rows.
		/// </summary>
		private class MappedTable
		{
			public string TableLabel;
			/// <summary>
			/// Readonly keeps the list instance fixed; the Get* methods add to it, and CellLeave
			/// indexes into it by grid row.
			/// </summary>
			public readonly List<FieldDefinition> FieldNames = new List<FieldDefinition>();
		}

		#endregion Private class: MappedTable
	}
}
