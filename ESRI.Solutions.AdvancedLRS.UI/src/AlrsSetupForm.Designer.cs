namespace ESRI.Solutions.AdvancedLRS.UI
{
  partial class AlrsSetupForm
  {
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AlrsSetupForm));
      this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
      this.toolTip = new System.Windows.Forms.ToolTip(this.components);
      this.btnSelectSpatialReference = new System.Windows.Forms.Button();
      this.btnImportFcProperties = new System.Windows.Forms.Button();
      this.btnRasterDataset = new System.Windows.Forms.Button();
      this.wizard1 = new ESRI.Solutions.AdvancedLRS.UI.Wizard.Wizard();
      this.wizardPage9_TheEnd = new ESRI.Solutions.AdvancedLRS.UI.Wizard.WizardPage();
      this.infoPage10 = new ESRI.Solutions.AdvancedLRS.UI.Wizard.InfoContainer();
      this.wizardPage8_CreationProcess = new ESRI.Solutions.AdvancedLRS.UI.Wizard.WizardPage();
      this.panel4 = new System.Windows.Forms.Panel();
      this.tableLayoutPanel11 = new System.Windows.Forms.TableLayoutPanel();
      this.lblOverallProgress = new System.Windows.Forms.Label();
      this.lblTimeElapsed = new System.Windows.Forms.Label();
      this.pbOverallProgress = new System.Windows.Forms.ProgressBar();
      this.lblCurStepProgress = new System.Windows.Forms.Label();
      this.pbCurStepProgress = new System.Windows.Forms.ProgressBar();
      this.header9 = new ESRI.Solutions.AdvancedLRS.UI.Wizard.Header();
      this.wizardPage7_RasterDataset = new ESRI.Solutions.AdvancedLRS.UI.Wizard.WizardPage();
      this.panel3 = new System.Windows.Forms.Panel();
      this.tableLayoutPanel10 = new System.Windows.Forms.TableLayoutPanel();
      this.txtCenterlineZUnits = new System.Windows.Forms.TextBox();
      this.chkUseRaster = new System.Windows.Forms.CheckBox();
      this.lblRasterDataset = new System.Windows.Forms.Label();
      this.lblCenterlineZUnits = new System.Windows.Forms.Label();
      this.txtRasterDataset = new System.Windows.Forms.TextBox();
      this.txtZFactor = new System.Windows.Forms.TextBox();
      this.lblZFactor = new System.Windows.Forms.Label();
      this.header8 = new ESRI.Solutions.AdvancedLRS.UI.Wizard.Header();
      this.wizardPage6_LockingAndNotifications = new ESRI.Solutions.AdvancedLRS.UI.Wizard.WizardPage();
      this.tableLayoutPanel8 = new System.Windows.Forms.TableLayoutPanel();
      this.tableLayoutPanel7 = new System.Windows.Forms.TableLayoutPanel();
      this.chkEnableConflictPrevention = new System.Windows.Forms.CheckBox();
      this.chkAllowLockTransfer = new System.Windows.Forms.CheckBox();
      this.lblMasterVersion = new System.Windows.Forms.Label();
      this.cboMasterVersion = new System.Windows.Forms.ComboBox();
      this.gbEmailNotifications = new System.Windows.Forms.GroupBox();
      this.tableLayoutPanel9 = new System.Windows.Forms.TableLayoutPanel();
      this.lblSMTPServer = new System.Windows.Forms.Label();
      this.txtSMTPServer = new System.Windows.Forms.TextBox();
      this.txtEmailMessage = new System.Windows.Forms.TextBox();
      this.lblEmailAddress = new System.Windows.Forms.Label();
      this.lblEmailText = new System.Windows.Forms.Label();
      this.txtEmailHeader = new System.Windows.Forms.TextBox();
      this.txtEmailId = new System.Windows.Forms.TextBox();
      this.lblEmailHeader = new System.Windows.Forms.Label();
      this.header7 = new ESRI.Solutions.AdvancedLRS.UI.Wizard.Header();
      this.wizardPage5_FieldMapping = new ESRI.Solutions.AdvancedLRS.UI.Wizard.WizardPage();
      this.tableLayoutPanel12 = new System.Windows.Forms.TableLayoutPanel();
      this.cboMappedTable = new System.Windows.Forms.ComboBox();
      this.lblTableOrLayer = new System.Windows.Forms.Label();
      this.dgvFieldsToMap = new System.Windows.Forms.DataGridView();
      this.columnFieldName = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.columnMapTo = new System.Windows.Forms.DataGridViewComboBoxColumn();
      this.columnDescription = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.header6 = new ESRI.Solutions.AdvancedLRS.UI.Wizard.Header();
      this.wizardPage4_Schema = new ESRI.Solutions.AdvancedLRS.UI.Wizard.WizardPage();
      this.tableLayoutPanel3 = new System.Windows.Forms.TableLayoutPanel();
      this.gbxRouteTableProperties = new System.Windows.Forms.GroupBox();
      this.tableLayoutPanel5 = new System.Windows.Forms.TableLayoutPanel();
      this.lblRelationshipTable = new System.Windows.Forms.Label();
      this.cboCenterlineSequenceTable = new System.Windows.Forms.ComboBox();
      this.gbxGeodatabaseGeometry = new System.Windows.Forms.GroupBox();
      this.tableLayoutPanel4 = new System.Windows.Forms.TableLayoutPanel();
      this.lblCenterlineFeatureclass = new System.Windows.Forms.Label();
      this.cboRedlineFeatureClass = new System.Windows.Forms.ComboBox();
      this.cboCenterlineFeatureClass = new System.Windows.Forms.ComboBox();
      this.lblRedlineFeatureClass = new System.Windows.Forms.Label();
      this.lblCalibrationPointFC = new System.Windows.Forms.Label();
      this.cboCalibrationPointFeatureClass = new System.Windows.Forms.ComboBox();
      this.header4 = new ESRI.Solutions.AdvancedLRS.UI.Wizard.Header();
      this.wizardPage3_MinimalSchema = new ESRI.Solutions.AdvancedLRS.UI.Wizard.WizardPage();
      this.tableLayoutPanel13 = new System.Windows.Forms.TableLayoutPanel();
      this.grpMinimalSchema = new System.Windows.Forms.GroupBox();
      this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
      this.lblCenterlineFeatureClass2 = new System.Windows.Forms.Label();
      this.txtCenterlineFeatureClass = new System.Windows.Forms.TextBox();
      this.lblCalibrationPointFC2 = new System.Windows.Forms.Label();
      this.txtCalibrationPointFC = new System.Windows.Forms.TextBox();
      this.lblRedlineFeatureClass2 = new System.Windows.Forms.Label();
      this.txtRedlineFeatureClass = new System.Windows.Forms.TextBox();
      this.lblCenterlineSequenceTable2 = new System.Windows.Forms.Label();
      this.txtCenterlineSequenceTable = new System.Windows.Forms.TextBox();
      this.tableLayoutPanel14 = new System.Windows.Forms.TableLayoutPanel();
      this.lblXYTolerance = new System.Windows.Forms.Label();
      this.txtXYTolerance = new System.Windows.Forms.TextBox();
      this.txtSpatialReference = new System.Windows.Forms.TextBox();
      this.txtZTolerance = new System.Windows.Forms.TextBox();
      this.lblZTolerance = new System.Windows.Forms.Label();
      this.lblCoordReference = new System.Windows.Forms.Label();
      this.header3 = new ESRI.Solutions.AdvancedLRS.UI.Wizard.Header();
      this.wizardPage2_GeneralProperties = new ESRI.Solutions.AdvancedLRS.UI.Wizard.WizardPage();
      this.tableLayoutPanel15 = new System.Windows.Forms.TableLayoutPanel();
      this.grpGeneralProperties = new System.Windows.Forms.GroupBox();
      this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
      this.lblName = new System.Windows.Forms.Label();
      this.txtName = new System.Windows.Forms.TextBox();
      this.chkCreateMinimalSchema = new System.Windows.Forms.CheckBox();
      this.lblType = new System.Windows.Forms.Label();
      this.txtDescription = new System.Windows.Forms.TextBox();
      this.lblDescription = new System.Windows.Forms.Label();
      this.header2 = new ESRI.Solutions.AdvancedLRS.UI.Wizard.Header();
      this.wizardPage1_Welcome = new ESRI.Solutions.AdvancedLRS.UI.Wizard.WizardPage();
      this.infoPage1_Welcome = new ESRI.Solutions.AdvancedLRS.UI.Wizard.InfoContainer();
      ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
      this.wizard1.SuspendLayout();
      this.wizardPage9_TheEnd.SuspendLayout();
      this.wizardPage8_CreationProcess.SuspendLayout();
      this.panel4.SuspendLayout();
      this.tableLayoutPanel11.SuspendLayout();
      this.wizardPage7_RasterDataset.SuspendLayout();
      this.panel3.SuspendLayout();
      this.tableLayoutPanel10.SuspendLayout();
      this.wizardPage6_LockingAndNotifications.SuspendLayout();
      this.tableLayoutPanel8.SuspendLayout();
      this.tableLayoutPanel7.SuspendLayout();
      this.gbEmailNotifications.SuspendLayout();
      this.tableLayoutPanel9.SuspendLayout();
      this.wizardPage5_FieldMapping.SuspendLayout();
      this.tableLayoutPanel12.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.dgvFieldsToMap)).BeginInit();
      this.wizardPage4_Schema.SuspendLayout();
      this.tableLayoutPanel3.SuspendLayout();
      this.gbxRouteTableProperties.SuspendLayout();
      this.tableLayoutPanel5.SuspendLayout();
      this.gbxGeodatabaseGeometry.SuspendLayout();
      this.tableLayoutPanel4.SuspendLayout();
      this.wizardPage3_MinimalSchema.SuspendLayout();
      this.tableLayoutPanel13.SuspendLayout();
      this.grpMinimalSchema.SuspendLayout();
      this.tableLayoutPanel2.SuspendLayout();
      this.tableLayoutPanel14.SuspendLayout();
      this.wizardPage2_GeneralProperties.SuspendLayout();
      this.tableLayoutPanel15.SuspendLayout();
      this.grpGeneralProperties.SuspendLayout();
      this.tableLayoutPanel1.SuspendLayout();
      this.wizardPage1_Welcome.SuspendLayout();
      this.SuspendLayout();
      // 
      // errorProvider
      // 
      this.errorProvider.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
      this.errorProvider.ContainerControl = this;
      // 
      // btnSelectSpatialReference
      // 
      resources.ApplyResources(this.btnSelectSpatialReference, "btnSelectSpatialReference");
      this.btnSelectSpatialReference.Name = "btnSelectSpatialReference";
      this.toolTip.SetToolTip(this.btnSelectSpatialReference, resources.GetString("btnSelectSpatialReference.ToolTip"));
      this.btnSelectSpatialReference.UseVisualStyleBackColor = true;
      this.btnSelectSpatialReference.Click += new System.EventHandler(this.btnSelectSpatialReference_Click);
      // 
      // btnImportFcProperties
      // 
      resources.ApplyResources(this.btnImportFcProperties, "btnImportFcProperties");
      this.btnImportFcProperties.Name = "btnImportFcProperties";
      this.toolTip.SetToolTip(this.btnImportFcProperties, resources.GetString("btnImportFcProperties.ToolTip"));
      this.btnImportFcProperties.UseVisualStyleBackColor = true;
      this.btnImportFcProperties.Click += new System.EventHandler(this.btnImportFcProperties_Click);
      // 
      // btnRasterDataset
      // 
      resources.ApplyResources(this.btnRasterDataset, "btnRasterDataset");
      this.btnRasterDataset.Name = "btnRasterDataset";
      this.toolTip.SetToolTip(this.btnRasterDataset, resources.GetString("btnRasterDataset.ToolTip"));
      this.btnRasterDataset.UseVisualStyleBackColor = true;
      this.btnRasterDataset.Click += new System.EventHandler(this.btnRasterDataset_Click);
      // 
      // wizard1
      // 
      this.wizard1.Controls.Add(this.wizardPage1_Welcome);
      this.wizard1.Controls.Add(this.wizardPage9_TheEnd);
      this.wizard1.Controls.Add(this.wizardPage8_CreationProcess);
      this.wizard1.Controls.Add(this.wizardPage7_RasterDataset);
      this.wizard1.Controls.Add(this.wizardPage6_LockingAndNotifications);
      this.wizard1.Controls.Add(this.wizardPage5_FieldMapping);
      this.wizard1.Controls.Add(this.wizardPage4_Schema);
      this.wizard1.Controls.Add(this.wizardPage3_MinimalSchema);
      this.wizard1.Controls.Add(this.wizardPage2_GeneralProperties);
      resources.ApplyResources(this.wizard1, "wizard1");
      this.wizard1.Name = "wizard1";
      this.wizard1.Pages.AddRange(new ESRI.Solutions.AdvancedLRS.UI.Wizard.WizardPage[] {
            this.wizardPage1_Welcome,
            this.wizardPage2_GeneralProperties,
            this.wizardPage3_MinimalSchema,
            this.wizardPage4_Schema,
            this.wizardPage5_FieldMapping,
            this.wizardPage6_LockingAndNotifications,
            this.wizardPage7_RasterDataset,
            this.wizardPage8_CreationProcess,
            this.wizardPage9_TheEnd});
      this.wizard1.CloseFromCancel += new System.ComponentModel.CancelEventHandler(this.wizard1_CloseFromCancel);
      // 
      // wizardPage9_TheEnd
      // 
      this.wizardPage9_TheEnd.Controls.Add(this.infoPage10);
      resources.ApplyResources(this.wizardPage9_TheEnd, "wizardPage9_TheEnd");
      this.wizardPage9_TheEnd.IsFinishPage = true;
      this.wizardPage9_TheEnd.Name = "wizardPage9_TheEnd";
      this.wizardPage9_TheEnd.CloseFromNext += new ESRI.Solutions.AdvancedLRS.UI.Wizard.PageEventHandler(this.wizardPage9_TheEnd_CloseFromNext);
      this.wizardPage9_TheEnd.ShowFromNext += new System.EventHandler(this.wizardPage9_TheEnd_ShowFromNext);
      // 
      // infoPage10
      // 
      this.infoPage10.BackColor = System.Drawing.Color.White;
      resources.ApplyResources(this.infoPage10, "infoPage10");
      this.infoPage10.Image = ((System.Drawing.Image)(resources.GetObject("infoPage10.Image")));
      this.infoPage10.Name = "infoPage10";
      this.infoPage10.PageError = "Error message here...";
      this.infoPage10.PageErrorVisible = false;
      this.infoPage10.PageText = "This wizard enables you to...";
      this.infoPage10.PageTitle = "Welcome to the / Completing the <Title> Wizard";
      this.infoPage10.TabStop = false;
      // 
      // wizardPage8_CreationProcess
      // 
      this.wizardPage8_CreationProcess.Controls.Add(this.panel4);
      this.wizardPage8_CreationProcess.Controls.Add(this.header9);
      resources.ApplyResources(this.wizardPage8_CreationProcess, "wizardPage8_CreationProcess");
      this.wizardPage8_CreationProcess.IsFinishPage = false;
      this.wizardPage8_CreationProcess.Name = "wizardPage8_CreationProcess";
      this.wizardPage8_CreationProcess.ShowFromNext += new System.EventHandler(this.wizardPage8_CreationProcess_ShowFromNext);
      // 
      // panel4
      // 
      this.panel4.Controls.Add(this.tableLayoutPanel11);
      resources.ApplyResources(this.panel4, "panel4");
      this.panel4.Name = "panel4";
      // 
      // tableLayoutPanel11
      // 
      resources.ApplyResources(this.tableLayoutPanel11, "tableLayoutPanel11");
      this.tableLayoutPanel11.Controls.Add(this.lblOverallProgress, 0, 0);
      this.tableLayoutPanel11.Controls.Add(this.lblTimeElapsed, 0, 4);
      this.tableLayoutPanel11.Controls.Add(this.pbOverallProgress, 0, 1);
      this.tableLayoutPanel11.Controls.Add(this.lblCurStepProgress, 0, 2);
      this.tableLayoutPanel11.Controls.Add(this.pbCurStepProgress, 0, 3);
      this.tableLayoutPanel11.Name = "tableLayoutPanel11";
      // 
      // lblOverallProgress
      // 
      resources.ApplyResources(this.lblOverallProgress, "lblOverallProgress");
      this.lblOverallProgress.Name = "lblOverallProgress";
      // 
      // lblTimeElapsed
      // 
      resources.ApplyResources(this.lblTimeElapsed, "lblTimeElapsed");
      this.lblTimeElapsed.Name = "lblTimeElapsed";
      // 
      // pbOverallProgress
      // 
      resources.ApplyResources(this.pbOverallProgress, "pbOverallProgress");
      this.pbOverallProgress.Maximum = 8;
      this.pbOverallProgress.Name = "pbOverallProgress";
      this.pbOverallProgress.Step = 1;
      // 
      // lblCurStepProgress
      // 
      resources.ApplyResources(this.lblCurStepProgress, "lblCurStepProgress");
      this.lblCurStepProgress.Name = "lblCurStepProgress";
      // 
      // pbCurStepProgress
      // 
      resources.ApplyResources(this.pbCurStepProgress, "pbCurStepProgress");
      this.pbCurStepProgress.Name = "pbCurStepProgress";
      this.pbCurStepProgress.Step = 1;
      this.pbCurStepProgress.Value = 100;
      // 
      // header9
      // 
      resources.ApplyResources(this.header9, "header9");
      this.header9.BackColor = System.Drawing.SystemColors.Control;
      this.header9.CausesValidation = false;
      this.header9.Description = "Description";
      this.header9.Image = ((System.Drawing.Image)(resources.GetObject("header9.Image")));
      this.header9.Name = "header9";
      this.header9.TabStop = false;
      this.header9.Title = "Title";
      // 
      // wizardPage7_RasterDataset
      // 
      this.wizardPage7_RasterDataset.Controls.Add(this.panel3);
      this.wizardPage7_RasterDataset.Controls.Add(this.header8);
      resources.ApplyResources(this.wizardPage7_RasterDataset, "wizardPage7_RasterDataset");
      this.wizardPage7_RasterDataset.IsFinishPage = false;
      this.wizardPage7_RasterDataset.Name = "wizardPage7_RasterDataset";
      this.wizardPage7_RasterDataset.CloseFromNext += new ESRI.Solutions.AdvancedLRS.UI.Wizard.PageEventHandler(this.wizardPage7_RasterDataset_CloseFromNext);
      // 
      // panel3
      // 
      this.panel3.Controls.Add(this.tableLayoutPanel10);
      resources.ApplyResources(this.panel3, "panel3");
      this.panel3.Name = "panel3";
      // 
      // tableLayoutPanel10
      // 
      resources.ApplyResources(this.tableLayoutPanel10, "tableLayoutPanel10");
      this.tableLayoutPanel10.Controls.Add(this.txtCenterlineZUnits, 0, 6);
      this.tableLayoutPanel10.Controls.Add(this.chkUseRaster, 0, 0);
      this.tableLayoutPanel10.Controls.Add(this.lblRasterDataset, 0, 1);
      this.tableLayoutPanel10.Controls.Add(this.lblCenterlineZUnits, 0, 5);
      this.tableLayoutPanel10.Controls.Add(this.txtRasterDataset, 0, 2);
      this.tableLayoutPanel10.Controls.Add(this.txtZFactor, 0, 4);
      this.tableLayoutPanel10.Controls.Add(this.btnRasterDataset, 1, 2);
      this.tableLayoutPanel10.Controls.Add(this.lblZFactor, 0, 3);
      this.tableLayoutPanel10.Name = "tableLayoutPanel10";
      // 
      // txtCenterlineZUnits
      // 
      resources.ApplyResources(this.txtCenterlineZUnits, "txtCenterlineZUnits");
      this.txtCenterlineZUnits.Name = "txtCenterlineZUnits";
      // 
      // chkUseRaster
      // 
      resources.ApplyResources(this.chkUseRaster, "chkUseRaster");
      this.tableLayoutPanel10.SetColumnSpan(this.chkUseRaster, 2);
      this.chkUseRaster.Name = "chkUseRaster";
      this.chkUseRaster.UseVisualStyleBackColor = true;
      this.chkUseRaster.CheckedChanged += new System.EventHandler(this.chkUseRaster_CheckedChanged);
      // 
      // lblRasterDataset
      // 
      resources.ApplyResources(this.lblRasterDataset, "lblRasterDataset");
      this.lblRasterDataset.Name = "lblRasterDataset";
      // 
      // lblCenterlineZUnits
      // 
      resources.ApplyResources(this.lblCenterlineZUnits, "lblCenterlineZUnits");
      this.lblCenterlineZUnits.Name = "lblCenterlineZUnits";
      // 
      // txtRasterDataset
      // 
      resources.ApplyResources(this.txtRasterDataset, "txtRasterDataset");
      this.txtRasterDataset.Name = "txtRasterDataset";
      // 
      // txtZFactor
      // 
      resources.ApplyResources(this.txtZFactor, "txtZFactor");
      this.txtZFactor.Name = "txtZFactor";
      // 
      // lblZFactor
      // 
      resources.ApplyResources(this.lblZFactor, "lblZFactor");
      this.lblZFactor.Name = "lblZFactor";
      // 
      // header8
      // 
      resources.ApplyResources(this.header8, "header8");
      this.header8.BackColor = System.Drawing.SystemColors.Control;
      this.header8.CausesValidation = false;
      this.header8.Description = "Description";
      this.header8.Image = ((System.Drawing.Image)(resources.GetObject("header8.Image")));
      this.header8.Name = "header8";
      this.header8.TabStop = false;
      this.header8.Title = "Title";
      // 
      // wizardPage6_LockingAndNotifications
      // 
      this.wizardPage6_LockingAndNotifications.Controls.Add(this.tableLayoutPanel8);
      this.wizardPage6_LockingAndNotifications.Controls.Add(this.header7);
      resources.ApplyResources(this.wizardPage6_LockingAndNotifications, "wizardPage6_LockingAndNotifications");
      this.wizardPage6_LockingAndNotifications.IsFinishPage = false;
      this.wizardPage6_LockingAndNotifications.Name = "wizardPage6_LockingAndNotifications";
      this.wizardPage6_LockingAndNotifications.CloseFromNext += new ESRI.Solutions.AdvancedLRS.UI.Wizard.PageEventHandler(this.wizardPage6_LockingAndNotifications_CloseFromNext);
      this.wizardPage6_LockingAndNotifications.ShowFromBack += new System.EventHandler(this.wizardPage6_LockingAndNotifications_ShowFromBack);
      this.wizardPage6_LockingAndNotifications.ShowFromNext += new System.EventHandler(this.wizardPage6_LockingAndNotifications_ShowFromNext);
      // 
      // tableLayoutPanel8
      // 
      resources.ApplyResources(this.tableLayoutPanel8, "tableLayoutPanel8");
      this.tableLayoutPanel8.Controls.Add(this.tableLayoutPanel7, 0, 0);
      this.tableLayoutPanel8.Controls.Add(this.gbEmailNotifications, 0, 1);
      this.tableLayoutPanel8.Name = "tableLayoutPanel8";
      // 
      // tableLayoutPanel7
      // 
      resources.ApplyResources(this.tableLayoutPanel7, "tableLayoutPanel7");
      this.tableLayoutPanel7.Controls.Add(this.chkEnableConflictPrevention, 0, 0);
      this.tableLayoutPanel7.Controls.Add(this.chkAllowLockTransfer, 0, 3);
      this.tableLayoutPanel7.Controls.Add(this.lblMasterVersion, 0, 1);
      this.tableLayoutPanel7.Controls.Add(this.cboMasterVersion, 0, 2);
      this.tableLayoutPanel7.Name = "tableLayoutPanel7";
      // 
      // chkEnableConflictPrevention
      // 
      resources.ApplyResources(this.chkEnableConflictPrevention, "chkEnableConflictPrevention");
      this.chkEnableConflictPrevention.Name = "chkEnableConflictPrevention";
      this.chkEnableConflictPrevention.UseVisualStyleBackColor = true;
      this.chkEnableConflictPrevention.CheckedChanged += new System.EventHandler(this.chkEnableConflictPrevention_CheckedChanged);
      // 
      // chkAllowLockTransfer
      // 
      resources.ApplyResources(this.chkAllowLockTransfer, "chkAllowLockTransfer");
      this.chkAllowLockTransfer.Name = "chkAllowLockTransfer";
      this.chkAllowLockTransfer.UseVisualStyleBackColor = true;
      // 
      // lblMasterVersion
      // 
      resources.ApplyResources(this.lblMasterVersion, "lblMasterVersion");
      this.lblMasterVersion.Name = "lblMasterVersion";
      // 
      // cboMasterVersion
      // 
      resources.ApplyResources(this.cboMasterVersion, "cboMasterVersion");
      this.cboMasterVersion.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.cboMasterVersion.FormattingEnabled = true;
      this.cboMasterVersion.Name = "cboMasterVersion";
      this.cboMasterVersion.SelectedIndexChanged += new System.EventHandler(this.cbMasterVersion_SelectedIndexChanged);
      // 
      // gbEmailNotifications
      // 
      resources.ApplyResources(this.gbEmailNotifications, "gbEmailNotifications");
      this.gbEmailNotifications.Controls.Add(this.tableLayoutPanel9);
      this.gbEmailNotifications.Name = "gbEmailNotifications";
      this.gbEmailNotifications.TabStop = false;
      // 
      // tableLayoutPanel9
      // 
      resources.ApplyResources(this.tableLayoutPanel9, "tableLayoutPanel9");
      this.tableLayoutPanel9.Controls.Add(this.lblSMTPServer, 0, 0);
      this.tableLayoutPanel9.Controls.Add(this.txtSMTPServer, 0, 1);
      this.tableLayoutPanel9.Controls.Add(this.txtEmailMessage, 0, 7);
      this.tableLayoutPanel9.Controls.Add(this.lblEmailAddress, 0, 2);
      this.tableLayoutPanel9.Controls.Add(this.lblEmailText, 0, 6);
      this.tableLayoutPanel9.Controls.Add(this.txtEmailHeader, 0, 5);
      this.tableLayoutPanel9.Controls.Add(this.txtEmailId, 0, 3);
      this.tableLayoutPanel9.Controls.Add(this.lblEmailHeader, 0, 4);
      this.tableLayoutPanel9.Name = "tableLayoutPanel9";
      // 
      // lblSMTPServer
      // 
      resources.ApplyResources(this.lblSMTPServer, "lblSMTPServer");
      this.lblSMTPServer.Name = "lblSMTPServer";
      // 
      // txtSMTPServer
      // 
      resources.ApplyResources(this.txtSMTPServer, "txtSMTPServer");
      this.txtSMTPServer.Name = "txtSMTPServer";
      // 
      // txtEmailMessage
      // 
      resources.ApplyResources(this.txtEmailMessage, "txtEmailMessage");
      this.txtEmailMessage.Name = "txtEmailMessage";
      this.txtEmailMessage.TextChanged += new System.EventHandler(this.txtEmailMessage_TextChanged);
      // 
      // lblEmailAddress
      // 
      resources.ApplyResources(this.lblEmailAddress, "lblEmailAddress");
      this.lblEmailAddress.Name = "lblEmailAddress";
      // 
      // lblEmailText
      // 
      resources.ApplyResources(this.lblEmailText, "lblEmailText");
      this.lblEmailText.Name = "lblEmailText";
      // 
      // txtEmailHeader
      // 
      resources.ApplyResources(this.txtEmailHeader, "txtEmailHeader");
      this.txtEmailHeader.Name = "txtEmailHeader";
      // 
      // txtEmailId
      // 
      resources.ApplyResources(this.txtEmailId, "txtEmailId");
      this.txtEmailId.Name = "txtEmailId";
      // 
      // lblEmailHeader
      // 
      resources.ApplyResources(this.lblEmailHeader, "lblEmailHeader");
      this.lblEmailHeader.Name = "lblEmailHeader";
      // 
      // header7
      // 
      resources.ApplyResources(this.header7, "header7");
      this.header7.BackColor = System.Drawing.SystemColors.Control;
      this.header7.CausesValidation = false;
      this.header7.Description = "Description";
      this.header7.Image = ((System.Drawing.Image)(resources.GetObject("header7.Image")));
      this.header7.Name = "header7";
      this.header7.TabStop = false;
      this.header7.Title = "Title";
      // 
      // wizardPage5_FieldMapping
      // 
      this.wizardPage5_FieldMapping.Controls.Add(this.tableLayoutPanel12);
      this.wizardPage5_FieldMapping.Controls.Add(this.header6);
      resources.ApplyResources(this.wizardPage5_FieldMapping, "wizardPage5_FieldMapping");
      this.wizardPage5_FieldMapping.IsFinishPage = false;
      this.wizardPage5_FieldMapping.Name = "wizardPage5_FieldMapping";
      this.wizardPage5_FieldMapping.CloseFromNext += new ESRI.Solutions.AdvancedLRS.UI.Wizard.PageEventHandler(this.wizardPage5_FieldMapping_CloseFromNext);
      this.wizardPage5_FieldMapping.ShowFromBack += new System.EventHandler(this.wizardPage5_FieldMapping_ShowFromBack);
      this.wizardPage5_FieldMapping.ShowFromNext += new System.EventHandler(this.wizardPage5_FieldMapping_ShowFromNext);
      // 
      // tableLayoutPanel12
      // 
      resources.ApplyResources(this.tableLayoutPanel12, "tableLayoutPanel12");
      this.tableLayoutPanel12.Controls.Add(this.cboMappedTable, 0, 1);
      this.tableLayoutPanel12.Controls.Add(this.lblTableOrLayer, 0, 0);
      this.tableLayoutPanel12.Controls.Add(this.dgvFieldsToMap, 0, 2);
      this.tableLayoutPanel12.Name = "tableLayoutPanel12";
      // 
      // cboMappedTable
      // 
      resources.ApplyResources(this.cboMappedTable, "cboMappedTable");
      this.cboMappedTable.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.cboMappedTable.FormattingEnabled = true;
      this.cboMappedTable.Name = "cboMappedTable";
      this.cboMappedTable.SelectedIndexChanged += new System.EventHandler(this.cboMappedTable_SelectedIndexChanged);
      // 
      // lblTableOrLayer
      // 
      resources.ApplyResources(this.lblTableOrLayer, "lblTableOrLayer");
      this.lblTableOrLayer.Name = "lblTableOrLayer";
      // 
      // dgvFieldsToMap
      // 
      this.dgvFieldsToMap.AllowUserToAddRows = false;
      this.dgvFieldsToMap.AllowUserToDeleteRows = false;
      this.dgvFieldsToMap.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
      this.dgvFieldsToMap.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
      this.dgvFieldsToMap.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.columnFieldName,
            this.columnMapTo,
            this.columnDescription});
      resources.ApplyResources(this.dgvFieldsToMap, "dgvFieldsToMap");
      this.dgvFieldsToMap.Name = "dgvFieldsToMap";
      this.dgvFieldsToMap.CellLeave += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgvFieldsToMap_CellLeave);
      // 
      // columnFieldName
      // 
      resources.ApplyResources(this.columnFieldName, "columnFieldName");
      this.columnFieldName.Name = "columnFieldName";
      this.columnFieldName.ReadOnly = true;
      // 
      // columnMapTo
      // 
      resources.ApplyResources(this.columnMapTo, "columnMapTo");
      this.columnMapTo.Name = "columnMapTo";
      this.columnMapTo.Resizable = System.Windows.Forms.DataGridViewTriState.True;
      this.columnMapTo.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
      // 
      // columnDescription
      // 
      resources.ApplyResources(this.columnDescription, "columnDescription");
      this.columnDescription.Name = "columnDescription";
      this.columnDescription.ReadOnly = true;
      // 
      // header6
      // 
      resources.ApplyResources(this.header6, "header6");
      this.header6.BackColor = System.Drawing.SystemColors.Control;
      this.header6.CausesValidation = false;
      this.header6.Description = "Description";
      this.header6.Image = ((System.Drawing.Image)(resources.GetObject("header6.Image")));
      this.header6.Name = "header6";
      this.header6.TabStop = false;
      this.header6.Title = "Title";
      // 
      // wizardPage4_Schema
      // 
      this.wizardPage4_Schema.Controls.Add(this.tableLayoutPanel3);
      this.wizardPage4_Schema.Controls.Add(this.header4);
      resources.ApplyResources(this.wizardPage4_Schema, "wizardPage4_Schema");
      this.wizardPage4_Schema.IsFinishPage = false;
      this.wizardPage4_Schema.Name = "wizardPage4_Schema";
      this.wizardPage4_Schema.CloseFromBack += new ESRI.Solutions.AdvancedLRS.UI.Wizard.PageEventHandler(this.wizardPage4_Schema_CloseFromBack);
      this.wizardPage4_Schema.CloseFromNext += new ESRI.Solutions.AdvancedLRS.UI.Wizard.PageEventHandler(this.wizardPage4_Schema_CloseFromNext);
      this.wizardPage4_Schema.ShowFromBack += new System.EventHandler(this.wizardPage4_Schema_ShowFromBack);
      this.wizardPage4_Schema.ShowFromNext += new System.EventHandler(this.wizardPage4_Schema_ShowFromNext);
      // 
      // tableLayoutPanel3
      // 
      resources.ApplyResources(this.tableLayoutPanel3, "tableLayoutPanel3");
      this.tableLayoutPanel3.Controls.Add(this.gbxRouteTableProperties, 0, 1);
      this.tableLayoutPanel3.Controls.Add(this.gbxGeodatabaseGeometry, 0, 0);
      this.tableLayoutPanel3.Name = "tableLayoutPanel3";
      // 
      // gbxRouteTableProperties
      // 
      resources.ApplyResources(this.gbxRouteTableProperties, "gbxRouteTableProperties");
      this.gbxRouteTableProperties.Controls.Add(this.tableLayoutPanel5);
      this.gbxRouteTableProperties.Name = "gbxRouteTableProperties";
      this.gbxRouteTableProperties.TabStop = false;
      // 
      // tableLayoutPanel5
      // 
      resources.ApplyResources(this.tableLayoutPanel5, "tableLayoutPanel5");
      this.tableLayoutPanel5.Controls.Add(this.lblRelationshipTable, 0, 0);
      this.tableLayoutPanel5.Controls.Add(this.cboCenterlineSequenceTable, 0, 1);
      this.tableLayoutPanel5.Name = "tableLayoutPanel5";
      // 
      // lblRelationshipTable
      // 
      resources.ApplyResources(this.lblRelationshipTable, "lblRelationshipTable");
      this.lblRelationshipTable.Name = "lblRelationshipTable";
      // 
      // cboCenterlineSequenceTable
      // 
      resources.ApplyResources(this.cboCenterlineSequenceTable, "cboCenterlineSequenceTable");
      this.cboCenterlineSequenceTable.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.cboCenterlineSequenceTable.FormattingEnabled = true;
      this.cboCenterlineSequenceTable.Name = "cboCenterlineSequenceTable";
      // 
      // gbxGeodatabaseGeometry
      // 
      resources.ApplyResources(this.gbxGeodatabaseGeometry, "gbxGeodatabaseGeometry");
      this.gbxGeodatabaseGeometry.Controls.Add(this.tableLayoutPanel4);
      this.gbxGeodatabaseGeometry.Name = "gbxGeodatabaseGeometry";
      this.gbxGeodatabaseGeometry.TabStop = false;
      // 
      // tableLayoutPanel4
      // 
      resources.ApplyResources(this.tableLayoutPanel4, "tableLayoutPanel4");
      this.tableLayoutPanel4.Controls.Add(this.lblCenterlineFeatureclass, 0, 0);
      this.tableLayoutPanel4.Controls.Add(this.cboRedlineFeatureClass, 0, 5);
      this.tableLayoutPanel4.Controls.Add(this.cboCenterlineFeatureClass, 0, 1);
      this.tableLayoutPanel4.Controls.Add(this.lblRedlineFeatureClass, 0, 4);
      this.tableLayoutPanel4.Controls.Add(this.lblCalibrationPointFC, 0, 2);
      this.tableLayoutPanel4.Controls.Add(this.cboCalibrationPointFeatureClass, 0, 3);
      this.tableLayoutPanel4.Name = "tableLayoutPanel4";
      // 
      // lblCenterlineFeatureclass
      // 
      resources.ApplyResources(this.lblCenterlineFeatureclass, "lblCenterlineFeatureclass");
      this.lblCenterlineFeatureclass.Name = "lblCenterlineFeatureclass";
      // 
      // cboRedlineFeatureClass
      // 
      resources.ApplyResources(this.cboRedlineFeatureClass, "cboRedlineFeatureClass");
      this.cboRedlineFeatureClass.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.cboRedlineFeatureClass.FormattingEnabled = true;
      this.cboRedlineFeatureClass.Name = "cboRedlineFeatureClass";
      // 
      // cboCenterlineFeatureClass
      // 
      resources.ApplyResources(this.cboCenterlineFeatureClass, "cboCenterlineFeatureClass");
      this.cboCenterlineFeatureClass.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.cboCenterlineFeatureClass.FormattingEnabled = true;
      this.cboCenterlineFeatureClass.Name = "cboCenterlineFeatureClass";
      // 
      // lblRedlineFeatureClass
      // 
      resources.ApplyResources(this.lblRedlineFeatureClass, "lblRedlineFeatureClass");
      this.lblRedlineFeatureClass.Name = "lblRedlineFeatureClass";
      // 
      // lblCalibrationPointFC
      // 
      resources.ApplyResources(this.lblCalibrationPointFC, "lblCalibrationPointFC");
      this.lblCalibrationPointFC.Name = "lblCalibrationPointFC";
      // 
      // cboCalibrationPointFeatureClass
      // 
      resources.ApplyResources(this.cboCalibrationPointFeatureClass, "cboCalibrationPointFeatureClass");
      this.cboCalibrationPointFeatureClass.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.cboCalibrationPointFeatureClass.FormattingEnabled = true;
      this.cboCalibrationPointFeatureClass.Name = "cboCalibrationPointFeatureClass";
      // 
      // header4
      // 
      resources.ApplyResources(this.header4, "header4");
      this.header4.BackColor = System.Drawing.SystemColors.Control;
      this.header4.CausesValidation = false;
      this.header4.Description = "Description";
      this.header4.Image = ((System.Drawing.Image)(resources.GetObject("header4.Image")));
      this.header4.Name = "header4";
      this.header4.TabStop = false;
      this.header4.Title = "Title";
      // 
      // wizardPage3_MinimalSchema
      // 
      this.wizardPage3_MinimalSchema.Controls.Add(this.tableLayoutPanel13);
      this.wizardPage3_MinimalSchema.Controls.Add(this.header3);
      resources.ApplyResources(this.wizardPage3_MinimalSchema, "wizardPage3_MinimalSchema");
      this.wizardPage3_MinimalSchema.IsFinishPage = false;
      this.wizardPage3_MinimalSchema.Name = "wizardPage3_MinimalSchema";
      this.wizardPage3_MinimalSchema.CloseFromNext += new ESRI.Solutions.AdvancedLRS.UI.Wizard.PageEventHandler(this.wizardPage3_MinimalSchema_CloseFromNext);
      this.wizardPage3_MinimalSchema.ShowFromBack += new System.EventHandler(this.wizardPage3_MinimalSchema_ShowFromBack);
      this.wizardPage3_MinimalSchema.ShowFromNext += new System.EventHandler(this.wizardPage3_MinimalSchema_ShowFromNext);
      // 
      // tableLayoutPanel13
      // 
      resources.ApplyResources(this.tableLayoutPanel13, "tableLayoutPanel13");
      this.tableLayoutPanel13.Controls.Add(this.grpMinimalSchema, 0, 0);
      this.tableLayoutPanel13.Controls.Add(this.tableLayoutPanel14, 0, 1);
      this.tableLayoutPanel13.Name = "tableLayoutPanel13";
      // 
      // grpMinimalSchema
      // 
      resources.ApplyResources(this.grpMinimalSchema, "grpMinimalSchema");
      this.grpMinimalSchema.Controls.Add(this.tableLayoutPanel2);
      this.grpMinimalSchema.Name = "grpMinimalSchema";
      this.grpMinimalSchema.TabStop = false;
      // 
      // tableLayoutPanel2
      // 
      resources.ApplyResources(this.tableLayoutPanel2, "tableLayoutPanel2");
      this.tableLayoutPanel2.Controls.Add(this.lblCenterlineFeatureClass2, 0, 0);
      this.tableLayoutPanel2.Controls.Add(this.txtCenterlineFeatureClass, 0, 1);
      this.tableLayoutPanel2.Controls.Add(this.lblCalibrationPointFC2, 0, 2);
      this.tableLayoutPanel2.Controls.Add(this.txtCalibrationPointFC, 0, 3);
      this.tableLayoutPanel2.Controls.Add(this.lblRedlineFeatureClass2, 0, 4);
      this.tableLayoutPanel2.Controls.Add(this.txtRedlineFeatureClass, 0, 5);
      this.tableLayoutPanel2.Controls.Add(this.lblCenterlineSequenceTable2, 0, 6);
      this.tableLayoutPanel2.Controls.Add(this.txtCenterlineSequenceTable, 0, 7);
      this.tableLayoutPanel2.Name = "tableLayoutPanel2";
      // 
      // lblCenterlineFeatureClass2
      // 
      resources.ApplyResources(this.lblCenterlineFeatureClass2, "lblCenterlineFeatureClass2");
      this.lblCenterlineFeatureClass2.Name = "lblCenterlineFeatureClass2";
      // 
      // txtCenterlineFeatureClass
      // 
      resources.ApplyResources(this.txtCenterlineFeatureClass, "txtCenterlineFeatureClass");
      this.txtCenterlineFeatureClass.Name = "txtCenterlineFeatureClass";
      this.txtCenterlineFeatureClass.TextChanged += new System.EventHandler(this.txtCenterlineFeatureClass_TextChanged);
      // 
      // lblCalibrationPointFC2
      // 
      resources.ApplyResources(this.lblCalibrationPointFC2, "lblCalibrationPointFC2");
      this.lblCalibrationPointFC2.Name = "lblCalibrationPointFC2";
      // 
      // txtCalibrationPointFC
      // 
      resources.ApplyResources(this.txtCalibrationPointFC, "txtCalibrationPointFC");
      this.txtCalibrationPointFC.Name = "txtCalibrationPointFC";
      this.txtCalibrationPointFC.TextChanged += new System.EventHandler(this.txtCalibrationPointFC_TextChanged);
      // 
      // lblRedlineFeatureClass2
      // 
      resources.ApplyResources(this.lblRedlineFeatureClass2, "lblRedlineFeatureClass2");
      this.lblRedlineFeatureClass2.Name = "lblRedlineFeatureClass2";
      // 
      // txtRedlineFeatureClass
      // 
      resources.ApplyResources(this.txtRedlineFeatureClass, "txtRedlineFeatureClass");
      this.txtRedlineFeatureClass.Name = "txtRedlineFeatureClass";
      this.txtRedlineFeatureClass.TextChanged += new System.EventHandler(this.txtRedlineFeatureClass_TextChanged);
      // 
      // lblCenterlineSequenceTable2
      // 
      resources.ApplyResources(this.lblCenterlineSequenceTable2, "lblCenterlineSequenceTable2");
      this.lblCenterlineSequenceTable2.Name = "lblCenterlineSequenceTable2";
      // 
      // txtCenterlineSequenceTable
      // 
      resources.ApplyResources(this.txtCenterlineSequenceTable, "txtCenterlineSequenceTable");
      this.txtCenterlineSequenceTable.Name = "txtCenterlineSequenceTable";
      this.txtCenterlineSequenceTable.TextChanged += new System.EventHandler(this.txtCenterlineSequenceTable_TextChanged);
      // 
      // tableLayoutPanel14
      // 
      resources.ApplyResources(this.tableLayoutPanel14, "tableLayoutPanel14");
      this.tableLayoutPanel14.Controls.Add(this.lblXYTolerance, 0, 0);
      this.tableLayoutPanel14.Controls.Add(this.txtXYTolerance, 0, 1);
      this.tableLayoutPanel14.Controls.Add(this.btnSelectSpatialReference, 1, 5);
      this.tableLayoutPanel14.Controls.Add(this.btnImportFcProperties, 1, 1);
      this.tableLayoutPanel14.Controls.Add(this.txtSpatialReference, 0, 5);
      this.tableLayoutPanel14.Controls.Add(this.txtZTolerance, 0, 3);
      this.tableLayoutPanel14.Controls.Add(this.lblZTolerance, 0, 2);
      this.tableLayoutPanel14.Controls.Add(this.lblCoordReference, 0, 4);
      this.tableLayoutPanel14.Name = "tableLayoutPanel14";
      this.tableLayoutPanel14.TabStop = true;
      // 
      // lblXYTolerance
      // 
      resources.ApplyResources(this.lblXYTolerance, "lblXYTolerance");
      this.lblXYTolerance.Name = "lblXYTolerance";
      // 
      // txtXYTolerance
      // 
      resources.ApplyResources(this.txtXYTolerance, "txtXYTolerance");
      this.txtXYTolerance.Name = "txtXYTolerance";
      // 
      // txtSpatialReference
      // 
      resources.ApplyResources(this.txtSpatialReference, "txtSpatialReference");
      this.txtSpatialReference.Name = "txtSpatialReference";
      // 
      // txtZTolerance
      // 
      resources.ApplyResources(this.txtZTolerance, "txtZTolerance");
      this.txtZTolerance.Name = "txtZTolerance";
      // 
      // lblZTolerance
      // 
      resources.ApplyResources(this.lblZTolerance, "lblZTolerance");
      this.lblZTolerance.Name = "lblZTolerance";
      // 
      // lblCoordReference
      // 
      resources.ApplyResources(this.lblCoordReference, "lblCoordReference");
      this.lblCoordReference.Name = "lblCoordReference";
      // 
      // header3
      // 
      resources.ApplyResources(this.header3, "header3");
      this.header3.BackColor = System.Drawing.SystemColors.Control;
      this.header3.CausesValidation = false;
      this.header3.Description = "Description";
      this.header3.Image = ((System.Drawing.Image)(resources.GetObject("header3.Image")));
      this.header3.Name = "header3";
      this.header3.TabStop = false;
      this.header3.Title = "Title";
      // 
      // wizardPage2_GeneralProperties
      // 
      this.wizardPage2_GeneralProperties.Controls.Add(this.tableLayoutPanel15);
      this.wizardPage2_GeneralProperties.Controls.Add(this.header2);
      resources.ApplyResources(this.wizardPage2_GeneralProperties, "wizardPage2_GeneralProperties");
      this.wizardPage2_GeneralProperties.IsFinishPage = false;
      this.wizardPage2_GeneralProperties.Name = "wizardPage2_GeneralProperties";
      this.wizardPage2_GeneralProperties.CloseFromNext += new ESRI.Solutions.AdvancedLRS.UI.Wizard.PageEventHandler(this.wizardPage2_GeneralProperties_CloseFromNext);
      this.wizardPage2_GeneralProperties.ShowFromBack += new System.EventHandler(this.wizardPage2_GeneralProperties_ShowFromBack);
      this.wizardPage2_GeneralProperties.ShowFromNext += new System.EventHandler(this.wizardPage2_GeneralProperties_ShowFromNext);
      // 
      // tableLayoutPanel15
      // 
      resources.ApplyResources(this.tableLayoutPanel15, "tableLayoutPanel15");
      this.tableLayoutPanel15.Controls.Add(this.grpGeneralProperties, 0, 0);
      this.tableLayoutPanel15.Name = "tableLayoutPanel15";
      // 
      // grpGeneralProperties
      // 
      resources.ApplyResources(this.grpGeneralProperties, "grpGeneralProperties");
      this.grpGeneralProperties.Controls.Add(this.tableLayoutPanel1);
      this.grpGeneralProperties.Name = "grpGeneralProperties";
      this.grpGeneralProperties.TabStop = false;
      // 
      // tableLayoutPanel1
      // 
      resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
      this.tableLayoutPanel1.Controls.Add(this.lblName, 0, 0);
      this.tableLayoutPanel1.Controls.Add(this.txtName, 0, 1);
      this.tableLayoutPanel1.Controls.Add(this.chkCreateMinimalSchema, 0, 5);
      this.tableLayoutPanel1.Controls.Add(this.lblType, 0, 4);
      this.tableLayoutPanel1.Controls.Add(this.txtDescription, 0, 3);
      this.tableLayoutPanel1.Controls.Add(this.lblDescription, 0, 2);
      this.tableLayoutPanel1.Name = "tableLayoutPanel1";
      // 
      // lblName
      // 
      resources.ApplyResources(this.lblName, "lblName");
      this.lblName.Name = "lblName";
      // 
      // txtName
      // 
      resources.ApplyResources(this.txtName, "txtName");
      this.txtName.Name = "txtName";
      // 
      // chkCreateMinimalSchema
      // 
      resources.ApplyResources(this.chkCreateMinimalSchema, "chkCreateMinimalSchema");
      this.chkCreateMinimalSchema.Name = "chkCreateMinimalSchema";
      this.chkCreateMinimalSchema.UseVisualStyleBackColor = true;
      // 
      // lblType
      // 
      resources.ApplyResources(this.lblType, "lblType");
      this.lblType.Name = "lblType";
      // 
      // txtDescription
      // 
      resources.ApplyResources(this.txtDescription, "txtDescription");
      this.txtDescription.Name = "txtDescription";
      // 
      // lblDescription
      // 
      resources.ApplyResources(this.lblDescription, "lblDescription");
      this.lblDescription.Name = "lblDescription";
      // 
      // header2
      // 
      resources.ApplyResources(this.header2, "header2");
      this.header2.BackColor = System.Drawing.SystemColors.Control;
      this.header2.CausesValidation = false;
      this.header2.Description = "Description";
      this.header2.Image = ((System.Drawing.Image)(resources.GetObject("header2.Image")));
      this.header2.Name = "header2";
      this.header2.TabStop = false;
      this.header2.Title = "Title";
      // 
      // wizardPage1_Welcome
      // 
      this.wizardPage1_Welcome.Controls.Add(this.infoPage1_Welcome);
      resources.ApplyResources(this.wizardPage1_Welcome, "wizardPage1_Welcome");
      this.wizardPage1_Welcome.IsFinishPage = false;
      this.wizardPage1_Welcome.Name = "wizardPage1_Welcome";
      // 
      // infoPage1_Welcome
      // 
      this.infoPage1_Welcome.BackColor = System.Drawing.Color.White;
      resources.ApplyResources(this.infoPage1_Welcome, "infoPage1_Welcome");
      this.infoPage1_Welcome.Image = ((System.Drawing.Image)(resources.GetObject("infoPage1_Welcome.Image")));
      this.infoPage1_Welcome.Name = "infoPage1_Welcome";
      this.infoPage1_Welcome.PageError = "Error message here...";
      this.infoPage1_Welcome.PageErrorVisible = false;
      this.infoPage1_Welcome.PageText = "This wizard enables you to...";
      this.infoPage1_Welcome.PageTitle = "Welcome to the / Completing the <Title> Wizard";
      this.infoPage1_Welcome.TabStop = false;
      // 
      // AlrsSetupForm
      // 
      resources.ApplyResources(this, "$this");
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.wizard1);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "AlrsSetupForm";
      this.ShowInTaskbar = false;
      this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.AlrsSetupForm_FormClosing);
      ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
      this.wizard1.ResumeLayout(false);
      this.wizard1.PerformLayout();
      this.wizardPage9_TheEnd.ResumeLayout(false);
      this.wizardPage8_CreationProcess.ResumeLayout(false);
      this.wizardPage8_CreationProcess.PerformLayout();
      this.panel4.ResumeLayout(false);
      this.panel4.PerformLayout();
      this.tableLayoutPanel11.ResumeLayout(false);
      this.tableLayoutPanel11.PerformLayout();
      this.wizardPage7_RasterDataset.ResumeLayout(false);
      this.wizardPage7_RasterDataset.PerformLayout();
      this.panel3.ResumeLayout(false);
      this.panel3.PerformLayout();
      this.tableLayoutPanel10.ResumeLayout(false);
      this.tableLayoutPanel10.PerformLayout();
      this.wizardPage6_LockingAndNotifications.ResumeLayout(false);
      this.wizardPage6_LockingAndNotifications.PerformLayout();
      this.tableLayoutPanel8.ResumeLayout(false);
      this.tableLayoutPanel8.PerformLayout();
      this.tableLayoutPanel7.ResumeLayout(false);
      this.tableLayoutPanel7.PerformLayout();
      this.gbEmailNotifications.ResumeLayout(false);
      this.gbEmailNotifications.PerformLayout();
      this.tableLayoutPanel9.ResumeLayout(false);
      this.tableLayoutPanel9.PerformLayout();
      this.wizardPage5_FieldMapping.ResumeLayout(false);
      this.wizardPage5_FieldMapping.PerformLayout();
      this.tableLayoutPanel12.ResumeLayout(false);
      this.tableLayoutPanel12.PerformLayout();
      ((System.ComponentModel.ISupportInitialize)(this.dgvFieldsToMap)).EndInit();
      this.wizardPage4_Schema.ResumeLayout(false);
      this.wizardPage4_Schema.PerformLayout();
      this.tableLayoutPanel3.ResumeLayout(false);
      this.tableLayoutPanel3.PerformLayout();
      this.gbxRouteTableProperties.ResumeLayout(false);
      this.gbxRouteTableProperties.PerformLayout();
      this.tableLayoutPanel5.ResumeLayout(false);
      this.tableLayoutPanel5.PerformLayout();
      this.gbxGeodatabaseGeometry.ResumeLayout(false);
      this.gbxGeodatabaseGeometry.PerformLayout();
      this.tableLayoutPanel4.ResumeLayout(false);
      this.tableLayoutPanel4.PerformLayout();
      this.wizardPage3_MinimalSchema.ResumeLayout(false);
      this.wizardPage3_MinimalSchema.PerformLayout();
      this.tableLayoutPanel13.ResumeLayout(false);
      this.tableLayoutPanel13.PerformLayout();
      this.grpMinimalSchema.ResumeLayout(false);
      this.grpMinimalSchema.PerformLayout();
      this.tableLayoutPanel2.ResumeLayout(false);
      this.tableLayoutPanel2.PerformLayout();
      this.tableLayoutPanel14.ResumeLayout(false);
      this.tableLayoutPanel14.PerformLayout();
      this.wizardPage2_GeneralProperties.ResumeLayout(false);
      this.wizardPage2_GeneralProperties.PerformLayout();
      this.tableLayoutPanel15.ResumeLayout(false);
      this.tableLayoutPanel15.PerformLayout();
      this.grpGeneralProperties.ResumeLayout(false);
      this.grpGeneralProperties.PerformLayout();
      this.tableLayoutPanel1.ResumeLayout(false);
      this.tableLayoutPanel1.PerformLayout();
      this.wizardPage1_Welcome.ResumeLayout(false);
      this.ResumeLayout(false);
    }

    #endregion

    private ESRI.Solutions.AdvancedLRS.UI.Wizard.Wizard wizard1;
    private ESRI.Solutions.AdvancedLRS.UI.Wizard.WizardPage wizardPage9_TheEnd;
    private ESRI.Solutions.AdvancedLRS.UI.Wizard.WizardPage wizardPage2_GeneralProperties;
    private ESRI.Solutions.AdvancedLRS.UI.Wizard.WizardPage wizardPage1_Welcome;
    private ESRI.Solutions.AdvancedLRS.UI.Wizard.InfoContainer infoPage1_Welcome;
    private ESRI.Solutions.AdvancedLRS.UI.Wizard.InfoContainer infoPage10;
    private ESRI.Solutions.AdvancedLRS.UI.Wizard.Header header2;
    private ESRI.Solutions.AdvancedLRS.UI.Wizard.WizardPage wizardPage4_Schema;
    private ESRI.Solutions.AdvancedLRS.UI.Wizard.Header header4;
    private System.Windows.Forms.GroupBox gbxRouteTableProperties;
    private System.Windows.Forms.GroupBox gbxGeodatabaseGeometry;
    private System.Windows.Forms.ComboBox cboRedlineFeatureClass;
    private System.Windows.Forms.Label lblRedlineFeatureClass;
    private System.Windows.Forms.ComboBox cboCalibrationPointFeatureClass;
    private System.Windows.Forms.Label lblCalibrationPointFC;
    private System.Windows.Forms.ComboBox cboCenterlineFeatureClass;
    private System.Windows.Forms.Label lblCenterlineFeatureclass;
    private ESRI.Solutions.AdvancedLRS.UI.Wizard.WizardPage wizardPage5_FieldMapping;
    private ESRI.Solutions.AdvancedLRS.UI.Wizard.Header header6;
    private System.Windows.Forms.DataGridView dgvFieldsToMap;
    private System.Windows.Forms.ComboBox cboMappedTable;
    private System.Windows.Forms.Label lblTableOrLayer;
    private ESRI.Solutions.AdvancedLRS.UI.Wizard.WizardPage wizardPage8_CreationProcess;
    private ESRI.Solutions.AdvancedLRS.UI.Wizard.Header header9;
    private System.Windows.Forms.ProgressBar pbCurStepProgress;
    private System.Windows.Forms.Label lblCurStepProgress;
    private System.Windows.Forms.ProgressBar pbOverallProgress;
    private System.Windows.Forms.Label lblOverallProgress;
    private System.Windows.Forms.Label lblTimeElapsed;
    private System.Windows.Forms.ComboBox cboCenterlineSequenceTable;
    private System.Windows.Forms.Label lblRelationshipTable;
    private ESRI.Solutions.AdvancedLRS.UI.Wizard.WizardPage wizardPage3_MinimalSchema;
    private ESRI.Solutions.AdvancedLRS.UI.Wizard.Header header3;
    private System.Windows.Forms.GroupBox grpMinimalSchema;
    private System.Windows.Forms.Label lblRedlineFeatureClass2;
    private System.Windows.Forms.Label lblCalibrationPointFC2;
    private System.Windows.Forms.Label lblCenterlineFeatureClass2;
    private System.Windows.Forms.Button btnSelectSpatialReference;
    private System.Windows.Forms.TextBox txtSpatialReference;
    private System.Windows.Forms.Label lblCoordReference;
    private System.Windows.Forms.TextBox txtCenterlineFeatureClass;
    private System.Windows.Forms.TextBox txtRedlineFeatureClass;
    private System.Windows.Forms.TextBox txtCalibrationPointFC;
    private System.Windows.Forms.TextBox txtCenterlineSequenceTable;
    private System.Windows.Forms.Label lblCenterlineSequenceTable2;
    private System.Windows.Forms.ErrorProvider errorProvider;
    private System.Windows.Forms.TextBox txtZTolerance;
    private System.Windows.Forms.TextBox txtXYTolerance;
    private System.Windows.Forms.Label lblZTolerance;
    private System.Windows.Forms.Label lblXYTolerance;
    private System.Windows.Forms.Button btnImportFcProperties;
    private System.Windows.Forms.ToolTip toolTip;
    private ESRI.Solutions.AdvancedLRS.UI.Wizard.WizardPage wizardPage6_LockingAndNotifications;
    private ESRI.Solutions.AdvancedLRS.UI.Wizard.Header header7;
    private System.Windows.Forms.Label lblEmailHeader;
    private System.Windows.Forms.Label lblMasterVersion;
    private System.Windows.Forms.Label lblSMTPServer;
    private System.Windows.Forms.TextBox txtEmailMessage;
    private System.Windows.Forms.TextBox txtEmailHeader;
    private System.Windows.Forms.TextBox txtEmailId;
    private System.Windows.Forms.TextBox txtSMTPServer;
    private System.Windows.Forms.ComboBox cboMasterVersion;
    private System.Windows.Forms.Label lblEmailAddress;
    private System.Windows.Forms.Label lblEmailText;
    private System.Windows.Forms.GroupBox gbEmailNotifications;
    private System.Windows.Forms.CheckBox chkEnableConflictPrevention;
    private System.Windows.Forms.CheckBox chkAllowLockTransfer;
    private ESRI.Solutions.AdvancedLRS.UI.Wizard.WizardPage wizardPage7_RasterDataset;
    private ESRI.Solutions.AdvancedLRS.UI.Wizard.Header header8;
    private System.Windows.Forms.Label lblCenterlineZUnits;
    private System.Windows.Forms.TextBox txtZFactor;
    private System.Windows.Forms.Label lblZFactor;
    private System.Windows.Forms.Button btnRasterDataset;
    private System.Windows.Forms.TextBox txtRasterDataset;
    private System.Windows.Forms.Label lblRasterDataset;
    private System.Windows.Forms.CheckBox chkUseRaster;
    private System.Windows.Forms.TextBox txtCenterlineZUnits;
    private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
    private System.Windows.Forms.GroupBox grpGeneralProperties;
    private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
    private System.Windows.Forms.Label lblName;
    private System.Windows.Forms.TextBox txtName;
    private System.Windows.Forms.TextBox txtDescription;
    private System.Windows.Forms.Label lblType;
    private System.Windows.Forms.Label lblDescription;
    private System.Windows.Forms.CheckBox chkCreateMinimalSchema;
    private System.Windows.Forms.TableLayoutPanel tableLayoutPanel3;
    private System.Windows.Forms.TableLayoutPanel tableLayoutPanel4;
    private System.Windows.Forms.TableLayoutPanel tableLayoutPanel5;
    private System.Windows.Forms.TableLayoutPanel tableLayoutPanel7;
    private System.Windows.Forms.TableLayoutPanel tableLayoutPanel8;
    private System.Windows.Forms.TableLayoutPanel tableLayoutPanel9;
    private System.Windows.Forms.Panel panel4;
    private System.Windows.Forms.TableLayoutPanel tableLayoutPanel11;
    private System.Windows.Forms.Panel panel3;
    private System.Windows.Forms.TableLayoutPanel tableLayoutPanel10;
    private System.Windows.Forms.TableLayoutPanel tableLayoutPanel12;
    private System.Windows.Forms.TableLayoutPanel tableLayoutPanel13;
    private System.Windows.Forms.TableLayoutPanel tableLayoutPanel14;
    private System.Windows.Forms.TableLayoutPanel tableLayoutPanel15;
    private System.Windows.Forms.DataGridViewTextBoxColumn columnFieldName;
    private System.Windows.Forms.DataGridViewComboBoxColumn columnMapTo;
    private System.Windows.Forms.DataGridViewTextBoxColumn columnDescription;
  }
}
