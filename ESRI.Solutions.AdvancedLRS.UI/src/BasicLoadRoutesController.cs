/*
 * Backs the route-loading UI. It lets the user pick a source polyline feature class and fills the
 * route-ID, date and field-mapping controls from that class's schema. It then validates the chosen
 * mapping against a target network and scans the source for overlapping or conflicting routes
 * before a derived class's LoadRoutes runs. Shared state lives in the protected fields: the source
 * feature class and its full name, field indices built by SetupExtraFieldIndices and then
 * SetupSourceRouteIdFieldIndices (in that order), and the five duplicate builders read through
 * Duplicates. Most public methods catch exceptions, log them and report failure through a false
 * result, often with _errorMsg filled. The protected helpers turn source features into route,
 * centerline and network-feature objects, copy schema pieces into the network feature class and
 * write the edit log for a load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using ESRI.ArcGIS.DataSourcesRaster;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Geoprocessing;
using ESRI.ArcGIS.GeoprocessingUI;
using ESRI.ArcGIS.ADF;
using ESRI.ArcGIS.CatalogUI;
using ESRI.ArcGIS.Catalog;
using ESRI.ArcGIS.esriSystem;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using NLog;
using DataRow = System.Data.DataRow;
using ComboBox = System.Windows.Forms.ComboBox;
using ComReleaser = ESRI.Solutions.AdvancedLRS.Core.Utils.ComReleaser;
using DataGridViewButtonCell = System.Windows.Forms.DataGridViewButtonCell;
using DataGridViewComboBoxCell = System.Windows.Forms.DataGridViewComboBoxCell;
using DataGridViewRow = System.Windows.Forms.DataGridViewRow;

namespace ESRI.Solutions.AdvancedLRS.UI
{
  /// <summary>
  /// Provides methods that are used in UI for loading routes from external data sources
  /// </summary>
  public abstract class BasicLoadRoutesController
  {
    #region Instance Fields

    /// <summary>
    /// The LRS every operation reads from and writes to; set once by the constructor and used for
    /// field names, workspace, centerline and calibration point classes.
    /// </summary>
    protected readonly Lrs _lrs;
    protected IFeatureClass _srcPolylineFC; //Polyline layer from which network routes are loaded
    protected string _srcPolylineFCFullName; // The Name to use in a geoprocessing command
    /// <summary>
    /// One entry per route key field of the network, in the order GetRouteFieldNames returns them;
    /// filled by SetupSourceRouteIdFieldIndices and read by ReadNetworkRoute to assemble each
    /// feature's route ID parts.
    /// </summary>
    protected int[] _srcRouteIdIndices; // Array of routeId field indices
    /// <summary>
    /// Source field index of the column mapped to the network's route name field, or -1 when no
    /// mapping row targets it; SetupExtraFieldIndices resets it to -1 on each call.
    /// </summary>
    protected int _srcRouteNameIndex; // Index of RouteName field
    /// <summary>
    /// Parallel to the rows of the field mapping: column 0 holds the source field index and column
    /// 1 the network field index of the same row, e.g. mapping row 2 ("DIST","District") gives
    /// [2,0] and [2,1].
    /// </summary>
    protected int[,] _extraColumnIndices; //2-d array to hold index of extra column
    /// <summary>
    /// Route ID overlaps found by IsOverlap: full date overlaps when overlaps are allowed, or any
    /// overlap when they are not. The first line appended is a header.
    /// </summary>
    protected StringBuilder _duplicates1;
    /// <summary>
    /// Partial date overlaps accepted while overlaps are allowed; these features are still loaded.
    /// </summary>
    protected StringBuilder _duplicates2;
    /// <summary>
    /// The third through fifth builders hold route-ID/route-name conflicts: one ID with several
    /// names, one name with several IDs, and source names that differ from the name already stored
    /// in the network for that ID.
    /// </summary>
    protected StringBuilder _duplicates3OneRouteIdManyRouteNames;
    protected StringBuilder _duplicates4OneRouteNameManyRouteIds;
    protected StringBuilder _duplicates5MismatchedRouteNames;
    /// <summary>
    /// Set by the public methods on failure and cleared at the start of each; callers show it when
    /// a method returns false (or true, for FindUnmappedFields).
    /// </summary>
    protected string _errorMsg = string.Empty;
    /// <summary>
    /// Raised by CancelLoading; nothing else in this class reads or resets it.
    /// </summary>
    protected bool _canceled;
    /// <summary>
    /// Time of the last message pump, used by ProcessApplicationEvents to throttle
    /// Application.DoEvents to at most one call per 500 ms.
    /// </summary>
    private DateTime _lastTimeEventsWereProcessed = DateTime.Now;

    protected TimeSpan _loadRoutesTime = TimeSpan.Zero;
    protected TimeSpan _stopEditTime = TimeSpan.Zero;

    #endregion

    #region Logger

    // ReSharper disable once InconsistentNaming
    protected readonly Logger Logger = LogManager.GetCurrentClassLogger();

    #endregion

    #region Interface Properties

    /// <summary>
    /// Exposes any error message that had been generated.
    /// </summary>
    public string ErrorMsg
    {
      // Holds the last message written by a public method, or empty when the last call succeeded.
      get { return _errorMsg; }
    }

    /// <summary>
    /// Exposes the string containing any duplicates.
    /// </summary>
    public string Duplicates
    {
      get
      {
        // Joins the non-empty builders in the order 1, 2, 3, 4, 5, with two blank lines between
        // sections. It relies on all five builders existing, which CheckForDuplicates guarantees
        // by recreating them on each run.
        string dupList = string.Empty;

        if (_duplicates1.Length > 0 && _duplicates2.Length > 0)
        {
          // When both overlap lists exist they are separated by three newlines, i.e. two blank
          // lines, the same separator used for the later sections.
          dupList = _duplicates1 + Environment.NewLine + Environment.NewLine + Environment.NewLine + _duplicates2;
        }
        else if (_duplicates1.Length > 0)
        {
          dupList = _duplicates1.ToString();
        }
        else if (_duplicates2.Length > 0)
        {
          dupList = _duplicates2.ToString();
        }

        if (_duplicates3OneRouteIdManyRouteNames.Length > 0)
        {
          // The separator is added only if something precedes this section, so the result never
          // starts with blank lines.
          dupList += ((dupList.Length > 0) ? Environment.NewLine + Environment.NewLine + Environment.NewLine : "") + _duplicates3OneRouteIdManyRouteNames;
        }

        if (_duplicates4OneRouteNameManyRouteIds.Length > 0)
        {
          dupList += ((dupList.Length > 0) ? Environment.NewLine + Environment.NewLine + Environment.NewLine : "") + _duplicates4OneRouteNameManyRouteIds;
        }

        if (_duplicates5MismatchedRouteNames.Length > 0)
        {
          dupList += ((dupList.Length > 0) ? Environment.NewLine + Environment.NewLine + Environment.NewLine : "") + _duplicates5MismatchedRouteNames;
        }

        // Returns an empty string when no builder holds text.
        return dupList;
      }
    }

    /// <summary>
    /// Exposes the polyline FeatureClass from which network routes are loaded.
    /// </summary>
    public IFeatureClass SourcePolylineFC
    {
      get { return _srcPolylineFC; }
    }

    /// <summary>
    /// Exposes the name of the polyline FeatureClass from which network routes are loaded.
    /// </summary>
    public string SourcePolylineFCFullName
    {
      get { return _srcPolylineFCFullName; }
    }

    /// <summary>
    /// Exposes the Lrs being used for LoadRoutes.
    /// </summary>
    public Lrs Lrs { get { return _lrs; } }

    #endregion

    #region Constructor

    public BasicLoadRoutesController(Lrs lrs)
    {
      // Only the LRS is captured here; the source feature class stays null until ChangePolylineFC
      // succeeds, and the Populate methods do nothing before then.
      _lrs = lrs;
    }

    #endregion

    #region Interface Methods

    /// <summary>
    /// Determines whether a network is empty.
    /// </summary>
    public static bool NetworkIsEmpty(Lrs lrs, Network network, out bool hasOrphanedData, out string errorMsg)
    {
      // Classifies a network by three counts: centerline sequence records and calibration points
      // with its NetworkId, plus features in its network feature class. It returns true only when
      // all three are zero. For example, 0 network routes and 3 calibration points gives false
      // with hasOrphanedData true.
      errorMsg = string.Empty;
      hasOrphanedData = false;

      try
      {
        using (var releaser = new ComReleaser())
        {
          IQueryFilter queryFilter = new QueryFilterClass();
          releaser.ManageLifetime(queryFilter);

          // NetworkId is numeric here, so it is concatenated unquoted into the where clause; the
          // same filter object is reused for the calibration point count.
          queryFilter.WhereClause = lrs.FieldNames.CenterlineSequence.NetworkId + " = " + network.NetworkId;
          long numRecords = lrs.CenterlineSequenceTable.RowCount(queryFilter);
          queryFilter.WhereClause = lrs.FieldNames.CalibrationPoint.NetworkId + " = " + network.NetworkId;
          long numCPs = lrs.CalibrationPointFeatureClass.FeatureCount(queryFilter);
          IFeatureClass networkFC = DynamicFeatureClass.GetNetworkFeatureClass(lrs, network);
          releaser.ManageLifetime(networkFC);
          // A null filter counts every feature in the network feature class.
          long numNetworkRoutes = networkFC.FeatureCount(null);
          // Orphaned means the network has no routes but still owns sequence records or
          // calibration points.
          hasOrphanedData = (numNetworkRoutes == 0 && (numRecords > 0 || numCPs > 0));
          return (numRecords == 0 && numCPs == 0 && numNetworkRoutes == 0);
        }
      }
      catch (Exception ex)
      {
        // Logged through a fresh class logger because this method is static and cannot reach the
        // instance Logger.
        LogManager.GetCurrentClassLogger().InfoException("NetworkIsEmpty() failed: " + ex.Message, ex);
        errorMsg = string.Format(Properties.Resources.AccessNetworkError, ex.Message);
        // On failure the network is reported as not empty, so callers never treat an unreadable
        // network as safe to overwrite.
        return false;
      }
    }

    public void PopulateRouteIDCombobox(ComboBox cboRouteIdField)
    {
      try
      {
        if (_srcPolylineFC != null)
        {
          // Lists the candidate ID fields of the current source class; the existing items of the
          // combo are replaced by the helper.
          ComboBoxHelper.PopulateIdFieldsList(cboRouteIdField, _srcPolylineFC.Fields, false);
          if (cboRouteIdField.Items.Count > 0)
          {
            // Selects the first entry as a fallback before trying the preferred names, so some
            // field stays selected even if no name matches.
            cboRouteIdField.SelectedIndex = 0;
            //-- hopefully the 0th non-geo field is actually an id field; next, look for other candidates
            ComboBoxHelper.SelectItem(cboRouteIdField, new[] { "Route_Id", "RouteId", "Route_Identifier", "RouteIdentifier" });
            // A second, looser set of names is tried only when the first attempt left no
            // selection.
            if (cboRouteIdField.SelectedIndex == -1)
            {
              ComboBoxHelper.SelectItem(cboRouteIdField, new[] { "Route", "Id" });
            }
          }
        }
      }
      catch (Exception ex)
      {
        // Failures are only logged; the combo keeps whatever state it reached.
        Logger.InfoException("PopulateRouteIDCombobox() failed: " + ex.Message, ex);
      }
    }

    public void PopulateDateCombobox(ComboBox cboDateField, string[] defaultValues)
    {
      try
      {
        if (_srcPolylineFC != null)
        {
          // The true argument is passed to the date helper, unlike the false used for route ID
          // fields; defaultValues holds the field names the caller prefers, tried after the first
          // entry is selected.
          ComboBoxHelper.PopulateDateFieldsList(cboDateField, _srcPolylineFC.Fields, true);
          if (cboDateField.Items.Count > 0)
          {
            cboDateField.SelectedIndex = 0;
            ComboBoxHelper.SelectItem(cboDateField, defaultValues);
          }
        }
      }
      catch (Exception ex)
      {
        Logger.InfoException("PopulateDateCombobox() failed: " + ex.Message, ex);
      }
    }

    /// <summary>
    /// Fills one grid row per eligible source field: a read-only cell with the source name and a
    /// combo of target choices. DO_NOT_MAP is always the first item, followed by network fields of
    /// a compatible type. A compatible network field with the same name is inserted second and
    /// preselected; otherwise ADD_TO_NETWORK is inserted second and DO_NOT_MAP stays selected.
    /// </summary>
    public void PopulateExtraColumnsDataGridView(DataGridView dgvExtraColumns, List<string> excludeList, Network network)
    {
      try
      {
        //-- Populate the datagridview used for mapping an existing empty network FC to data being loaded
        dgvExtraColumns.Rows.Clear();
        //-- workaround ScrollBars issue
        dgvExtraColumns.ScrollBars = ScrollBars.None;

        // Returns early with the grid empty; the finally block still restores the scroll bars.
        if (_srcPolylineFC == null || _lrs == null)
        {
          return;
        }

        var srcFields = _srcPolylineFC.Fields;

        var networkFC = DynamicFeatureClass.GetNetworkFeatureClass(_lrs, network);
        var networkFields = networkFC.Fields;

        // With a null network the route key list is empty, so no route ID field is filtered out of
        // the choices.
        var routeIdFieldNames = (network == null)
                               ? new List<NetworkFieldName>()
                               : network.GetRouteFieldNames(networkFields);

        for (int i = 0; i < srcFields.FieldCount; i++)
        {
          IField field = srcFields.get_Field(i);

          // skip non-editable, geometry, defaults, and exclude fields that match item in exclude list
          if (field.Type != esriFieldType.esriFieldTypeBlob &&
              field.Type != esriFieldType.esriFieldTypeGeometry &&
              field.Type != esriFieldType.esriFieldTypeRaster &&
              field.Type != esriFieldType.esriFieldTypeOID &&
              field.Type != esriFieldType.esriFieldTypeGlobalID &&
              field.Type != esriFieldType.esriFieldTypeGUID &&
              field.Editable &&
              !excludeList.Exists((name) => name.Equals(field.Name, StringComparison.InvariantCultureIgnoreCase)))
          {
            // ADD_TO_NETWORK is withheld when the network already has a same-named field that is
            // not editable, because a new field of that name could not be added.
            bool isEditable = true;

            // check if lrs table is non-editable such as Event tables
            int netFieldIndex = networkFields.FindField(field.Name);

            if (netFieldIndex > -1 && !networkFields.get_Field(netFieldIndex).Editable)
            {
              isEditable = false;
            }

            // Add an empty row to the datagridview
            var row = new DataGridViewRow();

            // add the source column name as the first cell
            var cell = new DataGridViewTextBoxCell();
            cell.Value = field.Name;

            row.Cells.Add(cell);
            cell.Style.BackColor = System.Drawing.Color.LightGray;
            cell.ReadOnly = true;

            // add the network fcs field names as pick choices
            var choiceCell = new DataGridViewComboBoxCell();
            // Index 0 is reserved for DO_NOT_MAP; later inserts at index 1 put the auto-match or
            // ADD_TO_NETWORK right after it.
            choiceCell.Items.Add(DO_NOT_MAP);

            bool autoSelected = false;

            for (int j = 0; j < networkFields.FieldCount; j++)
            {
              IField netField = networkFields.get_Field(j);

              // route fields NetworkId, RouteId, RouteName, RouteName or the date field, if chosen, can't be selected
              if (!netField.Name.Equals(network.FromDateFieldName, StringComparison.InvariantCultureIgnoreCase) &&
                  !netField.Name.Equals(network.ToDateFieldName, StringComparison.InvariantCultureIgnoreCase) &&
                  !(routeIdFieldNames.Count == 1 && routeIdFieldNames[0].Name.IsEqual(netField.Name, StringComparison.OrdinalIgnoreCase)))
              {
                // the field that was passed in for exclusion should be caught here
                if (netField.Name.Equals(field.Name, StringComparison.InvariantCultureIgnoreCase))
                {
                  // A same-named field is auto-selected if its type matches, and for strings only
                  // when the network length is at least the source length. E.g. source string(50)
                  // "Name" against network string(40) "Name" is not auto-selected and gets
                  // ADD_TO_NETWORK instead.
                  if (netField.Type == field.Type)
                  {
                    if ((netField.Type == esriFieldType.esriFieldTypeString && netField.Length >= field.Length) ||
                        netField.Type != esriFieldType.esriFieldTypeString)
                    {
                      autoSelected = true;
                    }
                  }
                  else if ((netField.Type == esriFieldType.esriFieldTypeString && netField.Length == 38 &&
                            field.Type == esriFieldType.esriFieldTypeGUID) ||
                           (field.Type == esriFieldType.esriFieldTypeString && field.Length == 38 &&
                            netField.Type == esriFieldType.esriFieldTypeGUID))
                  {
                    autoSelected = true;
                  }
                }
                else // add ones that match in type and/or name
                {
                  // Differently named fields are offered as choices under the same compatibility
                  // rules, so a user can map a source field to any network field able to hold its
                  // values.
                  if (netField.Type == field.Type)
                  {
                    if ((netField.Type == esriFieldType.esriFieldTypeString && netField.Length >= field.Length) ||
                        netField.Type != esriFieldType.esriFieldTypeString)
                    {
                      choiceCell.Items.Add(netField.Name);
                    }
                  }
                  else if (netField.Type == esriFieldType.esriFieldTypeGUID && field.Type == esriFieldType.esriFieldTypeString &&
                           field.Length == 38)
                  {
                    choiceCell.Items.Add(netField.Name);
                  }
                  else if (field.Type == esriFieldType.esriFieldTypeGUID && netField.Type == esriFieldType.esriFieldTypeString &&
                           netField.Length == 38)
                  {
                    choiceCell.Items.Add(netField.Name);
                  }
                }
              }
            }

            if (autoSelected)
            {
              // autoamtically place and select a choice to match it
              choiceCell.Items.Insert(1, field.Name);
              choiceCell.Value = field.Name;
            }
            else
            {
              // insert a choice for "add to network" if datatype is supported
              if (isEditable)
              {
                choiceCell.Items.Insert(1, ADD_TO_NETWORK);
              }

              choiceCell.Value = DO_NOT_MAP;
            }

            row.Cells.Add(choiceCell);
            dgvExtraColumns.Rows.Add(row);
          }
        }
      }
      catch (Exception ex)
      {
        // Errors are logged only; the grid keeps the rows added before the failure.
        Logger.ErrorException(ex.Message, ex);
      }
      finally
      {
        //-- workaround ScrollBars issue
        dgvExtraColumns.ScrollBars = ScrollBars.Both;
      }
    }

    public bool ChangePolylineFC()
    {
      // Opens a catalog browse dialog limited to polyline feature classes, with a single
      // selection. On success it opens the chosen class and stores it with its catalog full name,
      // which LaunchUpdateCPsDialog and the validators use later.
      _errorMsg = string.Empty;

      try
      {
        using (var releaser = new ComReleaser())
        {
          IGxDialog poGxDialog = new GxDialogClass();
          releaser.ManageLifetime(poGxDialog);

          IGxObjectFilterCollection poGXOFC = (IGxObjectFilterCollection) poGxDialog;
          releaser.ManageLifetime(poGXOFC);
          IGxObjectFilter gxFilterFeatureClasses = new GxFilterPolylineFeatureClassesClass();
          releaser.ManageLifetime(gxFilterFeatureClasses);

          poGXOFC.AddFilter(gxFilterFeatureClasses, true);
          poGxDialog.Title = Properties.Resources.BrowseData;
          poGxDialog.ButtonCaption = Properties.Resources.Select;
          poGxDialog.AllowMultiSelect = false;

          // The dialog is parented to the process's main window so it stays modal over the host
          // application.
          IWin32Window owner = new Win32WindowWrapper(System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle);
          IEnumGxObject poEnumGxObject;

          // DoModalOpen returns false when the user cancels, which leads to the false result and
          // leaves the previous source class in place.
          if (poGxDialog.DoModalOpen(owner.Handle.ToInt32(), out poEnumGxObject))
          {
            if (poEnumGxObject != null)
            {
              releaser.ManageLifetime(poEnumGxObject);
            }

            IGxObject poGxObject = poEnumGxObject.Next();

            if (poGxObject != null)
            {
              releaser.ManageLifetime(poGxObject);
            }

            // Only a feature class name is accepted; any other catalog object ends in a false
            // result without changing state.
            if (poGxObject.InternalObjectName is IFeatureClassName)
            {
              // Open() turns the catalog name into a live feature class; the full name is kept as
              // text because geoprocessing parameters take paths, not objects.
              _srcPolylineFC = poGxObject.InternalObjectName.Open() as IFeatureClass;
              _srcPolylineFCFullName = poGxObject.FullName;
              return true;
            }
          }
        }
        return false;
      }
      catch (Exception ex)
      {
        Logger.InfoException("ChangePolylineFC() failed: " + ex.Message, ex);
        _errorMsg = string.Format(Properties.Resources.ChangeSourcePolylineError, ex.Message);
        return false;
      }
    }

    public bool LaunchUpdateCPsDialog(Network network, string routeIdField, string fromDateField, string toDateField)
    {
      _errorMsg = string.Empty;

      try
      {
        // The calibration point feature class path is built from the workspace path plus a
        // separator, e.g. C:\data\lrs.gdb becomes C:\data\lrs.gdb\ before the schema prefix and
        // class name are appended.
        string paramValue = ((_lrs.FeatureWorkspace as IWorkspace).PathName);

        if (!paramValue.EndsWith(@"\") && !paramValue.EndsWith("/"))
        {
          paramValue += @"\";
        }

        // Reads the source class's geometry definition to choose between 3D and 2D length
        // calibration.
        int shapeFieldIndex = _srcPolylineFC.FindField(_srcPolylineFC.ShapeFieldName);
        IGeometryDef geometryDef = _srcPolylineFC.Fields.get_Field(shapeFieldIndex).GeometryDef;

        // STEPPING_INCREMENT is the default; the two network gap settings below override it.
        string calGaps = EnumCalibrationGeometryGaps.STEPPING_INCREMENT.ToString();

        // The tool's own gap options, as it picks them for a network: Increment adds the increment,
        // Summation the gap's length.
        if (network.GapCalibration == GapCalibrationType.USE_CURVATURE)
        {
          calGaps = EnumCalibrationGeometryGaps.Increment.ToString();
        }
        else if (network.GapCalibration == GapCalibrationType.EXTRAPOLATE_TO_MEAN)
        {
          calGaps = EnumCalibrationGeometryGaps.Summation.ToString();
        }

        // Date fields are passed only as a pair; if either is missing, both are sent empty.
        if (string.IsNullOrEmpty(fromDateField) || string.IsNullOrEmpty(toDateField))
        {
          fromDateField = string.Empty;
          toDateField = string.Empty;
        }

        // collect the positional parameters
        IArray paramvalues = new ArrayClass();
        // The parameters are positional, so this Add order has to stay exactly in step with the
        // UpdateCalibrationPoints tool's parameter list.
        paramvalues.Add(CreateFcGpParameter(_srcPolylineFCFullName));
        paramvalues.Add(CreateFieldGpParameter(routeIdField));
        paramvalues.Add(CreateFcGpParameter(paramValue + _lrs.UserSchemaPrefix + _lrs.CalibrationPointFCName));
        paramvalues.Add(CreateCodedStringGpParameter(_lrs.Name, _lrs.Name));
        paramvalues.Add(CreateCodedStringGpParameter(network.Name, network.Name));
        paramvalues.Add(CreateStringGpParameter(geometryDef.HasZ ? "GEOMETRY_LENGTH_3D" : "GEOMETRY_LENGTH_2D"));

        paramvalues.Add(CreateStringGpParameter("UPDATE_ALL_EXISTING_CALIBRATION_POINTS"));

        // The two doubles and the "Miles" and DIGITIZED_DIRECTION values are fixed defaults sent
        // to the dialog, where the user can still change them.
        paramvalues.Add(CreateDoubleGpParameter(5));
        paramvalues.Add(CreateDoubleGpParameter(1));
        paramvalues.Add(CreateFieldGpParameter(fromDateField));
        paramvalues.Add(CreateFieldGpParameter(toDateField));
        paramvalues.Add(CreateCodedStringGpParameter("", ""));
        paramvalues.Add(CreateCodedStringGpParameter("", ""));
        paramvalues.Add(CreateCodedStringGpParameter("Miles", "Miles"));
        paramvalues.Add(CreateCodedStringGpParameter("DIGITIZED_DIRECTION", "DIGITIZED_DIRECTION"));
        
        paramvalues.Add(CreateCodedStringGpParameter(calGaps, calGaps));
        paramvalues.Add(CreateDoubleGpParameter(network.GapCalibrationOffset));

        // Make a geoprocessor object 
        IGeoProcessorSettings gpSettings2 = new GpDispatchClass().EnvironmentManager as IGeoProcessorSettings;
        // The current AddOutputsToMap setting is saved and switched off so the tool's output is
        // not added to the map, then restored after the modal dialog closes.
        bool addOutputsToContents = gpSettings2.AddOutputsToMap;
        gpSettings2.AddOutputsToMap = false;

        // reset the error message
        IGPMessages gpMessages = new GPMessagesClass();

        var gpToolHelper = new GPToolCommandHelperClass() as IGPToolCommandHelper2;
        bool gpResult;

        string toolboxFullPathServer = ProductEnvironment.GetFullToolboxPath();
        gpToolHelper.SetToolByName(toolboxFullPathServer, "UpdateCalibrationPoints");
        // Blocks until the tool dialog closes; gpResult and gpMessages are not inspected, so the
        // method returns true whenever the dialog could be shown.
        gpToolHelper.InvokeModal(0, paramvalues, out gpResult, out gpMessages);

        gpSettings2.AddOutputsToMap = addOutputsToContents;
        return true;
      }
      catch (Exception ex)
      {
        Logger.InfoException("LaunchUpdateCPsDialog() failed: " + ex.Message, ex);
        _errorMsg = string.Format(Properties.Resources.LaunchUpdateCPError, ex.Message);
        return false;
      }
    }

    public bool ValidateUserInputs(IWin32Window owner, Network network, TextBox txtPolylineFC, ComboBox cboRouteIdField, string[,] extraColumnsMapping)
    {
      // Runs the checks in order and stops at the first failure with a message in _errorMsg. The
      // order is: a source class is chosen, a route ID field is selected, every composite route
      // key field is mapped, no network field is targeted twice, the spatial reference factory
      // codes match, and the XY and Z tolerances match. A tolerance mismatch asks the user whether
      // to continue.
      _errorMsg = string.Empty;

      try
      {
        // The text box, the opened class and its full name must all be present; the text alone
        // does not prove a class was opened.
        if (string.IsNullOrEmpty(txtPolylineFC.Text.Trim()) || _srcPolylineFC == null || string.IsNullOrEmpty(_srcPolylineFCFullName))
        {
          _errorMsg = Properties.Resources.SelectValidPolyline;
          return false;
        }

        if (cboRouteIdField.SelectedIndex < 0)
        {
          _errorMsg = Properties.Resources.SelectValidRouteIDField;
          return false;
        }

        var destinationRouteFieldNames = network.GetRouteFieldNames(null);
        // A multi-field route key can only be filled through the mapping, so having no mapping at
        // all is rejected up front.
        if (destinationRouteFieldNames.Count > 1 && extraColumnsMapping == null)
        {
          _errorMsg = Properties.Resources.MapAllFields;
          return false;
        }

        if (destinationRouteFieldNames.Count > 1)
        {
          foreach (var routeFieldName in destinationRouteFieldNames)
          {
            bool match = false;
            for (int i = extraColumnsMapping.GetLowerBound(0); i <= extraColumnsMapping.GetUpperBound(0); i++)
            {
              // Column 1 of the mapping is the network field name; each route key field must
              // appear there at least once.
              if (routeFieldName.Name.IsEqual(extraColumnsMapping[i, 1], StringComparison.OrdinalIgnoreCase))
              {
                match = true;
                break;
              }
            }

            if (!match)
            {
              _errorMsg = String.Format(Properties.Resources.MapNetworkFieldName, routeFieldName.Name);
              return false;
            }
          }
        }

        // check if any source or destination fields are mapped more than once
        if (extraColumnsMapping != null)
        {
          // Compares each row's target with every later row's target, so the outer loop can stop
          // one short of the last row. E.g. rows A→X, B→Y, C→X fail on X at i = 0.
          for (int i = extraColumnsMapping.GetLowerBound(0); i < extraColumnsMapping.GetUpperBound(0); i++)
          {
            bool dupField = false;
            for (int j = i + 1; j <= extraColumnsMapping.GetUpperBound(0); j++)
            {
              if (extraColumnsMapping[i, 1].Equals(extraColumnsMapping[j, 1], StringComparison.InvariantCultureIgnoreCase))
              {
                dupField = true;
                break;
              }
            }
            if (dupField)
            {
              _errorMsg = String.Format(Properties.Resources.RouteTableFieldMappedMoreThanOnce, extraColumnsMapping[i, 1]);
              return false;
            }
          }
        }

        // check SpatialReferences of polyline FC and Centerline FC
        int shapeFieldIndex = _srcPolylineFC.FindField(_srcPolylineFC.ShapeFieldName);
        ISpatialReference polylineSRef = _srcPolylineFC.Fields.get_Field(shapeFieldIndex).GeometryDef.SpatialReference;

        shapeFieldIndex = _lrs.CenterlineFeatureClass.FindField(_lrs.CenterlineFeatureClass.ShapeFieldName);
        ISpatialReference centerlineSRef = _lrs.CenterlineFeatureClass.Fields.get_Field(shapeFieldIndex).GeometryDef.SpatialReference;

        bool isEqualFactoryCode = false;
        bool isEqualResolution = false;

        // If either spatial reference is missing, both flags stay false and the factory code check
        // rejects the input.
        if (polylineSRef != null && centerlineSRef != null)
        {
          isEqualFactoryCode = (polylineSRef.FactoryCode == centerlineSRef.FactoryCode);
          // The cast is made on the source reference, which is then compared against the
          // centerline reference for XY and Z tolerance.
          var centerlineSRefTol = (ISpatialReferenceTolerance) polylineSRef;
          isEqualResolution = (centerlineSRefTol.IsXYToleranceEqual(centerlineSRef) &&
                               centerlineSRefTol.IsZToleranceEqual(centerlineSRef));
        }
        if (!isEqualFactoryCode)
        {
          _errorMsg = Properties.Resources.DifferentSpatialReferences;
          return false;
        }
        if (!isEqualResolution)
        {
          string msg = Properties.Resources.ResolutionToleranceMismatch + Environment.NewLine +
                       Properties.Resources.ProceedYesNo;
          if (MessageBox.Show(owner, msg, Properties.Resources.Question,
                              MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
          {
            // A Yes answer accepts the tolerance mismatch; the factory codes still had to match to
            // reach here.
            return true;
          }

          return false;
        }

        return true;
      }
      catch (Exception ex)
      {
        Logger.InfoException("ValidateUserInputs() failed: " + ex.Message, ex);
        // The catch leaves _errorMsg as it was, so callers may get false with no message.
        return false;
      }
    }

    /// <summary>
    /// The result is inverted compared with the validators: true means an unmapped field was found
    /// and named in _errorMsg, false means every required field is mapped or the check itself
    /// failed.
    /// </summary>
    public bool FindUnmappedFields(Network network, string[,] extraColumnsMapping)
    {
      // check that all required fields in the network FC are mapped
      _errorMsg = string.Empty;

      try
      {
        if (extraColumnsMapping == null)
        {
          // A null mapping is treated as an empty array, so the first required network field is
          // reported as unmapped.
          extraColumnsMapping = new string[0, 2];
        }

        IFields networkFields = DynamicFeatureClass.GetNetworkFeatureClass(_lrs, network).Fields;

        for (int i = 0; i < networkFields.FieldCount; i++)
        {
          IField networkField = networkFields.get_Field(i);

          //-- skip non-editable, geometry, defaults, and Id fields since they are automatically set with defaults
          if (!networkField.Name.Equals(network.FromDateFieldName, StringComparison.InvariantCultureIgnoreCase) &&
              !networkField.Name.Equals(network.ToDateFieldName, StringComparison.InvariantCultureIgnoreCase) &&
              !networkField.Name.Equals(network.PersistedFeatureClassRouteIdFieldName, StringComparison.InvariantCultureIgnoreCase) &&
              !(network.RouteFieldNamesCount > 1 && networkField.Name.Equals(_lrs.FieldNames.CenterlineSequence.RouteId, StringComparison.InvariantCultureIgnoreCase)) &&
              networkField.Type != esriFieldType.esriFieldTypeBlob &&
              networkField.Type != esriFieldType.esriFieldTypeGeometry &&
              networkField.Type != esriFieldType.esriFieldTypeRaster &&
              networkField.Type != esriFieldType.esriFieldTypeOID &&
              networkField.Type != esriFieldType.esriFieldTypeGlobalID &&
              networkField.Type != esriFieldType.esriFieldTypeGUID &&
              networkField.Editable)
          {
            bool foundMatch = false;
            for (int j = extraColumnsMapping.GetLowerBound(0); j <= extraColumnsMapping.GetUpperBound(0); j++)
            {
              if (networkField.Name.Equals(extraColumnsMapping[j, 1], StringComparison.InvariantCultureIgnoreCase))
              {
                foundMatch = true;
                break;
              }
            }
            if (!foundMatch)
            {
              _errorMsg = String.Format(Properties.Resources.NotAllFieldsMapped, networkField.Name);
              // Reports only the first unmapped field, in network field order.
              return true;
            }
          }
        }
        return false;
      }
      catch (Exception ex)
      {
        Logger.InfoException("FindUnmappedFields() failed: " + ex.Message, ex);
        return false;
      }
    }

    public void CancelLoading()
    {
      // Only raises the flag; it does not interrupt any call in progress.
      _canceled = true;
    }

    /// <summary>
    /// Progress callbacks handed to LoadRoutes: one updates the message, the other resets the bar
    /// and optionally its range.
    /// </summary>
    public delegate void UpdateProgressBarDelegate(string message);

    public delegate void ResetProgressBarDelegate(string message, int? newMin = null, int? newMax = null);

    public abstract bool LoadRoutes(Network network, string routeIdField, string fromDateField, string toDateField,
      string[,] extraColumnsMapping, Boolean allowOverlaps, bool checkMalformedRouteIds, UpdateProgressBarDelegate updateProgressBar, ResetProgressBarDelegate resetProgressBar);

    public bool CheckForDuplicates(Network network, string routeIdField, string fromDateField, string toDateField, string[,] extraColumnsMapping)
    {
      // Reads the whole source class ordered by the route ID field and records, without writing
      // anything, which features of the same route overlap in time. When the network has route
      // names, it also checks for route-ID/route-name conflicts. It returns true whenever the scan
      // finishes, even if duplicates were recorded; callers read Duplicates and _errorMsg for the
      // findings.
      _errorMsg = string.Empty;

      IFeatureClass srcPolylineFC = _srcPolylineFC;
      try
      {
        // New builders on every run, so results never accumulate across runs and Duplicates always
        // reads this run's findings.
        _duplicates1 = new StringBuilder();
        _duplicates2 = new StringBuilder();
        _duplicates3OneRouteIdManyRouteNames = new StringBuilder();
        _duplicates4OneRouteNameManyRouteIds = new StringBuilder();
        _duplicates5MismatchedRouteNames = new StringBuilder();

        List<NetworkRoute> allSrcRoutes = new List<NetworkRoute>();

        IFeatureClass networkFC = DynamicFeatureClass.GetNetworkFeatureClass(_lrs, network);

        // Extra field indices must be set before route ID indices, because composite route keys
        // take their source positions from _extraColumnIndices.
        if (!SetupExtraFieldIndices(network, srcPolylineFC, networkFC, extraColumnsMapping))
          return false;

        if (!SetupSourceRouteIdFieldIndices(network, srcPolylineFC, extraColumnsMapping, routeIdField))
          return false;

        // -1 marks a date that was not chosen; ReadNetworkRoute then leaves that date null.
        int srcFromDateIndex = (string.IsNullOrEmpty(fromDateField) ? -1 : srcPolylineFC.FindField(fromDateField));
        int srcToDateIndex = (string.IsNullOrEmpty(toDateField) ? -1 : srcPolylineFC.FindField(toDateField));

        ICollection<IField> routeIdFields = LrsRouteUtils.GetRouteIdFields(_lrs, network);

        using (var releaser = new ComReleaser())
        {
          int featuresLoaded = 0;

          IQueryFilter queryFilter = new QueryFilterClass();
          releaser.ManageLifetime(queryFilter);

          // Ordering by route ID puts all features of a route next to each other, which the
          // single-pass grouping below depends on.
          queryFilter.AddOrderByClause(srcPolylineFC, routeIdField);

          // search
          IFeatureCursor cursor = srcPolylineFC.Search(queryFilter, true);
          releaser.ManageLifetime(cursor);

          IFeature feature;
          string prevRouteId = null;
          var centerlineSequences = new List<CenterlineSequence>();

          while ((feature = cursor.NextFeature()) != null)
          {
            featuresLoaded++;

            //read NetworkRoute object + centerline shape geometry
            NetworkRoute networkRoute = ReadNetworkRoute(feature, routeIdFields, network, srcFromDateIndex, srcToDateIndex);// + column values
            var currentRouteId = network.GetRouteId(networkRoute);

            //keep track of all route names we have. Include duplicates.
            if (network.SupportsRouteName)
            {
              // Every feature is kept here, including repeats of a route, so the ID/name checks
              // can see all combinations.
              allSrcRoutes.Add(networkRoute);
            }

            //-- check for dups
            if (prevRouteId != currentRouteId)
            {
              // A new route ID starts a new group; only sequences of the same route are compared
              // for date overlap.
              centerlineSequences.Clear();
              prevRouteId = currentRouteId;
            }
            else
            {
              bool isOverlap;
              // Overlaps are checked with allowOverlaps false, so any full or partial overlap goes
              // to the first duplicates list and sets _errorMsg; the returned flags are ignored
              // here.
              IsOverlap(network, feature, networkRoute, centerlineSequences, false, out isOverlap);
            }

            // Z is dropped from the copied shape; only the sequence's dates and route ID matter
            // for later comparisons within the group.
            Centerline centerline = ReadCenterline(feature.Shape, false);
            CenterlineSequence centerlineSequence = ReadCenterlineSequence(networkRoute, centerline, network.NetworkId, currentRouteId);
            centerlineSequences.Add(centerlineSequence);

            // Every 100th feature offers the UI a chance to repaint, itself limited to once per
            // 500 ms by ProcessApplicationEvents.
            if ((featuresLoaded % 100) == 0)
              ProcessApplicationEvents();
          }
        }

        //-- only perform RouteIdRouteNameMismatch if RouteName field exists in the source feature class
        if (network.SupportsRouteName)
        {
          CheckForDuplicates(network, networkFC, allSrcRoutes);
        }

        return true;
      }
      catch (Exception ex)
      {
        Logger.InfoException("CheckForDuplicates() failed: " + ex.Message, ex);
        _errorMsg = String.Format(Properties.Resources.CheckDuplicatesError, ex.Message);
        return false;
      }
    }

    private void CheckForDuplicates(Network network, IFeatureClass networkFC, List<NetworkRoute> allSrcRoutes)
    {
      // Needs a mapped route name column; without it, or with no routes, there is nothing to
      // compare.
      if (allSrcRoutes.IsEmpty() || _srcRouteNameIndex == -1)
      {
        return;
      }

      // only compare rows that have Route name not null
      var filteredSrcRouteNames = allSrcRoutes.Where(nr => nr.RouteName != null).ToList();
      if (filteredSrcRouteNames.IsEmpty())
      {
        return;
      }

      //Check for dup where there are multiple route names for one route id
      var allSrcRoutesSorted = filteredSrcRouteNames.OrderBy(nr => network.GetRouteId(nr)).ThenBy(nr => nr.RouteName).ToList();
      NetworkRoute prev = null;

      foreach (var next in allSrcRoutesSorted)
      {
        // Compares each route only with the one before it in sort order; a header line is written
        // once before the first entry.
        if (prev != null)
          if (network.GetRouteId(next) == network.GetRouteId(prev) && next.RouteName != prev.RouteName)
          {
            if (_duplicates3OneRouteIdManyRouteNames.Length == 0)
            {
              _duplicates3OneRouteIdManyRouteNames.AppendLine(Properties.Resources.NotAllRouteNamesAreSame + Environment.NewLine);
            }
            _duplicates3OneRouteIdManyRouteNames.AppendLine(network.GetRouteId(next).Enquote(true) + "\t" + next.RouteName.Enquote(true));
          }

        prev = next;
      }

      //Check for dup where there are multiple route ids for one route name
      var allSrcRoutesSorted2 = filteredSrcRouteNames.OrderBy(nr => nr.RouteName).ThenBy(nr => network.GetRouteId(nr)).ToList();
      prev = null;

      foreach (var next in allSrcRoutesSorted2)
      {
        // route ID must be non-null as long as route name field exists on source FC
        if (prev != null)
          if (next.RouteName == prev.RouteName && network.GetRouteId(next) != network.GetRouteId(prev))
          {
            if (_duplicates4OneRouteNameManyRouteIds.Length == 0)
            {
              _duplicates4OneRouteNameManyRouteIds.AppendLine(Properties.Resources.NotAllRouteIDsAreSame + Environment.NewLine);
            }
            _duplicates4OneRouteNameManyRouteIds.AppendLine(network.GetRouteId(next).Enquote(true) + "\t" + next.RouteName.Enquote(true));
          }
        prev = next;
      }

      // Checks the named source routes against what is already stored in the network.
      CheckForDuplicatesInNetworkFc(network, networkFC, filteredSrcRouteNames);
    }

    private void CheckForDuplicatesInNetworkFc(Network network, IFeatureClass networkFC, List<NetworkRoute> allSrcRoutes)
    {
      // An empty network has no stored names to contradict, so the query is skipped.
      if (allSrcRoutes.IsEmpty() || networkFC.FeatureCount(null) == 0)
      {
        return;
      }

      //create dictionary from all src routes
      var srcRoutesDictionary = new Dictionary<string, string>();

      foreach (var srcRoute in allSrcRoutes)
      {
        string routeId = network.GetRouteId(srcRoute);

        if (!srcRoutesDictionary.ContainsKey(routeId))
        {
          srcRoutesDictionary.Add(routeId, srcRoute.RouteName);
        }
      }

      using (ComReleaser releaser = new ComReleaser())
      {
        int networkRouteIdIndex = networkFC.FindField(network.PersistedFeatureClassRouteIdFieldName);
        int networkRouteNameIndex = networkFC.FindField(network.RouteNameFieldName);
        bool networkRouteIdIsStringType = networkFC.Fields.IsStringFieldType(network.PersistedFeatureClassRouteIdFieldName);

        int featuresLoaded = 0;

        //Search 1000 at a time
        var numRows = allSrcRoutes.Count / 1000;
        if (allSrcRoutes.Count % 1000 != 0)
          numRows++;

        for (int rows = 0; rows < numRows; rows++)
        {
          IQueryFilter queryFilter = new QueryFilterClass();
          queryFilter.WhereClause = "";

          // Values are appended with a trailing comma, and the last value of the batch wraps the
          // whole list as "Field IN (...)". Quoting depends on whether the network route ID field
          // is a string type, and single quotes are escaped first.
          for (int i = rows * 1000; i < allSrcRoutes.Count && i < (rows + 1) * 1000; i++)
          {
            string routeId = network.GetRouteId(allSrcRoutes[i]);

            if (i == allSrcRoutes.Count - 1 || i == (rows + 1) * 1000 - 1)
            {
              queryFilter.WhereClause = network.PersistedFeatureClassRouteIdFieldName + " IN (" + queryFilter.WhereClause + routeId.EscapeSingleQuotes().Enquote(networkRouteIdIsStringType) + ")";
            }
            else
            {
              queryFilter.WhereClause = queryFilter.WhereClause + routeId.EscapeSingleQuotes().Enquote(networkRouteIdIsStringType) + ",";
            }
          }

          releaser.ManageLifetime(queryFilter);

          // A new filter and cursor are made for each batch and handed to the same releaser, which
          // frees them all when the using block ends.
          IFeatureCursor networkFCCursor = networkFC.Search(queryFilter, true);
          releaser.ManageLifetime(networkFCCursor);

          IFeature networkFeature;

          while ((networkFeature = networkFCCursor.NextFeature()) != null)
          {
            featuresLoaded++;
            string networkRouteId = networkFeature.get_Value(networkRouteIdIndex).ToNullableString();
            string networkRoutName = networkFeature.get_Value(networkRouteNameIndex).ToNullableString();

            // A route name differs only when the source has a non-empty name for that ID that is
            // not equal to the network's name; an empty source name is not reported.
            if (srcRoutesDictionary.ContainsKey(networkRouteId))
            {
              //write those don't match
              var srcRouteName = srcRoutesDictionary[networkRouteId];

              if (networkRoutName != srcRouteName && !string.IsNullOrEmpty(srcRouteName))
              {
                if (_duplicates5MismatchedRouteNames.Length == 0)
                {
                  _duplicates5MismatchedRouteNames.AppendLine((Properties.Resources.NotAllGUIDsMatch + Environment.NewLine));
                }
                _duplicates5MismatchedRouteNames.AppendLine(networkRouteId.Enquote(true) + "\t" + srcRouteName.Enquote(true));
              }
            }

            // Pumps messages directly every 100 network features, without the 500 ms throttle of
            // ProcessApplicationEvents.
            if ((featuresLoaded % 100) == 0)
              Application.DoEvents();
          }
        }
      }
    }

    #endregion

    #region Instance Methods

    /// <summary>
    /// Measures from timerStart to now and formats the span with the TimeSpan overload.
    /// </summary>
    protected string FormatTimeElapsed(DateTime timerStart)
    {
      var timeElapsed = DateTime.Now - timerStart;
      return FormatTimeElapsed(timeElapsed);
    }
    protected string FormatTimeElapsed(TimeSpan timeElapsed)
    {
      // Uses the Hours, Minutes and Seconds components, each padded to two digits; e.g. 1 h 2 min
      // 5 s gives "01:02:05".
      return timeElapsed.Hours.ToString("00") + ":" + timeElapsed.Minutes.ToString("00") + ":" + timeElapsed.Seconds.ToString("00");
    }

    protected void ProcessApplicationEvents()
    {
      // Let the GUI get a chance to process events
      var currentTime = DateTime.Now;
      // Allow events to process no more frequently than every 500 ms
      if ((currentTime - _lastTimeEventsWereProcessed).TotalMilliseconds > 500)
      {
        Application.DoEvents();
        _lastTimeEventsWereProcessed = currentTime;
      }
    }

    protected void AddIndices(IFeatureClass polylineFC, string routeIdField)
    {
      try
      {
        // Adds an index named "idx_" plus the field name when the route ID field has no index yet,
        // which speeds the ordered reads by route ID. Failures are logged and otherwise ignored.
        ITable sourceRouteTable = (ITable) polylineFC;

        if (!ESRI.Solutions.AdvancedLRS.Core.DAL.GdbUtil.IndexExists(sourceRouteTable, routeIdField))
        {
          ESRI.Solutions.AdvancedLRS.Core.DAL.GdbUtil.AddIndexToTable(sourceRouteTable, routeIdField, "idx_" + routeIdField);
        }
      }
      catch (Exception ex)
      {
        Logger.InfoException("AddIndices() failed: " + ex.Message, ex);
      }
    }
    /// <summary>
    /// Re-adds indexes that DropIndices removed, under an exclusive schema lock that is lowered
    /// back to shared afterwards.
    /// </summary>
    protected void AddIndices(ITable table, List<IIndex> indices)
    {
      if (table == null)
      {
        throw new ArgumentNullException("table");
      }

      if (indices == null || indices.Count == 0)
      {
        return;
      }

      //-- Set the schema lock so that we can alter the table
      var schemaLock = (ISchemaLock)table;

      try
      {
        // If the exclusive lock cannot be taken, the error is logged and the finally block still
        // tries to add the indexes.
        schemaLock.ChangeSchemaLock(esriSchemaLock.esriExclusiveSchemaLock);
      }
      catch (Exception ex)
      {
        Logger.ErrorException(ex.Message, ex);
      }
      finally
      {
        try
        {
          foreach (var index in indices)
          {
            // A failure on one index stops the loop and skips the remaining indexes; the lock is
            // still lowered afterwards.
            table.AddIndex(index);
          }
        }
        catch (Exception ex)
        {
          Logger.ErrorException(ex.Message, ex);
        }

        schemaLock.ChangeSchemaLock(esriSchemaLock.esriSharedSchemaLock);
      }
    }
    /// <summary>
    /// Deletes every index that does not include the object ID field and returns the removed
    /// indexes, so a caller can restore them with AddIndices after a bulk load.
    /// </summary>
    protected List<IIndex> DropIndices(ITable table)
    {
      if (table == null)
      {
        throw new ArgumentNullException("table");
      }

      var indices = new List<IIndex>();
      var tableIndices = table.Indexes;
      // Names are compared upper-cased, so the object ID check ignores case.
      var oidField = table.OIDFieldName.ToUpper();

      for (int i = 0; i < tableIndices.IndexCount; i++)
      {
        bool foundOid = false;
        var index = tableIndices.get_Index(i);

        for (int j = 0; j < index.Fields.FieldCount; j++)
        {
          if (index.Fields.get_Field(j).Name.ToUpper() == oidField)
          {
            foundOid = true;
            break;
          }
        }

        if (!foundOid)
        {
          indices.Add(index);
          table.DeleteIndex(index);
        }
      }

      return indices;
    }

    /// <summary>
    /// Collects the names of domains used by mapped source fields and by subtype settings of
    /// editable source fields, keeps only those the LRS workspace lacks, and copies them once into
    /// that workspace.
    /// </summary>
    protected void CopyDomains(IFeatureClass polylineFC, string[,] columnsMapping)
    {
      try
      {
        var sourceDomains = new List<string>();
        //-- Append extra fields if necessary
        DomainManager targetDomainManager = new DomainManager(_lrs.FeatureWorkspace);

        // copy field domains
        if (columnsMapping != null)
        {
          // Column 0 of each mapping row is the source field whose domain may need copying.
          for (int i = columnsMapping.GetLowerBound(0); i <= columnsMapping.GetUpperBound(0); i++)
          {
            string polylineFieldName = columnsMapping[i, 0];
            int sourceFieldPos = polylineFC.FindField(polylineFieldName);
            IDomain domain = polylineFC.Fields.get_Field(sourceFieldPos).Domain;
            if (domain != null)
            {
              if (!targetDomainManager.IsDomainExists(domain.Name))
              {
                sourceDomains.Add(domain.Name);
              }
            }
          }
        }

        //-- Find used domains in subtype field, if any
        var polylineSubtypes = (ISubtypes)polylineFC;
        if (polylineSubtypes != null && polylineSubtypes.HasSubtype)
        {
          var polylineSubtypesEnum = polylineSubtypes.Subtypes;
          polylineSubtypesEnum.Reset();
          int polylineSubtypeCode;
          string polylineSubtypeName;
          // Subtype-specific domains are gathered for every editable source field and every
          // subtype, not only for mapped fields.
          while ((polylineSubtypeName = polylineSubtypesEnum.Next(out polylineSubtypeCode)) != null)
          {
            for (int j = 0; j < polylineFC.Fields.FieldCount; j++)
            {
              IField testField = polylineFC.Fields.get_Field(j);

              if (testField.Editable)
              {
                IDomain domain = polylineSubtypes.get_Domain(polylineSubtypeCode, testField.Name);
                if (domain != null)
                {
                  if (!targetDomainManager.IsDomainExists(domain.Name))
                  {
                    sourceDomains.Add(domain.Name);
                  }
                }
              }
            }
          }
        }

        //-- Transfer domains to the Network FC domain
        if (sourceDomains.Count > 0)
        {
          // The same domain can be reached through several fields or subtypes, so the names are
          // deduplicated before copying.
          sourceDomains = sourceDomains.Distinct().ToList();
          var sourceWorkspace = polylineFC.GetWorkspace();
          ESRI.Solutions.AdvancedLRS.Core.DAL.GdbUtil.CopyDomains(sourceWorkspace, _lrs.FeatureWorkspace as IWorkspace, sourceDomains);
        }
      }
      catch (Exception ex)
      {
        // Errors are logged only, so a failed copy does not stop the load.
        Logger.InfoException("CopyDomains() failed: " + ex.Message, ex);
      }
    }

    /// <summary>
    /// Copies subtypes only when the source has them, the network class has none, and the source
    /// subtype field appears in the mapping. The mapped target field then becomes the network's
    /// subtype field. Each subtype code and name is added, along with per-subtype defaults and
    /// domains for editable fields that have an editable target, and finally the default subtype
    /// code.
    /// </summary>
    protected void CopySubtypes(IFeatureClass polylineFC, string[,] columnsMapping, string fromDateField, string toDateField, IFeatureClass networkFC, Network network)
    {
      try
      {
        string sourceSubtypeFieldName = string.Empty;

        var polylineSubtypes = (ISubtypes) polylineFC;
        var networkSubtypes = (ISubtypes) networkFC;

        var isSourceSubtypes = false; // determined if the mapping is done on the original subtype field

        if (polylineSubtypes != null && polylineSubtypes.HasSubtype && networkSubtypes != null &&
            !networkSubtypes.HasSubtype)
        {
          if (columnsMapping != null)
          {
            //-- Check to see if columnsMapping maps from subtype field to another field - if so, destinationSubtypeFieldName has the mapped name
            for (int i = columnsMapping.GetLowerBound(0); i <= columnsMapping.GetUpperBound(0); i++)
            {
              string fieldName = columnsMapping[i, 0];
              if (polylineSubtypes.SubtypeFieldName.Equals(fieldName, StringComparison.InvariantCultureIgnoreCase))
              {
                // The target side of the mapping row names the network field that will carry
                // subtype codes.
                sourceSubtypeFieldName = columnsMapping[i, 1];
                isSourceSubtypes = true;
                break;
              }
            }
          }
        }

        if (!isSourceSubtypes)
        {
          return;
        }

        // check to see if networkFC has subtypefields already
        int networkFCFieldPos = networkFC.FindField(sourceSubtypeFieldName);

        // If the mapped field is absent from the network class, the loop below runs but writes
        // nothing, since every write is guarded by this position.
        if (networkFCFieldPos >= 0)
        {
          networkSubtypes.SubtypeFieldName = sourceSubtypeFieldName;
        }

        IEnumSubtype polylineSubtypesEnum = polylineSubtypes.Subtypes;
        polylineSubtypesEnum.Reset();
        int polylineSubtypeCode;
        string polylineSubtypeName;

        // Used to map a single-field route key directly onto the same network field without a
        // mapping row.
        var networkRouteFields = network.GetRouteFieldNames();

        while ((polylineSubtypeName = polylineSubtypesEnum.Next(out polylineSubtypeCode)) != null)
        {
          //-- Create subtype in the Network FC
          if (networkFCFieldPos >= 0)
          {
            networkSubtypes.AddSubtype(polylineSubtypeCode, polylineSubtypeName);
          }

          //-- Add subtype default values and coded value domains
          for (int i = 0; i < polylineFC.Fields.FieldCount; i++)
          {
            IField testField = polylineFC.Fields.get_Field(i);

            if (testField.Editable)
            {
              var destFieldName = String.Empty;

              // The target field is chosen in order: source from date to network from date, source
              // to date to network to date, the single route key field to itself, and otherwise
              // the mapping row whose source matches. An empty name means the field is skipped.
              if (testField.Name.Equals(fromDateField, StringComparison.InvariantCultureIgnoreCase))
              {
                destFieldName = network.FromDateFieldName;
              }
              else if (testField.Name.Equals(toDateField, StringComparison.InvariantCultureIgnoreCase))
              {
                destFieldName = network.ToDateFieldName;
              }
              else if (networkRouteFields.Count == 1 && testField.Name.IsEqual(networkRouteFields[0].Name, StringComparison.OrdinalIgnoreCase))
              {
                destFieldName = networkRouteFields[0].Name;
              }
              else
              {
                // columnsMapping cannot be null here, because reaching this point required the
                // subtype field to be found in it.
                for (int j = columnsMapping.GetLowerBound(0); j <= columnsMapping.GetUpperBound(0); j++)
                {
                  if (testField.Name.Equals(columnsMapping[j, 0], StringComparison.InvariantCultureIgnoreCase))
                  {
                    destFieldName = columnsMapping[j, 1];
                    break;
                  }
                }
              }

              if (!String.IsNullOrEmpty(destFieldName))
              {
                int destinationFieldIndex = networkFC.FindField(destFieldName);

                IField destinationField = null;

                if (destinationFieldIndex >= 0)
                {
                  destinationField = networkFC.Fields.get_Field(destinationFieldIndex);
                }
                // copy default values
                object defaultValue = polylineSubtypes.get_DefaultValue(polylineSubtypeCode, testField.Name);
                var domain = polylineSubtypes.get_Domain(polylineSubtypeCode, testField.Name);

                // Defaults and domains are written only to editable target fields, which excludes
                // system-maintained fields.
                if (networkSubtypes != null && destinationField != null && destinationField.Editable)
                {
                  if (networkFCFieldPos >= 0)
                  {
                    networkSubtypes.set_DefaultValue(polylineSubtypeCode, destinationField.Name, defaultValue);
                    // Add coded value domains
                    if (domain != null)
                    {
                      networkSubtypes.set_Domain(polylineSubtypeCode, destinationField.Name, domain);
                    }
                  }
                }
              }
            }
          }
        }

        // Copy Default subtype attribute
        if (networkFCFieldPos >= 0)
        {
          networkSubtypes.DefaultSubtypeCode = polylineSubtypes.DefaultSubtypeCode;
        }
      }
      catch (Exception ex)
      {
        Logger.InfoException("CopySubtypes() failed: " + ex.Message, ex);
      }
    }

    protected void AddFields(IFeatureClass polylineFC, IFeatureClass networkFC, string[,] columnsMapping)
    {
      try
      {
        // Without a mapping there is nothing to add or change.
        if (columnsMapping == null)
        {
          return;
        }

        for (int i = columnsMapping.GetLowerBound(0); i <= columnsMapping.GetUpperBound(0); i++)
        {
          string sourceFieldName = columnsMapping[i, 0];
          string destinationFieldName = columnsMapping[i, 1];

          var fieldPos = polylineFC.FindField(sourceFieldName);
          IField sourceField = polylineFC.Fields.get_Field(fieldPos);

          fieldPos = networkFC.FindField(destinationFieldName);
          // A missing target field is created by cloning the source field under the target name,
          // keeping its type, length and domain properties.
          if (fieldPos == -1) // if the field doesn't exist, 
          {
            //Add field to Network
            IField fieldClone = sourceField.Clone<IField>();
            ((IFieldEdit)fieldClone).Name_2 = destinationFieldName;
            ESRI.Solutions.AdvancedLRS.Core.DAL.GdbUtil.AddFieldToTable((ITable)networkFC, ref fieldClone);
          }
          else  //-- assume that if the field exists, it's the right type to match.
          {
            IField destField = networkFC.Fields.get_Field(fieldPos);

            // An existing target keeps its domain if it has one; the source domain is only applied
            // where the target has none.
            if (sourceField.Domain != null && destField.Domain == null)
            {
              ((IClassSchemaEdit)networkFC).AlterDomain(destField.Name, sourceField.Domain);
            }
          }
        }
      }
      catch (Exception ex)
      {
        Logger.InfoException("AddFields() failed: " + ex.Message, ex);
      }
    }

    protected bool SetupExtraFieldIndices(Network network, IFeatureClass polylineFC, IFeatureClass networkFC, string[,] columnsMapping)
    {
      // Reset first, so a mapping with no route name target leaves the index at -1.
      _srcRouteNameIndex = -1;

      if (columnsMapping == null)
        return true;

      // Sized from the mapping, giving one row of source and network indices per mapping row.
      _extraColumnIndices = new int[columnsMapping.GetLength(0), columnsMapping.GetLength(1)];

      for (int i = columnsMapping.GetLowerBound(0); i <= columnsMapping.GetUpperBound(0); i++)
      {
        string sourceFieldName = columnsMapping[i, 0];
        string destinationFieldName = columnsMapping[i, 1];

        _extraColumnIndices[i, 0] = polylineFC.FindField(sourceFieldName);
        _extraColumnIndices[i, 1] = networkFC.FindField(destinationFieldName);

        // Every target must already exist in the network class, so AddFields has to run before
        // this when new fields were requested; a missing one fails with LoadRoutesFailed.
        if (_extraColumnIndices[i, 1] == -1)
        {
          _errorMsg = Properties.Resources.LoadRoutesFailed;
          return false;
        }

        // Records which source column feeds the network route name, for ReadNetworkRoute and
        // ReadNetworkFeature.
        if (network.SupportsRouteName && network.RouteNameFieldName.IsEqual(destinationFieldName, StringComparison.OrdinalIgnoreCase))
        {
          _srcRouteNameIndex = _extraColumnIndices[i, 0];
        }
      }


      return true;
    }

    protected bool SetupSourceRouteIdFieldIndices(Network network, IFeatureClass polylineFC, string[,] columnsMapping, string routeIdField)
    {
      // Always returns true; with a single key field the chosen route ID field is used directly.
      var networkRouteFields = network.GetRouteFieldNames();

      this._srcRouteIdIndices= new int[networkRouteFields.Count];

      // set up routeid mapping
      if (networkRouteFields.Count == 1)
      {
        this._srcRouteIdIndices[0] = polylineFC.FindField(routeIdField);
      }
      else
      {
        // build route id source fields
        for (int i=0; i<networkRouteFields.Count; i++)
        {
          var routeField = networkRouteFields[i];

          // look for the route key in the mapping
          for (int j = columnsMapping.GetLowerBound(0); j <= columnsMapping.GetUpperBound(0); j++)
          {
            if (routeField.Name.IsEqual(columnsMapping[j,1], StringComparison.OrdinalIgnoreCase))
            {
              this._srcRouteIdIndices[i] = this._extraColumnIndices[j, 0];
              break;
            }
          }
        }
      }

      return true;
    }

    /// <summary>
    /// Writes the collected centerlines and sequences through their repositories and then clears
    /// the lists, so the caller can reuse them for the next batch. Messages are pumped before and
    /// after each write.
    /// </summary>
    protected void InsertRecords(CenterlineRepository cr, CenterlineSequenceRepository csr, List<Centerline> centerlines, List<CenterlineSequence> centerlineSequences)
    {
      ProcessApplicationEvents();
      if (centerlines != null)
      {
        cr.Add(centerlines, minimumProcessingTime: 100);
        centerlines.Clear();
        ProcessApplicationEvents();
      }
      if (centerlineSequences != null)
      {
        csr.Add(centerlineSequences, minimumProcessingTime: 100);
        centerlineSequences.Clear();
        ProcessApplicationEvents();
      }
    }

    /// <summary>
    /// Builds a NetworkRoute from one source feature: the route ID parts come from
    /// _srcRouteIdIndices in key order, the route name from _srcRouteNameIndex when mapped, and the
    /// dates only when their index is not -1. Values is left null.
    /// </summary>
    protected NetworkRoute ReadNetworkRoute(IFeature srcFeature, IEnumerable<IField> routeIdFields, Network network, int srcFromDateIndex, int srcToDateIndex)
    {
      DateTime? fromDate = null;
      DateTime? toDate = null;
      string routeName = null;

      var routeIds = new List<string>();

      for (int i = _srcRouteIdIndices.GetLowerBound(0); i <= _srcRouteIdIndices.GetUpperBound(0); i++)
      {
        var routeId = srcFeature.get_Value(_srcRouteIdIndices[i]);

        // Each key part is stored as a nullable string, so a null field value becomes a null entry
        // in the list.
        routeIds.Add(routeId.ToNullableString());
      }

      // get route name from srcFeature; 
      if (_srcRouteNameIndex > -1)
      {
        routeName = srcFeature.get_Value(_srcRouteNameIndex).ToNullableString();
      }

      if (srcFromDateIndex > -1)
      {
        fromDate = srcFeature.get_Value(srcFromDateIndex).ToNullableDateTime();
      }
      if (srcToDateIndex > -1)
      {
        toDate = srcFeature.get_Value(srcToDateIndex).ToNullableDateTime();
      }

      var networkRoute = new NetworkRoute
        {
          FromDate = fromDate,
          ToDate = toDate,
        };

      networkRoute.SetRouteId(routeIds);
      networkRoute.RouteName = routeName;
      networkRoute.Values = null;

      return networkRoute;
    }
    /// <summary>
    /// Compares a route against earlier sequences of the same route ID. With allowOverlaps true, a
    /// full date match is listed in the first duplicates list and reported as skipped (true), while
    /// a partial overlap goes to the second list and the feature still loads (false). With
    /// allowOverlaps false, any overlap sets _errorMsg, lists the feature, sets isError and returns
    /// true.
    /// </summary>
    protected bool IsOverlap(Network network, IFeature srcFeature, NetworkRoute networkRoute, List<CenterlineSequence> centerlineSequences, bool allowOverlaps, out bool isError)
    {
      isError = false;

      //Check for errors of overlapping route ids in the event
      bool fullOverlap;
      bool partialOverlap;
      CheckTimeRangeOverlaps(centerlineSequences, networkRoute.FromDate, networkRoute.ToDate, out fullOverlap, out partialOverlap);

      if (allowOverlaps)
      {
        // Checked before the partial case because CheckTimeRangeOverlaps also sets partialOverlap
        // whenever it finds a full overlap.
        if (fullOverlap)
        {
          var msg = String.Format(Properties.Resources.OverlappingRouteEncountered, Environment.NewLine, network.GetRouteId(networkRoute), networkRoute.FromDate.HasValue ? networkRoute.FromDate.ToString() : Core.Properties.Resources.Null, networkRoute.ToDate.HasValue ? networkRoute.ToDate.ToString() : Core.Properties.Resources.Null);
          Logger.Info(msg);
          if (_duplicates1.Length == 0)
          {
            _duplicates1.AppendLine((Properties.Resources.SameRouteIDFoundNotLoaded + Environment.NewLine));
          }
          // Each line is the source OID followed by the tab-separated route ID, from date and to
          // date.
          _duplicates1.AppendLine(srcFeature.OID.ToString() + "\t" + FormatDuplicate(network, networkRoute));
          // don't load this feature; exit out of the routine
          return true;
        }
        if (partialOverlap)
        {
          if (_duplicates2.Length == 0)
          {
            _duplicates2.AppendLine(Properties.Resources.SameRouteIDAndOverlapDatesFound + Environment.NewLine);
          }
          _duplicates2.AppendLine(srcFeature.OID.ToString() + "\t" + FormatDuplicate(network, networkRoute));
          // load this feature
          return false;
        }
      }
      else
      {
        if ((fullOverlap || partialOverlap))
        {
          _errorMsg = String.Format(Properties.Resources.OverlappingRouteEncountered, Environment.NewLine, network.GetRouteId(networkRoute), networkRoute.FromDate.HasValue ? networkRoute.FromDate.ToString() : Core.Properties.Resources.Null, networkRoute.ToDate.HasValue ? networkRoute.ToDate.ToString() : Core.Properties.Resources.Null);
          if (_duplicates1.Length == 0)
          {
            _duplicates1.AppendLine((Properties.Resources.SameRouteIDFound + Environment.NewLine));
          }
          _duplicates1.AppendLine(srcFeature.OID.ToString() + "\t" + FormatDuplicate(network, networkRoute));

          isError = true;
          return true;
        }
      }
      return false;
    }
    /// <summary>
    /// Raw attribute values and prepared geometry for one source feature, kept in memory until
    /// InsertNetworkFeatures writes them. ExtraFieldValues follows the row order of
    /// _extraColumnIndices.
    /// </summary>
    protected class NetworkFeature
    {
      internal object RouteId;
      internal string RouteName;
      internal object FromDate;
      internal object ToDate;
      internal IGeometry Shape;
      internal object[] ExtraFieldValues;
      internal bool IsNew;
    }

    /// <summary>
    /// Linear scans over the routes read so far. The feature is a mismatch if an earlier route with
    /// the same ID has a different non-empty name, or an earlier route with the same name has a
    /// different non-empty ID. E.g. earlier (7,"Main") and current (7,"Elm") goes into the third
    /// builder; each check logs at most one line per feature.
    /// </summary>
    protected bool IsRouteIdRouteNameMismatch(Network network, List<NetworkFeature> srcAllRoutes, IFeature srcFeature, int srcRouteIdIndex, int srcRouteNameIndex)
    {
      bool isMismatch = false;

      // Without route name support or a mapped name column there is nothing to compare, so the
      // answer is always no mismatch.
      if (!network.SupportsRouteName || srcRouteNameIndex == -1)
        return isMismatch;

      string routeId = srcFeature.get_Value(srcRouteIdIndex).ToNullableString();
      string routeName = srcFeature.get_Value(srcRouteNameIndex).ToNullableString();

      //-- Check for possible mismatch in RouteId-RouteName relation
      if (!string.IsNullOrEmpty(routeName))
      {
        foreach (NetworkFeature networkFeature in srcAllRoutes.Where(nf => nf.RouteId.ToNullableString() == routeId))
        {
          if (!string.IsNullOrEmpty(networkFeature.RouteName) && routeName != networkFeature.RouteName)
          {
            var msg = srcFeature.OID + "\t" + routeId.Enquote(true) + "\t" + routeName.Enquote(true);
            Logger.Info(msg);
            if (_duplicates3OneRouteIdManyRouteNames.Length == 0)
            {
              _duplicates3OneRouteIdManyRouteNames.AppendLine(Properties.Resources.MismatchedRouteIDNames + Environment.NewLine);
            }
            _duplicates3OneRouteIdManyRouteNames.AppendLine(msg);
            isMismatch = true;
            break;
          }
        }
      }

      //-- Check for possible mismatch in RouteName-RouteId relation
      if (!string.IsNullOrEmpty(routeId))
      {
        // The name check requires a non-null name on the current feature, so unnamed features are
        // never grouped together as sharing a name.
        foreach (NetworkFeature networkFeature in srcAllRoutes.Where(nf => nf.RouteName == routeName && routeName != null))
        {
          if (!string.IsNullOrEmpty(networkFeature.RouteId.ToNullableString()) && routeId != networkFeature.RouteId.ToNullableString())
          {
            var msg = srcFeature.OID + "\t" + routeId.Enquote(true) + "\t" + routeName.Enquote(true);
            Logger.Info(msg);
            if (_duplicates4OneRouteNameManyRouteIds.Length == 0)
            {
              _duplicates4OneRouteNameManyRouteIds.AppendLine(Properties.Resources.MismatchedRouteNamesID + Environment.NewLine);
            }
            _duplicates4OneRouteNameManyRouteIds.AppendLine(msg);
            isMismatch = true;
            break;
          }
        }
      }

      return isMismatch;
    }

    /// <summary>
    /// Copies the shape and sets its Z awareness to match centerlineHasZ, giving Z = 0 everywhere
    /// when Z is turned on. It also adds the extra vertex for single-part lollipop shapes and pairs
    /// the result with a new roadway GUID. The shape is simplified unless it is a self-closing
    /// loop.
    /// </summary>
    protected Centerline ReadCenterline(IGeometry shape, bool centerlineHasZ)
    {
      // Works on a clone so the source feature's geometry is never changed.
      IGeometry centerlineShape = shape.Clone<IGeometry>();

      // left is source; right is CenterlineSequence
      var centerlineGeom = centerlineShape as IZAware;
      if (centerlineGeom != null && 
        ((centerlineHasZ && !centerlineGeom.ZAware) || (!centerlineHasZ && centerlineGeom.ZAware)))
      {
        centerlineGeom.ZAware = centerlineHasZ;

        if (centerlineHasZ)
        {
          ((IZ)centerlineShape).SetConstantZ(0);
        }
      }

      LollipopUtils.AddVertexForSinglePartLollipop(centerlineShape as IPolyline);

      var centerline = new Centerline
      {
        RoadwayId = Guid.NewGuid(),
      };

      // Simplifying a self-closing loop could alter its closed form, so loops keep their shape as
      // drawn.
      if (!LollipopUtils.IsSelfclosingLoop(centerlineShape as IPolyline) && centerlineShape != null)
        centerlineShape.Simplify(true, false);

      centerline.Shape = centerlineShape;
      return centerline;
    }

    protected CenterlineSequence ReadCenterlineSequence(NetworkRoute networkRoute, Centerline centerline, int networkId, string routeId)
    {
      // The roadway ID is what links this sequence to the centerline built from the same feature;
      // the dates and route ID come from the route read earlier.
      var centerlineSequence = new CenterlineSequence
      {
        FromDate = networkRoute.FromDate,
        ToDate = networkRoute.ToDate,
        RoadwayId = centerline.RoadwayId,
        NetworkId = networkId,
        RouteId = routeId,
      };
      return centerlineSequence;
    }

    protected NetworkFeature ReadNetworkFeature(IFeature srcFeature, int srcRouteIdIndex, int srcFromDateIndex, int srcToDateIndex)
    {
      // Prepares one source feature for insertion: a Z-aware shape with Z = 0 when it had none, M
      // awareness with all Ms dropped, and the lollipop vertex added. A self-closing loop is
      // replaced by its closed-loop shape, and any other shape is simplified. It also reads the
      // route ID, the optional name and dates, and the mapped extra values.
      var networkFeature = new NetworkFeature();

      // read source feature's centerline geometry; make it M and Z aware; optionally close it if it's a self-closing loop.
      IGeometry shapeGeometry = srcFeature.ShapeCopy;

      var zAwareGeom = shapeGeometry as IZAware;
      var mAwareGeom = shapeGeometry as IMAware;

      if (zAwareGeom != null && !zAwareGeom.ZAware)
      {
        zAwareGeom.ZAware = true;
        ((IZ)shapeGeometry).SetConstantZ(0);
      }

      if (mAwareGeom != null)
      {
        mAwareGeom.MAware = true;
        // Any measures carried by the source are cleared; measure values are not taken from the
        // source.
        mAwareGeom.DropMs();
      }

      LollipopUtils.AddVertexForSinglePartLollipop(shapeGeometry as IPolyline);

      // read source feature's routeid, routename, fromdate, todate attribute values
      networkFeature.RouteId = srcFeature.get_Value(srcRouteIdIndex);

      //-- use RouteName only if checked
      if (_srcRouteNameIndex > -1)
      {
        networkFeature.RouteName = srcFeature.get_Value(_srcRouteNameIndex).ToNullableString();
      }

      //-- record only if FromDate and ToDate have been chosen and checked
      if (srcFromDateIndex > -1)
      {
        networkFeature.FromDate = srcFeature.get_Value(srcFromDateIndex);
      }

      if (srcToDateIndex > -1)
      {
        networkFeature.ToDate = srcFeature.get_Value(srcToDateIndex);
      }

      // if the polyline is a self-closing loop, such as a roundabout, create a duplicate feature with a ClosedLoopPoint since supporting systems can't deal with a start point = end point in the centerline
      IPolyline closedLoopShape;
      if (LollipopUtils.IsSelfclosingLoop(shapeGeometry as IPolyline, out closedLoopShape))
      {
        shapeGeometry = closedLoopShape;
      }
      else
      {
        if (shapeGeometry != null)
        {
          shapeGeometry.Simplify(true, false);
        }
      }

      // store the network feature's centerline geometry
      networkFeature.Shape = shapeGeometry;

      // read source feature's specified column values (extra columnsand store them in networkFeature.ExtraFieldValues
      if (_extraColumnIndices != null)
      {
        // One value per mapping row, read from the source index in column 0 of
        // _extraColumnIndices.
        networkFeature.ExtraFieldValues = new object[_extraColumnIndices.GetLength(0)];
        for (int i = _extraColumnIndices.GetLowerBound(0); i <= _extraColumnIndices.GetUpperBound(0); i++)
        {
          networkFeature.ExtraFieldValues[i] = srcFeature.get_Value(_extraColumnIndices[i, 0]);
        }
      }

      return networkFeature;
    }

    /// <summary>
    /// Writes each prepared feature through one reused buffer and insert cursor. It sets the route
    /// ID, clears the route name, writes dates when they were chosen, sets the shape and mapped
    /// extra values, and may generate a route name before inserting.
    /// </summary>
    protected void InsertNetworkFeatures(Network network, IFeatureCursor networkInsertCursor, IFeatureBuffer networkFeatureBuffer, List<NetworkFeature> networkFeatures, List<NetworkFeature> srcAllRoutes, int srcFromDateIndex, int srcToDateIndex,
                                                int networkRouteIdIndex, int networkRouteNameIndex, int networkFromDateIndex, int networkToDateIndex)
    {
      foreach (var networkFeature in networkFeatures)
      {
        networkFeatureBuffer.set_Value(networkRouteIdIndex, networkFeature.RouteId);
        if (networkRouteNameIndex > -1)
        {
          // The route name is cleared first so a mapped source name, written in the extra columns
          // loop, or a generated name decides its final value.
          networkFeatureBuffer.set_Value(networkRouteNameIndex, DBNull.Value);
        }
        
        if (srcFromDateIndex > -1)
        {
          networkFeatureBuffer.set_Value(networkFromDateIndex, networkFeature.FromDate);
        }

        if (srcToDateIndex > -1)
        {
          networkFeatureBuffer.set_Value(networkToDateIndex, networkFeature.ToDate);
        }

        networkFeatureBuffer.Shape = networkFeature.Shape;

        if (_extraColumnIndices != null)
        {
          for (int i = _extraColumnIndices.GetLowerBound(0); i <= _extraColumnIndices.GetUpperBound(0); i++)
          {
            int destinationFieldIndex = _extraColumnIndices[i, 1];

            IField networkField = networkFeatureBuffer.Fields.get_Field(destinationFieldIndex);
            // Non-editable targets are skipped instead of raising an error on set_Value.
            if (!networkField.Editable)
            {
              continue;
            }
            var attributeValue = networkFeature.ExtraFieldValues[i];

            Guid newVal;
            // A string written to a GUID field must parse as a GUID; otherwise the whole insert
            // stops with UnableToConvertToGUID naming the value. DBNull and non-string values pass
            // through unchecked.
            if (networkFeatureBuffer.Fields.get_Field(destinationFieldIndex).Type == esriFieldType.esriFieldTypeGUID &&
                attributeValue != DBNull.Value && attributeValue is string && !Guid.TryParse(attributeValue.ToString(), out newVal))
            {
              throw new Exception(String.Format(Properties.Resources.UnableToConvertToGUID, attributeValue.ToString()));
            }
            networkFeatureBuffer.set_Value(destinationFieldIndex, attributeValue);
          }
        }

        // A name is generated only when the network auto-generates names and the buffer's name is
        // still empty after the mapped values were written.
        if (networkRouteNameIndex > -1 && network.SupportsRouteName && network.AutoGenerateRouteName && string.IsNullOrEmpty(networkFeatureBuffer.get_Value(networkRouteNameIndex).ToNullableString()))
        {
          NetworkFeature sameRouteId = null;

          if (!srcAllRoutes.IsEmpty())
          {
            //Get all routes that match the same route ID
            var sameRouteIds = srcAllRoutes.Where(nf => nf.RouteId.ToNullableString() == networkFeature.RouteId.ToNullableString()).ToList();
            if (!sameRouteIds.IsEmpty())
            {
              //find any whose route name is not null
              sameRouteId = sameRouteIds.FirstOrDefault(nf => !string.IsNullOrEmpty(nf.RouteName));

              // All source routes with this route ID share one name: the first non-empty existing
              // name, or else one new bracketed upper-case GUID. It is stored into their unnamed
              // entries so later features of the same ID reuse it.
              var routeNameForSameRouteId = sameRouteId == null ? Guid.NewGuid().ToBracketedUpperCaseString() : sameRouteId.RouteName;
              foreach (var sameRoute in sameRouteIds.Where(sameRoute => string.IsNullOrEmpty(sameRoute.RouteName)))
              {
                sameRoute.RouteName = routeNameForSameRouteId;
              }
              // since the above modifies sameRouteIds list, just get the first one
              sameRouteId = sameRouteIds[0];
            }
          }

          // Without a matching source route a new GUID is generated for this feature alone.
          string attributeValue = sameRouteId == null || string.IsNullOrEmpty(sameRouteId.RouteName) ? Guid.NewGuid().ToBracketedUpperCaseString() : sameRouteId.RouteName;
          networkFeatureBuffer.set_Value(networkRouteNameIndex, attributeValue);
        }
        networkInsertCursor.InsertFeature(networkFeatureBuffer);
      }
    }

    protected void WriteToEditLog(Lrs lrs, Network network, List<string> routeIds)
    {
      // Nothing is logged for a null LRS or network, or an empty route list.
      if (lrs == null || network == null || routeIds.IsEmpty())
      {
        return;
      }

      var editModel = new LoadRouteInfo {LrsId = lrs.LrsId, NetworkId = network.NetworkId, RouteIds = routeIds, DoNotApplyEventBehaviors = true};
      var editLog = new EditLog
      {
        ActivityType = ActivityTypes.LoadRoute,
        LrsId = lrs.LrsId,
        NetworkId = network.NetworkId,
        RouteEditModel = new RouteEditModel() { RouteEditActivity = editModel },
        TransactionDate = ESRI.Solutions.AdvancedLRS.Core.DAL.GdbUtil.GetDatabaseCurrentTime(lrs.FeatureWorkspace as IWorkspace),
        TransactionId = Guid.NewGuid(),
        UserName = Environment.UserDomainName + @"\" + Environment.UserName,
      };

      var editLogRepository = new EditLogRepository(new AdvancedLrsDataset(lrs.FeatureWorkspace), lrs.UserSchemaPrefix);
      editLogRepository.Add(editLog);
    }

    /// <summary>
    /// Checks are run in order and stop at the first failure, which leaves its message in
    /// _errorMsg: null route IDs, empty shapes, centerline class without Z, network class without
    /// Z, and, when requested, malformed composite route IDs.
    /// </summary>
    protected bool PreValidate(Network network, IFeatureClass srcPolylineFC, IFeatureClass centerlineFC, IFeatureClass networkFC, string[,] columnsMapping, string routeIdField,bool checkMalformedRouteIds)
    {
      if (HasNullRouteIds(srcPolylineFC, routeIdField))
        return false;

      if (HasEmptyShapes(srcPolylineFC))
        return false;

      var index = centerlineFC.FindField(_lrs.CenterlineFeatureClass.ShapeFieldName);
      if (!centerlineFC.Fields.get_Field(index).GeometryDef.HasZ)
      {
        _errorMsg = Properties.Resources.CenterlineNotZEnabled;
        return false;
      }

      // The network class's shape field is looked up by the centerline class's shape field name,
      // so both classes must use the same shape field name.
      index = networkFC.FindField(_lrs.CenterlineFeatureClass.ShapeFieldName);
      if (!networkFC.Fields.get_Field(index).GeometryDef.HasZ)
      {
        _errorMsg = Properties.Resources.NetworkNotZEnabled;
        return false;
      }

      if (checkMalformedRouteIds)
      {
        if (HasMalformedRouteIds(network, srcPolylineFC, columnsMapping, routeIdField, networkFC.Fields))
          return false;
      }

      return true;
    }

    private string FormatDuplicate(Network network, NetworkRoute networkRoute)
    {
      // Tab-separated route ID, from date and to date, with the resource's null text for a missing
      // date.
      return network.GetRouteId(networkRoute) + "\t" +
        (networkRoute.FromDate.HasValue ? networkRoute.FromDate.ToString() : Core.Properties.Resources.Null) + "\t" +
        (networkRoute.ToDate.HasValue ? networkRoute.ToDate.ToString() : Core.Properties.Resources.Null);
    }
    
    private bool HasNullRouteIds(IFeatureClass polylineFC, string routeIdField)
    {
      // Counts source features whose route ID is null and, if any exist, lists up to 20 of their
      // OIDs. E.g. 25 nulls lists 20 OIDs followed by ", ..." and reports the count 25.
      IQueryFilter queryFilter = new QueryFilterClass();
      queryFilter.WhereClause = routeIdField + " IS NULL";
      
      // get the FC's feature count first
      int fcCount = polylineFC.FeatureCount(queryFilter);
      if (fcCount == 0)
        return false;

      using (var releaser = new ComReleaser())
      {
        IFeatureCursor cursor = polylineFC.Search(queryFilter, true);
        releaser.ManageLifetime(cursor);

        //Collect oids
        int maxOidReported = 0;
        string oids = string.Empty;
        IFeature feature;
        while ((feature = cursor.NextFeature()) != null)
        {
          oids = string.IsNullOrEmpty(oids) ? feature.OID.ToString() : oids + ", " + feature.OID;
          maxOidReported++;

          // Stops after 20 OIDs to keep the message short; the full count comes from fcCount.
          if (maxOidReported >= 20)
            break;
        }

        //Show message
        _errorMsg = string.Format(Properties.Resources.NullRouteID, fcCount) +
          Environment.NewLine + string.Format(Properties.Resources.OffendingObjectIDs, oids + (fcCount > 20 ? ", ..." : "."));
        return true;
      }
    }
    
    private bool HasEmptyShapes(IFeatureClass polylineFC)
    {
      var shapeFieldUpperCase = polylineFC.ShapeFieldName.ToUpper();
      string shapeLengthFieldName = FindShapeLengthFieldName(polylineFC); // shape length is not a required field

      IQueryFilter queryFilter = new QueryFilterClass();
      // Selects features with a null shape, or, when a shape length field exists, features of zero
      // length.
      queryFilter.WhereClause = shapeFieldUpperCase + " IS NULL";
      if (!string.IsNullOrEmpty(shapeLengthFieldName))
        queryFilter.WhereClause = queryFilter.WhereClause + " OR " + shapeLengthFieldName + " = 0";

      // get the FC's feature count first
      int fcCount = 20;  // default error message
      try
      {
        fcCount = polylineFC.FeatureCount(queryFilter);
        if (fcCount == 0)
          return false;
      }
      catch (Exception) // ignore error
      {
        // If the count query fails, the filter is dropped and every feature is scanned; the test
        // on each feature below still picks out the empty ones.
        queryFilter = null;
      }

      using (var releaser = new ComReleaser())
      {
        IFeatureCursor cursor = polylineFC.Search(queryFilter, true);
        releaser.ManageLifetime(cursor);

        //Collect oids
        int maxOidReported = 0;
        string oids = string.Empty;
        IFeature feature;
        while ((feature = cursor.NextFeature()) != null)
        {
          // Only null or empty geometries are listed, even though the query may also return
          // zero-length features whose shape is not empty.
          if (feature.Shape == null || feature.Shape.IsEmpty)
          {
            oids = string.IsNullOrEmpty(oids) ? feature.OID.ToString() : oids + ", " + feature.OID;
            maxOidReported++;
            if (maxOidReported >= 20)
              break;
          }
        }

        //Show message
        if (maxOidReported > 0)
        {
          // The resource string takes the count, a newline and the OID list; ", ..." is appended
          // when more than 20 matched.
          string errorMsg = Properties.Resources.EmptyShape + (fcCount > 20 ? ", ..." : ".");
          _errorMsg = string.Format(errorMsg, fcCount, Environment.NewLine, oids);
          return true;
        }
        return false;
      }
    }

    private string FindShapeLengthFieldName(IFeatureClass fc)
    {
      //-- look for the shape length field on the source FC, if that should even be considered
      IFields fields = fc.Fields;
      // Finds a non-editable double field whose name contains the shape field name, e.g.
      // SHAPE_Length for SHAPE, and returns an empty string when none exists.
      var shapeFieldNameUpper = fc.ShapeFieldName.ToUpper();
      var shapeLengthFieldName = String.Empty;

      for (int i = 0; i < fields.FieldCount; i++)
      {
        IField field = fields.get_Field(i);
        if (!field.Editable && field.Type == esriFieldType.esriFieldTypeDouble &&
            field.Name.ToUpper().Contains(shapeFieldNameUpper))
        {
          shapeLengthFieldName = field.Name;
          if (!shapeLengthFieldName.Contains("."))
          {
            //Geometry is not in a dataset
            break;
          }
          // A dotted name is kept as is except in a PGDB workspace, where the class alias is put
          // in front of it.
          if ((fc.GetFeatureWorkspace() as IWorkspace).GetDBMSType() != DBMSType.PGDB)
          {
            break;
          }
          shapeLengthFieldName = fc.AliasName + "."+ shapeLengthFieldName;
          break;
        }
      }
      return shapeLengthFieldName;
    }

    /// <summary>
    /// For composite route keys, rebuilds each feature's route ID from its mapped key fields with
    /// TryGetRouteId and compares it exactly with the stored route ID field. It counts every
    /// feature that fails to build or differs, lists the first 20 OIDs, and returns true when any
    /// failed.
    /// </summary>
    private bool HasMalformedRouteIds(Network network, IFeatureClass polylineFC, string[,] columnsMapping, string routeIdField, IFields networkFCFields)
    {
      //shouldn't get called for simple route ids
      var networkRouteFields = network.GetRouteFieldNames(networkFCFields);
      // A single-field key has nothing to rebuild, so it is never malformed.
      if (networkRouteFields.Count == 1)
      {
        return false;
      }

      // find the index of the routeid field
      int routeIdSrcFieldIndex = polylineFC.FindField(routeIdField);

      // populate key field names corresponding to the destination FC to be loaded
      var keyFields = new int[networkRouteFields.Count];
      for (int i = 0; i < networkRouteFields.Count; i++)
      {
        var destinationField = networkRouteFields[i];

        //look for the route key in the mapping
        for (int j = columnsMapping.GetLowerBound(0); j <= columnsMapping.GetUpperBound(0); j++)
        {
          if (destinationField.Name.IsEqual(columnsMapping[j, 1], StringComparison.OrdinalIgnoreCase))
          {
            // Key field positions are taken from the source side of the mapping row whose target
            // is that key field.
            keyFields[i] = polylineFC.FindField(columnsMapping[j, 0]);
            break;
          }
        }
      }

      using (var releaser = new ComReleaser())
      {
        IFeatureCursor cursor = polylineFC.Search(null, true);
        releaser.ManageLifetime(cursor);

        int badRouteIdCount = 0;
        string badOidList = string.Empty; // building up a message of first 20  offending OIDs with malformed RouteIDs

        var values = new List<string>();
        IFeature feature;
        while ((feature = cursor.NextFeature()) != null)
        {
          // collect the constituent RouteId field values
          values.Clear();
          for (int i = keyFields.GetLowerBound(0); i <= keyFields.GetUpperBound(0); i++)
          {
            var val = feature.get_Value(keyFields[i]);
            values.Add(val.ToNullableString());
          }

          // compare the encoded routeid in the source with the destination format
          var sourceRouteId = feature.get_Value(routeIdSrcFieldIndex).ToNullableString();

          string destinationRouteId;
          // Both a failed build and a value that does not equal the stored route ID character for
          // character count as malformed.
          if (!network.TryGetRouteId(values, out destinationRouteId) || !sourceRouteId.Equals(destinationRouteId, StringComparison.InvariantCulture))
          {
            badRouteIdCount++;
            if (badRouteIdCount <= 20)
              badOidList = string.IsNullOrEmpty(badOidList) ? feature.OID.ToString() : badOidList + ", " + feature.OID;
          }
        }

        if (!string.IsNullOrEmpty(badOidList))
        {
          var errorMsg = Properties.Resources.MalformedRouteID + (badRouteIdCount > 20 ? ", ..." : ".");
          _errorMsg = string.Format(errorMsg, badRouteIdCount, Environment.NewLine, badOidList);
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Scans the earlier sequences of the same route: any time span overlap sets partialOverlap. If
    /// from and to dates both compare equal, fullOverlap is set as well and the scan stops, so a
    /// full overlap always comes with partialOverlap true.
    /// </summary>
    private void CheckTimeRangeOverlaps(List<CenterlineSequence> centerlineSequences, DateTime? fromDate, DateTime? toDate, out bool fullOverlap, out bool partialOverlap)
    {
      fullOverlap = false;
      partialOverlap = false;
      //-- Check for overlap between route being inserted and the ones in the network

      foreach (CenterlineSequence item in centerlineSequences)
      {
        if (GenericUtils.TimeSpansOverlap(fromDate, toDate, item.FromDate, item.ToDate))
        {
          partialOverlap = true;

          if (GenericUtils.CompareFromDates(fromDate, item.FromDate) == 0 && GenericUtils.CompareToDates(toDate, item.ToDate) == 0)
          {
            fullOverlap = true;
            break;
          }
        }
      }
    }

    #endregion

    #region Static Methods

    /// <summary>
    /// Wraps a plain string value in a string-typed geoprocessing parameter.
    /// </summary>
    private IGPParameterEdit CreateStringGpParameter(string paramValue)
    {
      // Create a new string.
      IGPString newGpString = new GPStringClass();
      newGpString.Value = paramValue;

      // Create a new Parameter.
      IGPParameterEdit gpEditParam = new GPParameterClass();
      gpEditParam.DataType = (IGPDataType)new GPStringTypeClass();
      gpEditParam.Value = (IGPValue)newGpString;

      return gpEditParam;
    }

    /// <summary>
    /// Builds a string parameter whose domain has exactly one code, so the tool dialog shows the
    /// value as a one-item choice; the text is also set on the value after the domain is attached.
    /// </summary>
    private IGPParameterEdit CreateCodedStringGpParameter(string paramCode, string paramValue)
    {
      // Create a String.
      IGPString newGpString = new GPStringClass();
      newGpString.Value = paramValue;

      //Create a Coded Value Domain.
      IGPCodedValueDomain newDomain = new GPCodedValueDomainClass();

      newDomain.AddStringCode(paramCode, paramValue);

      // Create a new Parameter.
      IGPParameterEdit gpEditParam = new GPParameterClass();
      gpEditParam.DataType = (IGPDataType)new GPStringTypeClass();
      gpEditParam.Value = (IGPValue)newGpString;
      gpEditParam.Domain = (IGPDomain)newDomain;

      ((IGPParameter)gpEditParam).Value.SetAsText(paramValue);
      return gpEditParam;
    }

    /// <summary>
    /// Wraps a number in a double-typed geoprocessing parameter.
    /// </summary>
    private IGPParameterEdit CreateDoubleGpParameter(double paramValue)
    {
      // Create a double.
      IGPDouble newGpDouble = new GPDoubleClass();

      newGpDouble.Value = paramValue;

      // Create a new Parameter.
      IGPParameterEdit gpEditParam = new GPParameterClass();
      gpEditParam.DataType = (IGPDataType)new GPDoubleTypeClass();
      gpEditParam.Value = (IGPValue)newGpDouble;

      return gpEditParam;
    }

    /// <summary>
    /// The feature class value is set from its path text, as produced by the catalog full name or
    /// the workspace-based path.
    /// </summary>
    private IGPParameterEdit CreateFcGpParameter(string paramValue)
    {
      IGPParameterEdit gpEditParam = new GPParameterClass();
      gpEditParam.DataType = (IGPDataType)new DEFeatureClassTypeClass();
      gpEditParam.Value = (IGPValue)new DEFeatureClassClass();

      ((IGPParameter)gpEditParam).Value.SetAsText(paramValue);
      return gpEditParam;
    }

    /// <summary>
    /// A field parameter set by name; an empty name leaves the tool's field choice blank.
    /// </summary>
    private IGPParameterEdit CreateFieldGpParameter(string paramValue)
    {
      IGPParameterEdit gpEditParam = new GPParameterClass();
      gpEditParam.DataType = (IGPDataType)new FieldTypeClass();
      gpEditParam.Value = (IGPValue)new FieldClass();

      ((IGPParameter)gpEditParam).Value.SetAsText(paramValue);
      return gpEditParam;
    }
    #endregion

    #region Constants

    /// <summary>
    /// Display texts used as the first two combo items in the mapping grid; code reading the grid
    /// compares cell values with these same strings.
    /// </summary>
    public static readonly string DO_NOT_MAP = ESRI.Solutions.AdvancedLRS.UI.Properties.Resources.DoNotMap;
    public static readonly string ADD_TO_NETWORK = ESRI.Solutions.AdvancedLRS.UI.Properties.Resources.AddToNetwork;

    #endregion
  }
}
