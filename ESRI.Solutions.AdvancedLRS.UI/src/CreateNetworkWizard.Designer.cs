namespace ESRI.Solutions.AdvancedLRS.UI
{
    partial class CreateNetworkWizard
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CreateNetworkWizard));
            this.wizard1 = new Wizard.Wizard();
            this.wizardPageTheEnd = new Wizard.WizardPage();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.lblNetworkCreatedSuccessfully = new System.Windows.Forms.Label();
            this.headerTheEnd = new Wizard.Header();
            this.wizardPage6_GapCalibration = new Wizard.WizardPage();
            this.networkGapPropertiesControl1 = new NetworkGapPropertiesControl();
            this.headerGapCalibrationProperties = new Wizard.Header();
            this.wizardPage5_RoutePriority = new Wizard.WizardPage();
            this.routePriorityControl1 = new RoutePriorityControl();
            this.headerRoutePriority = new Wizard.Header();
            this.wizardPage4_FieldPadding = new Wizard.WizardPage();
            this.fieldPaddingControl1 = new FieldPaddingControl();
            this.headerFieldPadding = new Wizard.Header();
            this.wizardPage3_RouteId = new Wizard.WizardPage();
            this.networkRouteIdControl1 = new NetworkRouteIdControl();
            this.headerPageRouteId = new Wizard.Header();
            this.wizardPage2_FieldNames = new Wizard.WizardPage();
            this.networkColumnsControl1 = new NetworkColumnsControl();
            this.headerNetworkFeatureClassColumns = new Wizard.Header();
            this.wizardPage1_NetworkGeneralProperties = new Wizard.WizardPage();
            this.networkGeneralPropertiesControl1 = new NetworkGeneralPropertiesControl();
            this.headerNetworkGeneralProperties = new Wizard.Header();
            this.wizard1.SuspendLayout();
            this.wizardPageTheEnd.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.wizardPage6_GapCalibration.SuspendLayout();
            this.wizardPage5_RoutePriority.SuspendLayout();
            this.wizardPage4_FieldPadding.SuspendLayout();
            this.wizardPage3_RouteId.SuspendLayout();
            this.wizardPage2_FieldNames.SuspendLayout();
            this.wizardPage1_NetworkGeneralProperties.SuspendLayout();
            this.SuspendLayout();
            // 
            // wizard1
            // 
            this.wizard1.Controls.Add(this.wizardPageTheEnd);
            this.wizard1.Controls.Add(this.wizardPage6_GapCalibration);
            this.wizard1.Controls.Add(this.wizardPage5_RoutePriority);
            this.wizard1.Controls.Add(this.wizardPage4_FieldPadding);
            this.wizard1.Controls.Add(this.wizardPage3_RouteId);
            this.wizard1.Controls.Add(this.wizardPage2_FieldNames);
            this.wizard1.Controls.Add(this.wizardPage1_NetworkGeneralProperties);
            resources.ApplyResources(this.wizard1, "wizard1");
            this.wizard1.Name = "wizard1";
            this.wizard1.Pages.AddRange(new Wizard.WizardPage[] {
            this.wizardPage1_NetworkGeneralProperties,
            this.wizardPage2_FieldNames,
            this.wizardPage3_RouteId,
            this.wizardPage4_FieldPadding,
            this.wizardPage5_RoutePriority,
            this.wizardPage6_GapCalibration,
            this.wizardPageTheEnd});
            this.wizard1.CloseFromFinish += new System.ComponentModel.CancelEventHandler(this.wizard1_CloseFromFinish);
            // 
            // wizardPageTheEnd
            // 
            this.wizardPageTheEnd.Controls.Add(this.tableLayoutPanel1);
            this.wizardPageTheEnd.Controls.Add(this.headerTheEnd);
            resources.ApplyResources(this.wizardPageTheEnd, "wizardPageTheEnd");
            this.wizardPageTheEnd.IsFinishPage = true;
            this.wizardPageTheEnd.Name = "wizardPageTheEnd";
            this.wizardPageTheEnd.ShowFromNext += new System.EventHandler(this.wizardLastPage_ShowFromNext);
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.lblNetworkCreatedSuccessfully, 0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // lblNetworkCreatedSuccessfully
            // 
            resources.ApplyResources(this.lblNetworkCreatedSuccessfully, "lblNetworkCreatedSuccessfully");
            this.lblNetworkCreatedSuccessfully.Name = "lblNetworkCreatedSuccessfully";
            // 
            // headerTheEnd
            // 
            resources.ApplyResources(this.headerTheEnd, "headerTheEnd");
            this.headerTheEnd.BackColor = System.Drawing.SystemColors.Control;
            this.headerTheEnd.CausesValidation = false;
            this.headerTheEnd.Description = "Description";
            this.headerTheEnd.Image = Properties.Resources.WizardTop;
            this.headerTheEnd.Name = "headerTheEnd";
            this.headerTheEnd.TabStop = false;
            this.headerTheEnd.Title = "Title";
            // 
            // wizardPage6_GapCalibration
            // 
            this.wizardPage6_GapCalibration.Controls.Add(this.networkGapPropertiesControl1);
            this.wizardPage6_GapCalibration.Controls.Add(this.headerGapCalibrationProperties);
            resources.ApplyResources(this.wizardPage6_GapCalibration, "wizardPage6_GapCalibration");
            this.wizardPage6_GapCalibration.IsFinishPage = false;
            this.wizardPage6_GapCalibration.Name = "wizardPage6_GapCalibration";
            this.wizardPage6_GapCalibration.CloseFromBack += new Wizard.PageEventHandler(this.wizardPage6_GapCalibration_CloseFromBack);
            this.wizardPage6_GapCalibration.CloseFromNext += new Wizard.PageEventHandler(this.wizardPage6_GapCalibration_CloseFromNext);
            // 
            // networkGapPropertiesControl1
            // 
            resources.ApplyResources(this.networkGapPropertiesControl1, "networkGapPropertiesControl1");
            this.networkGapPropertiesControl1.Name = "networkGapPropertiesControl1";
            // 
            // headerGapCalibrationProperties
            // 
            resources.ApplyResources(this.headerGapCalibrationProperties, "headerGapCalibrationProperties");
            this.headerGapCalibrationProperties.BackColor = System.Drawing.SystemColors.Control;
            this.headerGapCalibrationProperties.CausesValidation = false;
            this.headerGapCalibrationProperties.Description = "Description";
            this.headerGapCalibrationProperties.Image = Properties.Resources.WizardTop;
            this.headerGapCalibrationProperties.Name = "headerGapCalibrationProperties";
            this.headerGapCalibrationProperties.TabStop = false;
            this.headerGapCalibrationProperties.Title = "Title";
            // 
            // wizardPage5_RoutePriority
            // 
            this.wizardPage5_RoutePriority.Controls.Add(this.routePriorityControl1);
            this.wizardPage5_RoutePriority.Controls.Add(this.headerRoutePriority);
            resources.ApplyResources(this.wizardPage5_RoutePriority, "wizardPage5_RoutePriority");
            this.wizardPage5_RoutePriority.IsFinishPage = false;
            this.wizardPage5_RoutePriority.Name = "wizardPage5_RoutePriority";
            this.wizardPage5_RoutePriority.CloseFromBack += new Wizard.PageEventHandler(this.wizardPage5_RoutePriority_CloseFromBack);
            this.wizardPage5_RoutePriority.CloseFromNext += new Wizard.PageEventHandler(this.wizardPage5_RoutePriority_CloseFromNext);
            // 
            // routePriorityControl1
            // 
            resources.ApplyResources(this.routePriorityControl1, "routePriorityControl1");
            this.routePriorityControl1.Name = "routePriorityControl1";
            // 
            // headerRoutePriority
            // 
            resources.ApplyResources(this.headerRoutePriority, "headerRoutePriority");
            this.headerRoutePriority.BackColor = System.Drawing.SystemColors.Control;
            this.headerRoutePriority.CausesValidation = false;
            this.headerRoutePriority.Description = "Description";
            this.headerRoutePriority.Image = Properties.Resources.WizardTop;
            this.headerRoutePriority.Name = "headerRoutePriority";
            this.headerRoutePriority.TabStop = false;
            this.headerRoutePriority.Title = "Title";
            // 
            // wizardPage4_FieldPadding
            // 
            this.wizardPage4_FieldPadding.Controls.Add(this.fieldPaddingControl1);
            this.wizardPage4_FieldPadding.Controls.Add(this.headerFieldPadding);
            resources.ApplyResources(this.wizardPage4_FieldPadding, "wizardPage4_FieldPadding");
            this.wizardPage4_FieldPadding.IsFinishPage = false;
            this.wizardPage4_FieldPadding.Name = "wizardPage4_FieldPadding";
            this.wizardPage4_FieldPadding.CloseFromBack += new Wizard.PageEventHandler(this.wizardPage4_FieldPadding_CloseFromBack);
            this.wizardPage4_FieldPadding.CloseFromNext += new Wizard.PageEventHandler(this.wizardPage4_FieldPadding_CloseFromNext);
            // 
            // fieldPaddingControl1
            // 
            resources.ApplyResources(this.fieldPaddingControl1, "fieldPaddingControl1");
            this.fieldPaddingControl1.Name = "fieldPaddingControl1";
            // 
            // headerFieldPadding
            // 
            resources.ApplyResources(this.headerFieldPadding, "headerFieldPadding");
            this.headerFieldPadding.BackColor = System.Drawing.SystemColors.Control;
            this.headerFieldPadding.CausesValidation = false;
            this.headerFieldPadding.Description = "Description";
            this.headerFieldPadding.Image = Properties.Resources.WizardTop;
            this.headerFieldPadding.Name = "headerFieldPadding";
            this.headerFieldPadding.TabStop = false;
            this.headerFieldPadding.Title = "Title";
            // 
            // wizardPage3_RouteId
            // 
            this.wizardPage3_RouteId.Controls.Add(this.networkRouteIdControl1);
            this.wizardPage3_RouteId.Controls.Add(this.headerPageRouteId);
            resources.ApplyResources(this.wizardPage3_RouteId, "wizardPage3_RouteId");
            this.wizardPage3_RouteId.IsFinishPage = false;
            this.wizardPage3_RouteId.Name = "wizardPage3_RouteId";
            this.wizardPage3_RouteId.CloseFromNext += new Wizard.PageEventHandler(this.wizardPage3_RouteId_CloseFromNext);
            // 
            // networkRouteIdControl1
            // 
            resources.ApplyResources(this.networkRouteIdControl1, "networkRouteIdControl1");
            this.networkRouteIdControl1.Name = "networkRouteIdControl1";
            // 
            // headerPageRouteId
            // 
            resources.ApplyResources(this.headerPageRouteId, "headerPageRouteId");
            this.headerPageRouteId.BackColor = System.Drawing.SystemColors.Control;
            this.headerPageRouteId.CausesValidation = false;
            this.headerPageRouteId.Description = "Description";
            this.headerPageRouteId.Image = Properties.Resources.WizardTop;
            this.headerPageRouteId.Name = "headerPageRouteId";
            this.headerPageRouteId.TabStop = false;
            this.headerPageRouteId.Title = "Title";
            // 
            // wizardPage2_FieldNames
            // 
            this.wizardPage2_FieldNames.Controls.Add(this.networkColumnsControl1);
            this.wizardPage2_FieldNames.Controls.Add(this.headerNetworkFeatureClassColumns);
            resources.ApplyResources(this.wizardPage2_FieldNames, "wizardPage2_FieldNames");
            this.wizardPage2_FieldNames.IsFinishPage = false;
            this.wizardPage2_FieldNames.Name = "wizardPage2_FieldNames";
            this.wizardPage2_FieldNames.CloseFromNext += new Wizard.PageEventHandler(this.wizardPage2_FieldNames_CloseFromNext);
            // 
            // networkColumnsControl1
            // 
            resources.ApplyResources(this.networkColumnsControl1, "networkColumnsControl1");
            this.networkColumnsControl1.Name = "networkColumnsControl1";
            // 
            // headerNetworkFeatureClassColumns
            // 
            resources.ApplyResources(this.headerNetworkFeatureClassColumns, "headerNetworkFeatureClassColumns");
            this.headerNetworkFeatureClassColumns.BackColor = System.Drawing.SystemColors.Control;
            this.headerNetworkFeatureClassColumns.CausesValidation = false;
            this.headerNetworkFeatureClassColumns.Description = "Description";
            this.headerNetworkFeatureClassColumns.Image = Properties.Resources.WizardTop;
            this.headerNetworkFeatureClassColumns.Name = "headerNetworkFeatureClassColumns";
            this.headerNetworkFeatureClassColumns.TabStop = false;
            this.headerNetworkFeatureClassColumns.Title = "Title";
            // 
            // wizardPage1_NetworkGeneralProperties
            // 
            this.wizardPage1_NetworkGeneralProperties.Controls.Add(this.networkGeneralPropertiesControl1);
            this.wizardPage1_NetworkGeneralProperties.Controls.Add(this.headerNetworkGeneralProperties);
            resources.ApplyResources(this.wizardPage1_NetworkGeneralProperties, "wizardPage1_NetworkGeneralProperties");
            this.wizardPage1_NetworkGeneralProperties.IsFinishPage = false;
            this.wizardPage1_NetworkGeneralProperties.Name = "wizardPage1_NetworkGeneralProperties";
            this.wizardPage1_NetworkGeneralProperties.CloseFromNext += new Wizard.PageEventHandler(this.wizardPage1_NetworkGeneralProperties_CloseFromNext);
            // 
            // networkGeneralPropertiesControl1
            // 
            resources.ApplyResources(this.networkGeneralPropertiesControl1, "networkGeneralPropertiesControl1");
            this.networkGeneralPropertiesControl1.Name = "networkGeneralPropertiesControl1";
            // 
            // headerNetworkGeneralProperties
            // 
            resources.ApplyResources(this.headerNetworkGeneralProperties, "headerNetworkGeneralProperties");
            this.headerNetworkGeneralProperties.BackColor = System.Drawing.SystemColors.Control;
            this.headerNetworkGeneralProperties.CausesValidation = false;
            this.headerNetworkGeneralProperties.Description = "Description";
            this.headerNetworkGeneralProperties.Image = Properties.Resources.WizardTop;
            this.headerNetworkGeneralProperties.Name = "headerNetworkGeneralProperties";
            this.headerNetworkGeneralProperties.TabStop = false;
            this.headerNetworkGeneralProperties.Title = "Title";
            // 
            // CreateNetworkWizard
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.wizard1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CreateNetworkWizard";
            this.ShowInTaskbar = false;
            this.wizard1.ResumeLayout(false);
            this.wizard1.PerformLayout();
            this.wizardPageTheEnd.ResumeLayout(false);
            this.wizardPageTheEnd.PerformLayout();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.wizardPage6_GapCalibration.ResumeLayout(false);
            this.wizardPage6_GapCalibration.PerformLayout();
            this.wizardPage5_RoutePriority.ResumeLayout(false);
            this.wizardPage5_RoutePriority.PerformLayout();
            this.wizardPage4_FieldPadding.ResumeLayout(false);
            this.wizardPage4_FieldPadding.PerformLayout();
            this.wizardPage3_RouteId.ResumeLayout(false);
            this.wizardPage3_RouteId.PerformLayout();
            this.wizardPage2_FieldNames.ResumeLayout(false);
            this.wizardPage2_FieldNames.PerformLayout();
            this.wizardPage1_NetworkGeneralProperties.ResumeLayout(false);
            this.wizardPage1_NetworkGeneralProperties.PerformLayout();
            this.ResumeLayout(false);
        }

        private Wizard.Wizard wizard1;
        private Wizard.WizardPage wizardPage1_NetworkGeneralProperties;
        private Wizard.WizardPage wizardPage5_RoutePriority;
        private Wizard.Header headerNetworkGeneralProperties;
        private Wizard.Header headerRoutePriority;
        private Wizard.WizardPage wizardPage3_RouteId;
        private Wizard.Header headerPageRouteId;
        private NetworkRouteIdControl networkRouteIdControl1;
        private NetworkGeneralPropertiesControl networkGeneralPropertiesControl1;
        private RoutePriorityControl routePriorityControl1;
        private Wizard.WizardPage wizardPage6_GapCalibration;
        private NetworkGapPropertiesControl networkGapPropertiesControl1;
        private Wizard.Header headerGapCalibrationProperties;
        private Wizard.WizardPage wizardPageTheEnd;
        private System.Windows.Forms.Label lblNetworkCreatedSuccessfully;
        private Wizard.Header headerTheEnd;
        private Wizard.WizardPage wizardPage4_FieldPadding;
        private Wizard.Header headerFieldPadding;
        private FieldPaddingControl fieldPaddingControl1;
        private Wizard.WizardPage wizardPage2_FieldNames;
        private Wizard.Header headerNetworkFeatureClassColumns;
        private NetworkColumnsControl networkColumnsControl1;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
    }
}
