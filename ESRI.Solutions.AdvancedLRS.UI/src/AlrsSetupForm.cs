/*
 * Drives a nine-page setup wizard that gathers the settings for a new ALRS and hands every check
 * and every geodatabase action to an AlrsSetupController. Each page's CloseFromNext handler asks
 * the controller to validate that page's inputs. On success it prepares the next page's controls
 * through a controller Initialize call; on failure it shows the controller's ValidationErrorMsg
 * and sets e.Page back to the current page. Two branches change the route: with the minimal schema
 * option the wizard passes through page 3, which creates the tables before page 4 lists them, and
 * on ArcView the raster page 7 is skipped. Page 8 calls SaveLrs as soon as it appears and then
 * advances to the final page, which can hand off to the network dialog. Flags on the form record
 * which pages have been filled, whether a save is running and whether it succeeded.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ESRI.ArcGIS.CatalogUI;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Location;
using ESRI.ArcGIS.DataSourcesRaster;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.AdvancedLRS.UI.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.UI.Properties;
using ESRI.Solutions.AdvancedLRS.UI.Utils;
using ESRI.Solutions.AdvancedLRS.UI.Wizard;

namespace ESRI.Solutions.AdvancedLRS.UI
{
  public partial class AlrsSetupForm : Form
  {
    /// <summary>
    /// Passed in by the caller and used by every wizard step for validation, dataset lookups,
    /// schema creation and saving.
    /// </summary>
    private readonly AlrsSetupController _alrsSetupController;
    /// <summary>
    /// Set once the default table names have been written into the page 3 text boxes. It is never
    /// cleared, so names the user edits survive a trip back to page 2 and forward again.
    /// </summary>
    bool _page3Initialized;
    /// <summary>
    /// True when page 4's combo boxes have been filled. It is cleared on return to page 2, so the
    /// lists are rebuilt after the minimal schema is deleted.
    /// </summary>
    bool _page4Initialized;
    /// <summary>
    /// True only while SaveLrs runs on page 8; FormClosing cancels any close request while it is
    /// set.
    /// </summary>
    bool _processing;

    /// <summary>
    /// Spatial reference for page 3, taken from the dialog or imported from a feature class. It
    /// stays null until one of those two buttons supplies one, and it is passed to both validation
    /// and CreateMinimalSchema.
    /// </summary>
    ISpatialReference _spatialReference;
    /// <summary>
    /// Raster dataset name chosen on page 7. It is null until the raster button succeeds, and it is
    /// passed as is to validation and SaveLrs.
    /// </summary>
    IName _rasterName;
    /// <summary>
    /// Starts true and is cleared only when SaveLrs fails, which suppresses the create-network
    /// prompt on the final page.
    /// </summary>
    bool _canCreateNewNetwork = true;

    #region "Constructor(s)"
    /// <summary>
    /// Builds the controls, applies right-to-left settings and localized page texts, and fills in
    /// defaults. The controller is assigned last. Any text set on the name boxes before that
    /// assignment raises TextChanged while the field is still null, which is why those handlers
    /// test it.
    /// </summary>
    public AlrsSetupForm(AlrsSetupController alrsSetupController)
    {
      InitializeComponent();
      GlobalizationHelper.SetRightToLeft(this);
      GlobalizationHelper.SetRightToLeft(errorProvider);

      infoPage1_Welcome.PageTitle = Resources.WelcomeToALRSSetup;
      infoPage1_Welcome.PageText = Resources.WizardCreateEmptyALRS;
      header2.Title = Resources.Step1;
      header2.Description = Resources.GeneralProperties;
      header3.Description = Resources.MinimalSchema;
      header4.Description = Resources.Schema;
      header6.Description = Resources.FieldMapping;
      header7.Description = Resources.LocksAndNotifications;
      header8.Description = Resources.ElevationDatasetConfiguration;
      header8.ResizeDescription();
      header9.Description = Resources.Processing;

      infoPage10.PageError = Resources.CreateOfALRSFailed;
      infoPage10.PageText = Resources.ClickFinishToExitWizard;
      infoPage10.PageTitle = Resources.ALRSSetupWizardCompleted;

      chkCreateMinimalSchema.SetSize();
      chkEnableConflictPrevention.SetSize();
      chkAllowLockTransfer.SetSize();
      chkUseRaster.SetSize();

      //set defaults for tolerance and zFactor
      double value = 0.001;
      // "0.###" prints 0.001 as "0.001" with no trailing zeros, and both tolerance boxes start at
      // this value. ToString uses the current culture, so the decimal separator can be a comma.
      string newValue = value.ToString("0.###");
      txtXYTolerance.Text = newValue;
      txtZTolerance.Text = newValue;

      value = 1.0;
      // "#.0" keeps one decimal place, so 1.0 becomes "1.0" as the starting Z factor.
      newValue = value.ToString("#.0");
      txtZFactor.Text = newValue;

      //setup error provider
      errorProvider.Icon = Icon.FromHandle(Resources.Warning16.GetHicon());
      // Reserves 4 pixels between each name box and its warning icon; these four boxes are the
      // ones the TextChanged handlers flag.
      errorProvider.SetIconPadding(txtCenterlineFeatureClass, 4);
      errorProvider.SetIconPadding(txtCalibrationPointFC, 4);
      errorProvider.SetIconPadding(txtRedlineFeatureClass, 4);
      errorProvider.SetIconPadding(txtCenterlineSequenceTable, 4);

      this._alrsSetupController = alrsSetupController;
    }    
    #endregion

    #region "Form event handling"
    /// <summary>
    /// Closing is blocked outright while a save is running. Otherwise only pages strictly between
    /// the first and the last ask for confirmation.
    /// </summary>
    private void AlrsSetupForm_FormClosing(object sender, FormClosingEventArgs e)
    {
      if (_processing)
      {
        e.Cancel = true;
        return;
      }

      // Example with 9 pages: index 0 (welcome) and index 8 (final) close silently, while indexes
      // 1 to 7 ask.
      if ((wizard1.PageIndex <= 0) || (wizard1.PageIndex >= wizard1.Pages.Count - 1))
        return;

      if (MessageBox.Show(this, Resources.CloseWizardYesNo, Resources.Question, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
      {
        e.Cancel = true;
      }
      else
      {
        // On Yes, asks the controller to delete the minimal schema, the same call made when the
        // user returns to page 2.
        _alrsSetupController.DeleteMinimalSchema();
      }
    }

    private void btnImportFcProperties_Click(object sender, EventArgs e)
    {
      ISpatialReference spatialReference;
      string xyTolerance;
      string zTolerance;
      string coordinateUnit;

      // The controller gets this window's handle as owner. The spatial reference, tolerances and
      // label change only when it returns true.
      if (_alrsSetupController.GetFeatureClassProperties(this.Handle, out spatialReference, out xyTolerance, out zTolerance, out coordinateUnit))
      {
        _spatialReference = spatialReference;
        // A null imported reference shows as an empty box and also leaves _spatialReference null.
        txtSpatialReference.Text = _spatialReference == null ? "" : _spatialReference.Name;
        txtXYTolerance.Text = xyTolerance;
        txtZTolerance.Text = zTolerance;
        // The unit named in the label comes from the import, not from a projection lookup as in
        // the dialog path.
        lblXYTolerance.Text = String.Format(Resources.XYToleranceAndUnits, coordinateUnit);
      }
    }

    private void btnSelectSpatialReference_Click(object sender, EventArgs e)
    {
      var wrap = new Win32WindowWrapper(this.Handle);
      var spatialReferenceDialog = new SpatialReferenceDialogClass();
      // The dialog gets the form's handle as parent. A null result leaves the previous reference,
      // tolerances and label unchanged.
      ISpatialReference spatialReference = spatialReferenceDialog.DoModalCreate(false, false, false, (int) wrap.Handle);
      if (spatialReference == null)
        return;

      _spatialReference = spatialReference;
      txtSpatialReference.Text = _spatialReference.Name;

      // Stays unknown unless the reference is a projected system, so a geographic reference labels
      // the XY tolerance with the unknown unit's name.
      var _selectedXYUnit = esriUnits.esriUnknownUnits;
			var tolerance = _spatialReference as ISpatialReferenceTolerance;
      if (tolerance != null)
      {
				// Shows up to 15 decimals without trailing zeros, so 0.0010 becomes "0.001" while
				// very small tolerances keep their digits.
				txtXYTolerance.Text = tolerance.XYTolerance.ToString("0.###############");
				txtZTolerance.Text = tolerance.ZTolerance.ToString("0.###############");
      }
      var projectedCoordSystem = _spatialReference as IProjectedCoordinateSystem;
      if (projectedCoordSystem != null)
      {
        // Converts the projection's meters-per-unit factor into a unit value through GenericUtils.
        _selectedXYUnit = GenericUtils.GetEsriUnitsFromMetersPerUnit(projectedCoordSystem.CoordinateUnit.MetersPerUnit);
      }
      lblXYTolerance.Text = String.Format(Resources.XYToleranceAndUnits, LrsUnits.GetUnitName((int) _selectedXYUnit));
    }

    private void btnRasterDataset_Click(object sender, EventArgs e)
    {
      IName name;
      string display;
      // Only a true return replaces the stored raster name and its display text.
      if (_alrsSetupController.GetRasterProperties(this.Handle, out name, out display))
      {
        _rasterName = name;
        txtRasterDataset.Text = display;
      }
    }

    private void dgvFieldsToMap_CellLeave(object sender, DataGridViewCellEventArgs e)
    {
      // Passes the grid and the event args so the controller can act on the cell the user is
      // leaving.
      _alrsSetupController.HandleFieldsToMapCellLeaveEvent(dgvFieldsToMap, e);
    }

    private void cboMappedTable_SelectedIndexChanged(object sender, EventArgs e)
    {
      // Rebuilds the grid rows for the table now chosen in the combo box.
      _alrsSetupController.UpdateFieldsToMapDataGridView(cboMappedTable, dgvFieldsToMap);
    }

    private void txtCenterlineFeatureClass_TextChanged(object sender, EventArgs e)
    {
      // Flags the box when a feature class with the typed name already exists, with a
      // DatasetExists lookup on every text change. Setting an empty string removes the icon again.
      if ((_alrsSetupController != null) && _alrsSetupController.DatasetExists(txtCenterlineFeatureClass.Text, esriDatasetType.esriDTFeatureClass))
      {
        errorProvider.SetError(txtCenterlineFeatureClass, Resources.TableAlreadyExistsSpecifyDifferentOrUseExisting);
      }
      else
      {
        errorProvider.SetError(txtCenterlineFeatureClass, string.Empty);
      }
    }

    private void txtCalibrationPointFC_TextChanged(object sender, EventArgs e)
    {
      // Runs the same existence check for the calibration point name.
      if ((_alrsSetupController != null) && _alrsSetupController.DatasetExists(txtCalibrationPointFC.Text, esriDatasetType.esriDTFeatureClass))
      {
        errorProvider.SetError(txtCalibrationPointFC, Resources.TableAlreadyExistsSpecifyDifferentOrUseExisting);
      }
      else
      {
        errorProvider.SetError(txtCalibrationPointFC, string.Empty);
      }
    }

    private void txtRedlineFeatureClass_TextChanged(object sender, EventArgs e)
    {
      // Runs the same existence check for the redline name.
      if ((_alrsSetupController != null) && _alrsSetupController.DatasetExists(txtRedlineFeatureClass.Text, esriDatasetType.esriDTFeatureClass))
      {
        errorProvider.SetError(txtRedlineFeatureClass, Resources.TableAlreadyExistsSpecifyDifferentOrUseExisting);
      }
      else
      {
        errorProvider.SetError(txtRedlineFeatureClass, string.Empty);
      }
    }

    private void txtCenterlineSequenceTable_TextChanged(object sender, EventArgs e)
    {
      // Checks for an existing table rather than a feature class, since this name is for the
      // sequence table.
      if ((_alrsSetupController != null) && _alrsSetupController.DatasetExists(txtCenterlineSequenceTable.Text, esriDatasetType.esriDTTable))
      {
        errorProvider.SetError(txtCenterlineSequenceTable, Resources.TableAlreadyExistsSpecifyDifferentOrUseExisting);
      }
      else
      {
        errorProvider.SetError(txtCenterlineSequenceTable, string.Empty);
      }
    }
    #endregion

    #region "Wizard event handling"
    private void wizard1_CloseFromCancel(object sender, System.ComponentModel.CancelEventArgs e)
    {

    }

    /// <summary>
    /// Validates the name, numbers the step headers and picks the next page: page 3 when the
    /// minimal schema box is checked, otherwise straight to page 4.
    /// </summary>
    private void wizardPage2_GeneralProperties_CloseFromNext(object sender, PageEventArgs e)
    {
      if (_alrsSetupController.ValidateWizardPage2_GeneralProperties(txtName.Text))
      {
        int numberOfSteps;
        int stepNumber;

        // Checked adds page 3, so counting starts at 2 of 6; unchecked starts at 1 of 5, and
        // non-ArcView adds one more for the raster page. Example: checked on non-ArcView gives 7
        // steps, with headers 3, 4, 6, 7, 8 and 9 reading 2 to 7. Unchecked on ArcView gives 5
        // steps, with headers 3, 4, 6, 7 and 9 reading 1 to 5.
        if (chkCreateMinimalSchema.Checked)
        {
          numberOfSteps = 6;
          stepNumber =  2;
        }
        else
        {
          numberOfSteps = 5;
          stepNumber =  1;
        }
        if (ProductEnvironment.GetProductType() != ProductType.ArcView)
          numberOfSteps++;

        header3.Title = String.Format(Resources.StepValueOfTotal, stepNumber++, numberOfSteps);
        header4.Title = String.Format(Resources.StepValueOfTotal, stepNumber++, numberOfSteps);
        header6.Title = String.Format(Resources.StepValueOfTotal, stepNumber++, numberOfSteps);
        header7.Title = String.Format(Resources.StepValueOfTotal, stepNumber++, numberOfSteps);

        if (ProductEnvironment.GetProductType() != ProductType.ArcView)
          header8.Title = String.Format(Resources.StepValueOfTotal, stepNumber++, numberOfSteps);

        // The last header uses stepNumber without incrementing it, so it always equals
        // numberOfSteps.
        header9.Title = String.Format(Resources.StepValueOfTotal, stepNumber, numberOfSteps);

        if (chkCreateMinimalSchema.Checked)
        {
          // Default names are written only the first time. Each assignment raises TextChanged and
          // so runs the existing-dataset check.
          if (!_page3Initialized)
          {
            txtCenterlineFeatureClass.Text = "Centerline";
            txtCalibrationPointFC.Text = "Calibration_Point";
            txtRedlineFeatureClass.Text = "Redline";
            txtCenterlineSequenceTable.Text = "Centerline_Sequence";
            _page3Initialized = true;
          }
          // Leaves e.Page untouched here; page 3 follows page 2 in the Pages order.
          return;
        }

        // Fills page 4 from the existing datasets only once, until page 2 is shown again from the
        // back.
        if (!_page4Initialized)
        {
          _alrsSetupController.InitializeWizardPage4_Schema(cboCenterlineFeatureClass,
                                                            cboCalibrationPointFeatureClass,
                                                            cboRedlineFeatureClass,
                                                            cboCenterlineSequenceTable,
                                                            chkCreateMinimalSchema.Checked,
                                                            txtCenterlineFeatureClass.Text,
                                                            txtCalibrationPointFC.Text,
                                                            txtRedlineFeatureClass.Text,
                                                            txtCenterlineSequenceTable.Text);
          _page4Initialized = true;
        }

        // Skips page 3 when no minimal schema is to be created.
        e.Page = wizardPage4_Schema;
      }
      else
      {
        MessageBox.Show(this, _alrsSetupController.ValidationErrorMsg, Resources.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
        // Keeps the user on page 2 after the error message.
        e.Page = wizardPage2_GeneralProperties;
      }
    }

    /// <summary>
    /// Going back to page 2 undoes page 3's work: the minimal schema is deleted, and page 4 must be
    /// rebuilt on the next forward move.
    /// </summary>
    private void wizardPage2_GeneralProperties_ShowFromBack(object sender, EventArgs e)
    {
      _alrsSetupController.DeleteMinimalSchema();
      _page4Initialized = false;
      txtName.Focus();
    }

    private void wizardPage2_GeneralProperties_ShowFromNext(object sender, EventArgs e)
    {
      txtName.Focus();

      // Ticks the minimal schema box only when none of the five default names exists, including a
      // Route table that page 3 has no box for. It never clears the box.
      if (!_alrsSetupController.DatasetExists("Centerline", esriDatasetType.esriDTFeatureClass) &&
         !_alrsSetupController.DatasetExists("Calibration_Point", esriDatasetType.esriDTFeatureClass) &&
         !_alrsSetupController.DatasetExists("Redline", esriDatasetType.esriDTFeatureClass) &&
         !_alrsSetupController.DatasetExists("Route", esriDatasetType.esriDTTable) &&
         !_alrsSetupController.DatasetExists("Centerline_Sequence", esriDatasetType.esriDTTable))
      {
        chkCreateMinimalSchema.Checked = true;
      }
    }

    private void wizardPage3_MinimalSchema_CloseFromNext(object sender, PageEventArgs e)
    {
      // Validation receives every name and both tolerance texts. The double.Parse calls below rely
      // on validation having accepted those texts.
      if (_alrsSetupController.ValidateWizardPage3_MinimalSchema(txtSpatialReference.Text,
                                                           _spatialReference,
                                                           txtCenterlineFeatureClass.Text,
                                                           txtCalibrationPointFC.Text,
                                                           txtRedlineFeatureClass.Text,
                                                           txtCenterlineSequenceTable.Text,
                                                           txtXYTolerance.Text,
                                                           txtZTolerance.Text))
      {
        //create minimal schema before moving to the schema mapping page. This will immediately save
        //the changes to the geodatabase to avoid data locking conflicts.
        bool successful = _alrsSetupController.CreateMinimalSchema(_spatialReference,
                                             txtCenterlineFeatureClass.Text,
                                             txtCalibrationPointFC.Text,
                                             txtRedlineFeatureClass.Text,
                                             txtCenterlineSequenceTable.Text,
                                             double.Parse(txtXYTolerance.Text),
                                             double.Parse(txtZTolerance.Text));

        // A false result is reported as missing privileges, and the user stays on page 3.
        if (!successful)
        {
          MessageBox.Show(this, Resources.NoPrivilegesToCreateTable, Resources.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
          e.Page = wizardPage3_MinimalSchema;
          return;
        }

        // Page 4 is rebuilt each time page 3 passes, so its lists can include the tables just
        // created.
        _alrsSetupController.InitializeWizardPage4_Schema(cboCenterlineFeatureClass,
                                                          cboCalibrationPointFeatureClass,
                                                          cboRedlineFeatureClass,
                                                          cboCenterlineSequenceTable,
                                                          chkCreateMinimalSchema.Checked,
                                                          txtCenterlineFeatureClass.Text,
                                                          txtCalibrationPointFC.Text,
                                                          txtRedlineFeatureClass.Text,
                                                          txtCenterlineSequenceTable.Text);

        _page4Initialized = true;
      }
      else
      {
        MessageBox.Show(this, _alrsSetupController.ValidationErrorMsg, Resources.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
        e.Page = wizardPage3_MinimalSchema;
      }
    }

    private void wizardPage3_MinimalSchema_ShowFromBack(object sender, EventArgs e)
    {
      txtCenterlineFeatureClass.Focus();
    }

    private void wizardPage3_MinimalSchema_ShowFromNext(object sender, EventArgs e)
    {
      txtCenterlineFeatureClass.Focus();
    }

    /// <summary>
    /// With the minimal schema, Back returns to page 3 as usual; otherwise it skips page 3 and goes
    /// to page 2, matching the forward route.
    /// </summary>
    private void wizardPage4_Schema_CloseFromBack(object sender, PageEventArgs e)
    {
      if (chkCreateMinimalSchema.Checked)
      {
        return;
      }
      else
      {
        e.Page = wizardPage2_GeneralProperties;
      }
    }

    private void wizardPage4_Schema_CloseFromNext(object sender, PageEventArgs e)
    {
      // Validates the four combo selections. On success those selections, cast to
      // NamedFeatureClass or NamedTable, seed the field-mapping page and its table combo box.
      if (_alrsSetupController.ValidateWizardPage4_Schema(cboCenterlineFeatureClass,
                                                         cboCalibrationPointFeatureClass,
                                                         cboRedlineFeatureClass,
                                                         cboCenterlineSequenceTable))
      {
        _alrsSetupController.InitializeWizardPage5_FieldMapping(cboCenterlineFeatureClass.SelectedItem as NamedFeatureClass,
                                                          cboCalibrationPointFeatureClass.SelectedItem as NamedFeatureClass,
                                                          cboRedlineFeatureClass.SelectedItem as NamedFeatureClass,
                                                          cboCenterlineSequenceTable.SelectedItem as NamedTable,
                                                          cboMappedTable);
      }
      else
      {
        MessageBox.Show(this, _alrsSetupController.ValidationErrorMsg, Resources.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
        e.Page = wizardPage4_Schema;
      }
    }

    private void wizardPage4_Schema_ShowFromBack(object sender, EventArgs e)
    {
      cboCenterlineFeatureClass.Focus();
    }

    private void wizardPage4_Schema_ShowFromNext(object sender, EventArgs e)
    {
      cboCenterlineFeatureClass.Focus();
    }

    private void wizardPage5_FieldMapping_CloseFromNext(object sender, PageEventArgs e)
    {
      // No controls are passed to this validation. On success the page 6 controls, including the
      // master version list, are handed to the controller to fill.
      if (_alrsSetupController.ValidateWizardPage5_FieldMapping())
      {
        _alrsSetupController.InitializeWizardPage6_LockingAndNotifications(chkEnableConflictPrevention,
                                                                     cboMasterVersion,
                                                                     chkAllowLockTransfer,
                                                                     txtSMTPServer,
                                                                     txtEmailId,
                                                                     txtEmailHeader,
                                                                     txtEmailMessage,
                                                                     lblMasterVersion);
      }
      else
      {
        MessageBox.Show(this, _alrsSetupController.ValidationErrorMsg, Resources.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
        e.Page = wizardPage5_FieldMapping;
      }
    }

    private void wizardPage5_FieldMapping_ShowFromBack(object sender, EventArgs e)
    {
      cboMappedTable.Focus();
    }

    private void wizardPage5_FieldMapping_ShowFromNext(object sender, EventArgs e)
    {
      cboMappedTable.Focus();
    }

    private void wizardPage6_LockingAndNotifications_CloseFromNext(object sender, PageEventArgs e)
    {
      // Success on ArcView sends the wizard straight to page 8, past the raster page. On other
      // products page 7 is prepared from the selected centerline feature class and the Z units
      // box.
      if (_alrsSetupController.ValidateWizardPage6_LockingAndNotifications(cboMasterVersion.Text,
                                                                     txtSMTPServer.Text,
                                                                     txtEmailId.Text,
                                                                     txtEmailHeader.Text,
                                                                     txtEmailMessage.Text))
      {
        if (ProductEnvironment.GetProductType() == ProductType.ArcView)
        {          
          e.Page = wizardPage8_CreationProcess;
        }
        else
        {
          _alrsSetupController.InitializeWizardPage7_RasterDataset((cboCenterlineFeatureClass.SelectedItem as NamedFeatureClass).FeatureClass, txtCenterlineZUnits);
        }
      }
      else
      {
        MessageBox.Show(this, _alrsSetupController.ValidationErrorMsg, Resources.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
        e.Page = wizardPage6_LockingAndNotifications;
      }
    }

    private void wizardPage6_LockingAndNotifications_ShowFromBack(object sender, EventArgs e)
    {
      cboMasterVersion.Focus();
    }

    private void wizardPage6_LockingAndNotifications_ShowFromNext(object sender, EventArgs e)
    {
      cboMasterVersion.Focus();
    }

    private void wizardPage7_RasterDataset_CloseFromNext(object sender, PageEventArgs e)
    {
      string message;

      // Validation can pass and still return a message. The user then answers a yes/no question,
      // and No keeps them on page 7 to edit. An empty message moves on without asking.
      if (_alrsSetupController.ValidateWizardPage7_RasterDataset(chkUseRaster.Checked, _rasterName, txtZFactor.Text, out message))
      {
        if (!string.IsNullOrEmpty(message))
        {
          if (MessageBox.Show(this, message, Resources.Question, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
          {//stay on this page to allow user to correct data
            e.Page = wizardPage7_RasterDataset;
          }
        }
      }
      else
      {
        MessageBox.Show(this, _alrsSetupController.ValidationErrorMsg, Resources.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
        e.Page = wizardPage7_RasterDataset;
      }
    }

    /// <summary>
    /// Runs the whole save as soon as page 8 appears. Back, Next and Cancel are disabled first and
    /// a wait cursor is shown. The controller receives the page's labels and progress bars for
    /// reporting progress.
    /// </summary>
    private void wizardPage8_CreationProcess_ShowFromNext(object sender, EventArgs e)
    {
      //disable wizard buttons during save
      wizard1.NextEnabled = false;
      wizard1.BackEnabled = false;
      wizard1.CancelEnabled = false;

      var oldCursor = this.Cursor;
      this.Cursor = Cursors.WaitCursor;
      // Makes FormClosing cancel any close while SaveLrs is running.
      _processing = true;
      bool successful = _alrsSetupController.SaveLrs(this.Handle,
                                       txtName.Text,
                                       txtDescription.Text,
                                       cboCenterlineFeatureClass.SelectedItem as NamedFeatureClass,
                                       cboCalibrationPointFeatureClass.SelectedItem as NamedFeatureClass,
                                       cboRedlineFeatureClass.SelectedItem as NamedFeatureClass,
                                       cboCenterlineSequenceTable.SelectedItem as NamedTable,
                                       chkEnableConflictPrevention.Checked,
                                       cboMasterVersion.Text,
                                       chkAllowLockTransfer.Checked,
                                       txtSMTPServer.Text,
                                       txtEmailId.Text,
                                       txtEmailHeader.Text,
                                       txtEmailMessage.Text,
                                       chkUseRaster.Checked,
                                       _rasterName,
                                       txtZFactor.Text,
                                       lblOverallProgress, 
                                       pbOverallProgress,
                                       lblCurStepProgress, 
                                       pbCurStepProgress,
                                       lblTimeElapsed);
      _processing = false;
      this.Cursor = oldCursor;      
      // A failed save shows the error text on the final page and blocks the network prompt there.
      if (!successful)
      {
        infoPage10.PageErrorVisible = true;
        _canCreateNewNetwork = false;
      }

      // Advances to the final page by code, since Next was disabled above.
      wizard1.Next();
    }

    /// <summary>
    /// Back and Cancel are disabled on the last page, so the finished setup cannot be revisited or
    /// cancelled from here.
    /// </summary>
    private void wizardPage9_TheEnd_ShowFromNext(object sender, EventArgs e)
    {
        //disable wizard buttons
        wizard1.BackEnabled = false;
        wizard1.CancelEnabled = false;
    }

    private void wizardPage9_TheEnd_CloseFromNext(object sender, PageEventArgs e)
    {
      // Asks only after a successful save. Yes hides this form before launching the network
      // dialog.
      if (_canCreateNewNetwork)
      {
        if (MessageBox.Show(this, Resources.CreateNetworkYesNo, Resources.Question, MessageBoxButtons.YesNo, MessageBoxIcon.Question) ==
            DialogResult.Yes)
        {
          this.Hide();
          _alrsSetupController.LaunchCreateNetworkDialog();
        }
      } 
    }

    #endregion

    private void txtEmailMessage_TextChanged(object sender, EventArgs e)
    {
        // Shows the characters left out of 255; for example, a 40-character message shows 215.
        lblEmailText.Text = String.Format(Resources.EmailTextAndLength, (255 - txtEmailMessage.Text.Length).ToString());
    }

    private void cbMasterVersion_SelectedIndexChanged(object sender, EventArgs e)
    {
    }

    #region Locking and Notifications Enable/Disable
    /// <summary>
    /// The master version list, its label and the lock transfer box are usable only while conflict
    /// prevention is checked.
    /// </summary>
    private void chkEnableConflictPrevention_CheckedChanged(object sender, EventArgs e)
    {
      cboMasterVersion.Enabled = chkEnableConflictPrevention.Checked;
      chkAllowLockTransfer.Enabled = chkEnableConflictPrevention.Checked;
      lblMasterVersion.Enabled = chkEnableConflictPrevention.Checked;
    }

    /// <summary>
    /// The raster button and the Z factor box follow the checkbox; the raster name box is not
    /// toggled.
    /// </summary>
    private void chkUseRaster_CheckedChanged(object sender, EventArgs e)
    {
      btnRasterDataset.Enabled = chkUseRaster.Checked;
      txtZFactor.Enabled = chkUseRaster.Checked;
    }
    #endregion
  }
}
