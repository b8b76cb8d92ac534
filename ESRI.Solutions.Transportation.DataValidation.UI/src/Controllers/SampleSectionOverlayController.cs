/*
 * Copies an event table to an output table and then trims, splits or deletes each copied event row
 * so that it lies within the route sample sections it overlaps. CreateParameterInfo defines four
 * tool parameters and ParseParameters reads them back into out values, which the caller passes on
 * to DoOverlay. DoOverlay copies the table with the CopyRows tool, resolves field positions into
 * instance fields, then walks the output rows inside one edit session and hands each row to
 * ProcessRows. The field indexes and the first inserted OID are instance state shared by these
 * methods, so SetupFieldIndexes must succeed before any row is processed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using ESRI.ArcGIS.DataManagementTools;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geoprocessing;
using ESRI.ArcGIS.Geoprocessor;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.Transportation.DataValidation.Core;
using ESRI.Solutions.Transportation.DataValidation.UI.Geoprocessing;
using NLog;

namespace ESRI.Solutions.Transportation.DataValidation.UI.Controllers
{
  /// <summary>
  /// Keeps per-run state in its fields, so one instance's field indexes and inserted-row marker
  /// belong to whichever overlay ran last.
  /// </summary>
  public class SampleSectionOverlayController
  {
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
    /// <summary>
    /// Shared helper used to unpack parameter values and decode table views and feature layers.
    /// </summary>
    private static readonly GPUtilities GpUtil = new GPUtilitiesClass();

    /// <summary>
    /// Positions of the parameters in the array built by CreateParameterInfo; ParseParameters reads
    /// the array by these indexes, so the Add order and these constants must change together.
    /// </summary>
    private const int InputTableParamIndex = 0;
    private const int OutputTableParamIndex = 1;
    private const int SampleSectionParamIndex = 2;
    private const int FieldMappingParamIndex = 3;

    /// <summary>
    /// Column positions of the event route ID and from and to measures in the output table, set by
    /// SetupFieldIndexes; -1 means not found.
    /// </summary>
    private int _indexRouteID = -1;
    private int _indexFromMeasure = -1;
    private int _indexToMeasure = -1;
    /// <summary>
    /// Column positions of the mapped fields in the sample section feature class, also set by
    /// SetupFieldIndexes.
    /// </summary>
    private int _indexSSRouteID = -1;
    private int _indexSSFromMeasure = -1;
    private int _indexSSToMeasure = -1;
    /// <summary>
    /// OID of the first row created by SplitEventRow in the current pass, or null before any split;
    /// DoOverlay's cursor skips rows at or above it.
    /// </summary>
    private int? _firstInsertedOID;

    /// <summary>
    /// Creates the parameter info for the tool.
    /// </summary>
    /// <returns></returns>
    public IArray CreateParameterInfo()
    {
      try
      {
        // The Add order fixes each parameter's index: input table, output table, then the optional
        // sample section layer and the optional field mapping.
        IArray parameters = new ArrayClass();
        IGPParameter parameter;
        parameter = DataValidationGpUtilities.CreateTableGpParameter(esriGPParameterType.esriGPParameterTypeRequired);
        parameters.Add(parameter);
        parameter = DataValidationGpUtilities.CreateOutputTableGpParameter(esriGPParameterType.esriGPParameterTypeRequired);
        parameters.Add(parameter);
        parameter = DataValidationGpUtilities.CreateSampleSectionEventLayerGpParameter(esriGPParameterType.esriGPParameterTypeOptional);
        parameters.Add(parameter);
        parameter = DataValidationGpUtilities.CreateFieldMappingGpParameter(esriGPParameterType.esriGPParameterTypeOptional);
        parameters.Add(parameter);
        return parameters;
      }
      catch (Exception ex)
      {
        Logger.InfoException("CreateParameterInfo() failed: " + ex.Message, ex);
        // Returns null instead of throwing when a parameter cannot be built.
        return null;
      }
    }

    /// <summary>
    /// Parses the parameters.
    /// </summary>
    /// <param name="parameters">The parameters.</param>
    /// <param name="gpMessages">The gp messages.</param>
    /// <param name="inputTable">The input table.</param>
    /// <param name="inputTableQF">The input table query filter.</param>
    /// <param name="sampleSectionFC">The sample section feature class.</param>
    /// <param name="eventRouteIdFieldName">Event RouteId field.</param>
    /// <param name="eventFromMeasureFieldName">Event FromMeasure field.</param>
    /// <param name="eventToMeasureFieldName">Event ToMeasure field.</param>
    /// <param name="sampleSectionRouteIdFieldName">Sample Section RouteId field.</param>
    /// <param name="sampleSectionFromMeasureFieldName">Sample Section FromMeasure field.</param>
    /// <param name="sampleSectionToMeasureFieldName">Sample Section ToMeasure field.</param>
    /// <param name="outputPath">The output path.</param>
    /// <param name="outputWorkspace">The output workspace.</param>
    /// <param name="outputTableName">Name of the output table.</param>
    /// <returns>
    /// true if the specified parameters were parsed; otherwise, false.
    /// </returns>
    public bool ParseParameters(IArray parameters, IGPMessages gpMessages,
      out ITable inputTable,
      out IQueryFilter inputTableQF,
      out IFeatureClass sampleSectionFC,
      out string eventRouteIdFieldName, out string eventFromMeasureFieldName, out string eventToMeasureFieldName,
      out string sampleSectionRouteIdFieldName, out string sampleSectionFromMeasureFieldName, out string sampleSectionToMeasureFieldName,
      out string outputPath, out IWorkspace outputWorkspace, out string outputTableName)
    {
      // Every out value starts null so each early false return leaves the caller with defined
      // values.
      inputTable = null;
      inputTableQF = null;
      sampleSectionFC = null;
      eventRouteIdFieldName = null;
      eventFromMeasureFieldName = null;
      eventToMeasureFieldName = null;
      sampleSectionRouteIdFieldName = null;
      sampleSectionFromMeasureFieldName = null;
      sampleSectionToMeasureFieldName = null;
      outputPath = null;
      outputWorkspace = null;
      outputTableName = null;

      try
      {
        // get input table
        IGPParameter parameter = parameters.Element[InputTableParamIndex] as IGPParameter;
        IGPValue gpValue = GpUtil.UnpackGPValue(parameter);
        // Yields both the table and any query filter attached to the view.
        GpUtil.DecodeTableView(gpValue, out inputTable, out inputTableQF);
        if (inputTable == null)
        {
          gpMessages.AddError(0,
            string.Format(Properties.Resources.InputTableValue, AdvancedLRS.Core.Properties.Resources.Null));
          return false;
        }

        IDataset ds = inputTable as IDataset;
        if (ds != null)
        {
          gpMessages.AddMessage(string.Format(Properties.Resources.InputTableValue, ds.Name));
        }

        // Gives callers a non-null filter even when the view carried none.
        if (inputTableQF == null)
        {
          inputTableQF = new QueryFilterClass();
        }

        // get sample section FC (optional)
        parameter = parameters.Element[SampleSectionParamIndex] as IGPParameter;
        // An absent or empty layer value leaves sampleSectionFC null, which later makes DoOverlay
        // stop after copying the table.
        if (parameter != null && !parameter.Value.IsEmpty())
        {
          gpValue = GpUtil.UnpackGPValue(parameter);
          // The layer's own filter is decoded but not used.
          IQueryFilter junk;
          GpUtil.DecodeFeatureLayer(gpValue, out sampleSectionFC, out junk);
          gpMessages.AddMessage(string.Format(Properties.Resources.SampleSectionEventLayerValue,
            sampleSectionFC == null ? AdvancedLRS.Core.Properties.Resources.Null : sampleSectionFC.AliasName));
        }
        else
        {
          gpMessages.AddMessage(string.Format(Properties.Resources.SampleSectionEventLayerValue, AdvancedLRS.Core.Properties.Resources.Null));
        }

        // if we have a sample section feature class, expect the rest of the parameters; update input table
        if (sampleSectionFC != null)
        {
          // get field mapping
          parameter = parameters.Element[FieldMappingParamIndex] as IGPParameter;
          gpValue = GpUtil.UnpackGPValue(parameter);
          // The mapping arrives as one comma-joined string of six names: event route ID, from and
          // to measure, then sample section route ID, from and to measure.
          string fieldMappingJoinedString = gpValue.GetAsText();
          if (string.IsNullOrEmpty(fieldMappingJoinedString))
          {
            gpMessages.AddError(0,
              string.Format(Properties.Resources.FieldMappingValue, AdvancedLRS.Core.Properties.Resources.Null));
            return false;
          }

          string[] fieldNames = fieldMappingJoinedString.Split(new [] { ',' });
          // Any other count is reported with the same message as a missing mapping.
          if (fieldNames.Length != 6)
          {
            gpMessages.AddError(0,
              string.Format(Properties.Resources.FieldMappingValue, AdvancedLRS.Core.Properties.Resources.Null));
            return false;
          }

          // Replace removes every match of the pattern and the result is upper-cased, so
          // "Event.route_id" becomes "ROUTE_ID"; upper case matters because SetupFieldIndexes
          // compares against upper-cased field names and aliases.
          var regex = new Regex("Event.", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
          eventRouteIdFieldName = regex.Replace(fieldNames[0], "").ToUpper();
          eventFromMeasureFieldName = regex.Replace(fieldNames[1], "").ToUpper();
          eventToMeasureFieldName = regex.Replace(fieldNames[2], "").ToUpper();
          // Same treatment for the sample section names, so "SampleSection.FROM_M" becomes
          // "FROM_M".
          regex = new Regex("SampleSection.", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
          sampleSectionRouteIdFieldName = regex.Replace(fieldNames[3], "").ToUpper();
          sampleSectionFromMeasureFieldName = regex.Replace(fieldNames[4], "").ToUpper();
          sampleSectionToMeasureFieldName = regex.Replace(fieldNames[5], "").ToUpper();

          gpMessages.AddMessage(string.Format(Properties.Resources.FieldMappingValue, gpValue.GetAsText()));
          gpMessages.AddMessage(string.Format(Properties.Resources.EventRouteIDFieldName, eventRouteIdFieldName));
          gpMessages.AddMessage(string.Format(Properties.Resources.EventFromMeasureFieldName, eventFromMeasureFieldName));
          gpMessages.AddMessage(string.Format(Properties.Resources.EventToMeasureFieldName, eventToMeasureFieldName));
          gpMessages.AddMessage(string.Format(Properties.Resources.SampleSectionRouteIDFieldName, sampleSectionRouteIdFieldName));
          gpMessages.AddMessage(string.Format(Properties.Resources.SampleSectionFromMeasureFieldName, sampleSectionFromMeasureFieldName));
          gpMessages.AddMessage(string.Format(Properties.Resources.SampleSectionToMeasureFieldName, sampleSectionToMeasureFieldName));
        }

        // get output table name
        parameter = parameters.Element[OutputTableParamIndex] as IGPParameter;
        gpValue = GpUtil.UnpackGPValue(parameter);
        // The output parameter holds the full path of the table to create, workspace and table
        // name together.
        outputPath = gpValue.GetAsText();
        if (outputPath.Length <= 0)
        {
          gpMessages.AddError(0,
            string.Format(Properties.Resources.OutputTableName, AdvancedLRS.Core.Properties.Resources.Null));
          return false;
        }

        // The text after the last backslash is the table name and the text before it the workspace
        // path; for C:\data\out.gdb\Result the workspace is C:\data\out.gdb and the table Result.
        int index = outputPath.LastIndexOf("\\");
        // A path with no backslash cannot be split into workspace and table, so it is rejected.
        if (index == -1)
        {
          gpMessages.AddError(0,
            string.Format(Properties.Resources.OutputTableName, AdvancedLRS.Core.Properties.Resources.Null));
          return false;
        }
        string outputWorkspaceName = outputPath.Substring(0, index);
        outputTableName = outputPath.Substring(index + 1, outputPath.Length - index - 1);
        // A path ending in a backslash leaves an empty table name and is rejected.
        if (string.IsNullOrEmpty(outputTableName))
        {
          gpMessages.AddError(0,
            string.Format(Properties.Resources.OutputTableName, AdvancedLRS.Core.Properties.Resources.Null));
          return false;
        }
        gpMessages.AddMessage(string.Format(Properties.Resources.OutputTableName, outputTableName));

        // get output workspace
        outputWorkspace = DataValidationUtilities.GetWorkspace(outputWorkspaceName);
        if (outputWorkspace == null)
        {
          gpMessages.AddError(0,
            string.Format(Properties.Resources.OutputWorkspaceName, AdvancedLRS.Core.Properties.Resources.Null));
          return false;
        }
        gpMessages.AddMessage(string.Format(Properties.Resources.OutputWorkspaceName, outputWorkspaceName));

        gpMessages.AddMessage(" ");
        return true;
      }
      catch (Exception ex)
      {
        Logger.InfoException("ParseParameters() failed: " + ex.Message, ex);
        return false;
      }
    }

    /// <summary>
    /// Copies the input table and overlays it with the sample sections.
    /// </summary>
    /// <param name="gpMessages">The gp messages.</param>
    /// <param name="trackCancel">The track cancel.</param>
    /// <param name="inputTable">The input table.</param>
    /// <param name="inputTableQF">The input table query filter.</param>
    /// <param name="sampleSectionFC">The sample section feature class.</param>
    /// <param name="eventRouteIdFieldName">Event RouteId field.</param>
    /// <param name="eventFromMeasureFieldName">Event FromMeasure field.</param>
    /// <param name="eventToMeasureFieldName">Event ToMeasure field.</param>
    /// <param name="sampleSectionRouteIdFieldName">Sample Section RouteId field.</param>
    /// <param name="sampleSectionFromMeasureFieldName">Sample Section FromMeasure field.</param>
    /// <param name="sampleSectionToMeasureFieldName">Sample Section ToMeasure field.</param>
    /// <param name="outputPath">The output path.</param>
    /// <param name="outputWorkspace">The output workspace.</param>
    /// <param name="outputTableName">Name of the output table.</param>
    /// <returns>
    /// true if the overlay succeeded; otherwise, false.
    /// </returns>
    public bool DoOverlay(IGPMessages gpMessages, ITrackCancel trackCancel,
      ITable inputTable, IQueryFilter inputTableQF, IFeatureClass sampleSectionFC,
      string eventRouteIdFieldName, string eventFromMeasureFieldName, string eventToMeasureFieldName,
      string sampleSectionRouteIdFieldName, string sampleSectionFromMeasureFieldName, string sampleSectionToMeasureFieldName,
      string outputPath, IWorkspace outputWorkspace, string outputTableName)
    {
      // Declared outside the try so the catch and finally blocks can both end the edit session
      // started below.
      ESRI.Solutions.AdvancedLRS.Core.DAL.WorkspaceEditing workspaceEditing = null;
      try
      {
        // export input table to output table
        if (!CloneEventTable(inputTable, outputPath, gpMessages))
        {
          return false;
        }
        // Without a sample section layer the result is the unmodified copy.
        if (sampleSectionFC == null)
        {
          return true;
        }

        // setup
        IFeatureWorkspace ws = outputWorkspace as IFeatureWorkspace;
        if (ws != null)
        {
          ITable outputTable = ws.OpenTable(outputTableName);
          // Field positions must be resolved before any row is read, because ProcessRows,
          // UpdateEventRow and SplitEventRow index rows by them.
          if (!SetupFieldIndexes(outputTable, sampleSectionFC, gpMessages, eventRouteIdFieldName, eventFromMeasureFieldName,
            eventToMeasureFieldName, sampleSectionRouteIdFieldName, sampleSectionFromMeasureFieldName, sampleSectionToMeasureFieldName))
          {
            return false;
          }

          // start editing
          IDataset ds = outputTable as IDataset;
          if (ds != null)
          {
            workspaceEditing = new ESRI.Solutions.AdvancedLRS.Core.DAL.WorkspaceEditing(ds.Workspace as IWorkspaceEdit2);
            workspaceEditing.StartEditing(true);
            // All deletes, updates and inserts of the pass fall inside this one edit operation.
            workspaceEditing.StartEditOperation();

            // process
            using (var comLifetimeManager = new ComReleaser())
            {
              // Reset each run so a marker left by an earlier overlay cannot make this pass skip
              // original rows.
              _firstInsertedOID = null;
              IRow eventRow;
              // Cursor over the whole output table with no filter; non-recycling, so each NextRow
              // returns a separate row object.
              ICursor cursor = outputTable.Search(null, false);
              comLifetimeManager.ManageLifetime(cursor);
              while ((eventRow = cursor.NextRow()) != null)
              {
                // Rows created by SplitEventRow can come back later in this same cursor; they
                // already fit one section, so any row whose OID is at or above the first clone's
                // OID is passed over. This depends on new rows receiving higher OIDs than the
                // copied ones.
                if (_firstInsertedOID.HasValue && eventRow.OID >= _firstInsertedOID)
                {
                  continue;
                }
                if (!ProcessRows(eventRow, sampleSectionFC, gpMessages, sampleSectionRouteIdFieldName,
                                  sampleSectionFromMeasureFieldName, sampleSectionToMeasureFieldName))
                {
                  // A failing row stops the edit session without saving and ends the pass at once.
                  workspaceEditing.StopEditOperation();
                  workspaceEditing.StopEditing(false);
                  return false;
                }
              }
            }
          }
        }

        // Also reached when the workspace is not a feature workspace or the table is not a
        // dataset, in which case only the copy was made.
        return true;
      }
      catch (Exception ex)
      {
        Logger.InfoException("DoOverlay() failed: " + ex.Message, ex);
        // An exception inside the edit session stops it without saving, as a failed row does.
        if (workspaceEditing != null)
        {
          workspaceEditing.StopEditing(false);
        }
        return false;
      }
      finally
      {
        // stop editing
        if (workspaceEditing != null)
        {
          // Reached on every return path after editing started. The edits are saved only when no
          // failure path has already stopped editing without saving.
          workspaceEditing.StopEditOperation();
          workspaceEditing.StopEditing(true);
        }
      }
    }

    /// <summary>
    /// Decides one event row's fate by the number of overlapping sample sections: none deletes it,
    /// one trims it, several split it into one row per section. Returns false after reporting any
    /// error so DoOverlay can abandon the edits.
    /// </summary>
    private bool ProcessRows(IRow eventRow, IFeatureClass sampleSectionFC, IGPMessages gpMessages,
      string sampleSectionRouteIdFieldName, string sampleSectionFromMeasureFieldName, string sampleSectionToMeasureFieldName)
    {
      try
      {
        // query sample section for overlapping data
        string eventRouteId = eventRow.Value[_indexRouteID].ToString();
        // Passed to Enquote together with the route ID, so the where clause can be built for both
        // string and non-string route fields.
        bool stringField = eventRow.Fields.Field[_indexRouteID].Type == esriFieldType.esriFieldTypeString;
        // Invariant culture keeps a period as the decimal separator, so the measures can be placed
        // straight into the SQL text and converted back to double below.
        string eventFromMeasure = Convert.ToString(eventRow.Value[_indexFromMeasure], CultureInfo.InvariantCulture);
        string eventToMeasure = Convert.ToString(eventRow.Value[_indexToMeasure], CultureInfo.InvariantCulture);

        IQueryFilter qf = new QueryFilterClass();
        // A section matches when its start lies in [eventFrom, eventTo), its end lies in
        // (eventFrom, eventTo], or it covers the whole event. For an event 5 to 10, sections 7-12,
        // 3-7 and 2-12 match the first, second and third tests, while 0-5 and 10-15 only touch the
        // event and match none.
        qf.WhereClause = sampleSectionRouteIdFieldName + " = " + eventRouteId.Enquote(stringField) +
                         " AND ((" + sampleSectionFromMeasureFieldName + " >= " + eventFromMeasure + " AND " + sampleSectionFromMeasureFieldName + " < " + eventToMeasure + ") " +
                         "OR (" + sampleSectionToMeasureFieldName + " > " + eventFromMeasure + " AND " + sampleSectionToMeasureFieldName + " <= " + eventToMeasure + ") " +
                         "OR (" + sampleSectionFromMeasureFieldName + " < " + eventFromMeasure + " AND " + sampleSectionToMeasureFieldName + " > " + eventToMeasure + "))";

        using (var comLifetimeManager = new ComReleaser())
        {
          // When the cast gives null, the event row is left as it is and true is returned.
          ICursor cursor = sampleSectionFC.Search(qf, false) as ICursor;
          if (cursor != null)
          {
            comLifetimeManager.ManageLifetime(cursor);
            // Every match is gathered before acting because the count picks the action; the
            // non-recycling cursor makes it valid to hold the row objects in a list.
            List<IRow> overlappingSampleSectionRows = new List<IRow>();
            IRow ssRow;
            while ((ssRow = cursor.NextRow()) != null)
            {
              overlappingSampleSectionRows.Add(ssRow);
            }

            // process rows
            if (overlappingSampleSectionRows.Count == 0)
            {
              // if there are no overlapping sample sections, then delete the event row
              eventRow.Delete();
            }
            else if (overlappingSampleSectionRows.Count == 1)
            {
              // update the event measures to line up with the sample section
              if (!UpdateEventRow(eventRow, Convert.ToDouble(eventFromMeasure, CultureInfo.InvariantCulture), Convert.ToDouble(eventToMeasure, CultureInfo.InvariantCulture),
                overlappingSampleSectionRows[0], gpMessages))
              {
                return false;
              }
            }
            else
            {
              // our event spans more than one sample section - need to break it up!
              if (!SplitEventRow(eventRow, Convert.ToDouble(eventFromMeasure, CultureInfo.InvariantCulture), Convert.ToDouble(eventToMeasure, CultureInfo.InvariantCulture), overlappingSampleSectionRows,
                gpMessages))
              {
                return false;
              }
            }
          }
        }

        return true;
      }
      catch (Exception ex)
      {
        Logger.InfoException("ProcessRows() failed: " + ex.Message, ex);
        gpMessages.AddError(0,
          string.Format(Properties.Resources.ProcessRowsError, ex.Message));
        return false;
      }
    }

    /// <summary>
    /// Runs the CopyRows geoprocessing tool to write the table's rows to outputPath. The tool is
    /// named as ToolName_Alias, and its arguments go in a variant array in the order input rows
    /// then output table. Any exception is reported as an error message and gives false.
    /// </summary>
    private bool CloneEventTable(ITable table, string outputPath, IGPMessages gpMessages)
    {
      try
      {
        var copyRows = new CopyRows
        {
           in_rows = table,
           out_table = outputPath
        };
        var variantArray = new VarArrayClass();
        variantArray.Add(copyRows.in_rows);
        variantArray.Add(copyRows.out_table);
        var gp = new Geoprocessor();
        gp.Execute(copyRows.ToolName + "_" + copyRows.Alias, variantArray, null);
        return true;
      }
      catch (Exception ex)
      {
        Logger.InfoException("CloneEventTable() failed: " + ex.Message, ex);
        gpMessages.AddError(0,
          string.Format(Properties.Resources.CloneEventTableError, ex.Message));
        return false;
      }
    }

    /// <summary>
    /// Clips the row to the section: the from measure is raised to the section start if it lies
    /// below it, and the to measure is lowered to the section end if it lies above it. Event 5-10
    /// with section 3-7 gives 5-7, and with section 6-8 gives 6-8. The passed measures are
    /// compared, not the row's current values.
    /// </summary>
    private bool UpdateEventRow(IRow eventRow, double eventFromMeasure, double eventToMeasure, IRow sampleSectionRow, IGPMessages gpMessages)
    {
      try
      {
        // get from/to measures off Sample Section row
        double ssFromMeasure = Convert.ToDouble(sampleSectionRow.Value[_indexSSFromMeasure]);
        double ssToMeasure = Convert.ToDouble(sampleSectionRow.Value[_indexSSToMeasure]);

        // compare event from/to measures to sample section from/to measures
        // if needed, set event from/to measures to sample section from/to measures
        bool storeNeeded = false;
        if (eventFromMeasure < ssFromMeasure)
        {
          storeNeeded = true;
          eventRow.set_Value(_indexFromMeasure, ssFromMeasure);
        }
        if (eventToMeasure > ssToMeasure)
        {
          storeNeeded = true;
          eventRow.set_Value(_indexToMeasure, ssToMeasure);
        }
        // The row is written only when at least one measure changed, so events already inside
        // their section cause no store.
        if (storeNeeded)
        {
          eventRow.Store();
        }

        return true;
      }
      catch (Exception ex)
      {
        Logger.InfoException("UpdateEventRow() failed: " + ex.Message, ex);
        gpMessages.AddError(0,
          string.Format(Properties.Resources.UpdateEventRowError, ex.Message));
        return false;
      }
    }

    /// <summary>
    /// Makes one row per overlapping section: the first section in the list trims the original row,
    /// and each later one gets a new row in the same table carrying the original's attributes. With
    /// event 5-10 and sections 3-7 then 7-12 in that order, the original becomes 5-7 and the clone
    /// 7-10. Sections are taken in cursor order, without sorting.
    /// </summary>
    private bool SplitEventRow(IRow eventRow, double eventFromMeasure, double eventToMeasure, List<IRow> sampleSectionRows,
      IGPMessages gpMessages)
    {
      try
      {
        for (int i = 0; i < sampleSectionRows.Count; i++)
        {
          IRow ssRow = sampleSectionRows[i];
          if (i == 0)
          {
            // update original row
            if (!UpdateEventRow(eventRow, eventFromMeasure, eventToMeasure, ssRow, gpMessages))
            {
              return false;
            }
          }
          else
          {
            // clone row and adjust from/to measures to match overlapping sample section
            IRow clonedRow = eventRow.Table.CreateRow();
            CopyRowAttributes(eventRow, clonedRow);
            // The original row is already cut to the first section, so the clone starts again
            // from the event's own measures.
            clonedRow.set_Value(_indexFromMeasure, eventFromMeasure);
            clonedRow.set_Value(_indexToMeasure, eventToMeasure);
            clonedRow.Store();
            // Only the first clone's OID is kept; DoOverlay's cursor uses it to skip this row and
            // every later one created in the pass.
            if (!_firstInsertedOID.HasValue)
            {
              _firstInsertedOID = clonedRow.OID;
            }
            // Clips the clone against its own section, using the event's original measures.
            if (!UpdateEventRow(clonedRow, eventFromMeasure, eventToMeasure, ssRow, gpMessages))
            {
              return false;
            }
          }
        }

        return true;
      }
      catch (Exception ex)
      {
        Logger.InfoException("SplitEventRow() failed: " + ex.Message, ex);
        gpMessages.AddError(0,
          string.Format(Properties.Resources.SplitEventRowError, ex.Message));
        return false;
      }
    }

    /// <summary>
    /// Copies each field value except the OID by position, which works because both rows belong to
    /// the same table. A field that refuses a value keeps whatever the new row already held, and
    /// copying goes on with the next field.
    /// </summary>
    private void CopyRowAttributes(IRow origRow, IRow clonedRow)
    {
      for (int i = 0; i < origRow.Fields.FieldCount; i++)
      {
        if (origRow.Fields.Field[i].Type != esriFieldType.esriFieldTypeOID)
        {
          // we need to do a try/catch here because this row could contain non-editable field values
          try
          {
            clonedRow.set_Value(i, origRow.Value[i]);
          }
          catch (Exception)
          {
          }
        }
      }
    }

    /// <summary>
    /// Finds each mapped field by prefix match against the upper-cased name or alias, first in the
    /// output table and then in the sample section class. A later matching field replaces an
    /// earlier match until all three are found, then the scan stops; with mapped name FROM, a field
    /// named FROM_M also matches. A field still missing is reported and false returned, so
    /// DoOverlay never reaches row processing with a -1 index.
    /// </summary>
    private bool SetupFieldIndexes(ITable outputTable, IFeatureClass sampleSectionFC, IGPMessages gpMessages,
      string eventRouteIdFieldName, string eventFromMeasureFieldName, string eventToMeasureFieldName,
      string sampleSectionRouteIdFieldName, string sampleSectionFromMeasureFieldName, string sampleSectionToMeasureFieldName)
    {
      try
      {
        _indexRouteID = -1;
        _indexFromMeasure = -1;
        _indexToMeasure = -1;
        for (int i = 0; i < outputTable.Fields.FieldCount; i++)
        {
          IField fld = outputTable.Fields.Field[i];
          string fieldName = fld.Name.ToUpper();
          string fieldAliasName = fld.AliasName.ToUpper();
          if (fieldName.StartsWith(eventRouteIdFieldName) || fieldAliasName.StartsWith(eventRouteIdFieldName))
          {
            _indexRouteID = i;
          }
          if (fieldName.StartsWith(eventFromMeasureFieldName) || fieldAliasName.StartsWith(eventFromMeasureFieldName))
          {
            _indexFromMeasure = i;
          }
          if (fieldName.StartsWith(eventToMeasureFieldName) || fieldAliasName.StartsWith(eventToMeasureFieldName))
          {
            _indexToMeasure = i;
          }
          // Stopping once all three are set keeps the first complete set of matches instead of
          // letting later fields replace them.
          if (_indexRouteID != -1 && _indexFromMeasure != -1 && _indexToMeasure != -1)
          {
            break;
          }
        }
        // Checked in route, from, to order, so only the first missing field is reported.
        if (_indexRouteID < 0)
        {
          gpMessages.AddError(0, 
            string.Format(Properties.Resources.CannotFindEventFieldName, eventRouteIdFieldName));
          return false;
        }
        if (_indexFromMeasure < 0)
        {
          gpMessages.AddError(0,
            string.Format(Properties.Resources.CannotFindEventFieldName, eventFromMeasureFieldName));
          return false;
        }
        if (_indexToMeasure < 0)
        {
          gpMessages.AddError(0,
            string.Format(Properties.Resources.CannotFindEventFieldName, eventToMeasureFieldName));
          return false;
        }

        _indexSSRouteID = -1;
        _indexSSFromMeasure = -1;
        _indexSSToMeasure = -1;
        // The same search runs over the sample section fields with the sample section names.
        for (int i = 0; i < sampleSectionFC.Fields.FieldCount; i++)
        {
          IField fld = sampleSectionFC.Fields.Field[i];
          string fieldName = fld.Name.ToUpper();
          string fieldAliasName = fld.AliasName.ToUpper();
          if (fieldName.StartsWith(sampleSectionRouteIdFieldName) || fieldAliasName.StartsWith(sampleSectionRouteIdFieldName))
          {
            _indexSSRouteID = i;
          }
          if (fieldName.StartsWith(sampleSectionFromMeasureFieldName) || fieldAliasName.StartsWith(sampleSectionFromMeasureFieldName))
          {
            _indexSSFromMeasure = i;
          }
          if (fieldName.StartsWith(sampleSectionToMeasureFieldName) || fieldAliasName.StartsWith(sampleSectionToMeasureFieldName))
          {
            _indexSSToMeasure = i;
          }
          if (_indexSSRouteID != -1 && _indexSSFromMeasure != -1 && _indexSSToMeasure != -1)
          {
            break;
          }
        }
        // As above, only the first missing sample section field is reported.
        if (_indexSSRouteID < 0)
        {
          gpMessages.AddError(0, 
            string.Format(Properties.Resources.CannotFindSampleSectionFieldName, sampleSectionRouteIdFieldName));
          return false;
        }
        if (_indexSSFromMeasure < 0)
        {
          gpMessages.AddError(0,
            string.Format(Properties.Resources.CannotFindSampleSectionFieldName, sampleSectionFromMeasureFieldName));
          return false;
        }
        if (_indexSSToMeasure < 0)
        {
          gpMessages.AddError(0,
            string.Format(Properties.Resources.CannotFindSampleSectionFieldName, sampleSectionToMeasureFieldName));
          return false;
        }

        return true;
      }
      catch (Exception ex)
      {
        Logger.InfoException("SetupFieldIndexes() failed: " + ex.Message, ex);
        gpMessages.AddError(0,
          string.Format(Properties.Resources.SetupFieldIndexesError, ex.Message));
        return false;
      }
    }
  }
}
