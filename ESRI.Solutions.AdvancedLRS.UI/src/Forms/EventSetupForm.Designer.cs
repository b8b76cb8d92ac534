namespace ESRI.Solutions.AdvancedLRS.UI.Forms
{
    partial class EventSetupForm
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EventSetupForm));
            this.wizard1 = new ESRI.Solutions.AdvancedLRS.UI.Wizard.Wizard();
            this.wizardPageEventType = new ESRI.Solutions.AdvancedLRS.UI.Wizard.WizardPage();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.rbExternalEvent = new System.Windows.Forms.RadioButton();
            this.rbInternalEvent = new System.Windows.Forms.RadioButton();
            this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.pnlExternalEvent = new System.Windows.Forms.TableLayoutPanel();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.headerEventType = new ESRI.Solutions.AdvancedLRS.UI.Wizard.Header();
            this.wizardPage1 = new ESRI.Solutions.AdvancedLRS.UI.Wizard.WizardPage();
            this.infoPage1 = new ESRI.Solutions.AdvancedLRS.UI.Wizard.InfoContainer();
            this.wizardPageUnderConstruction = new ESRI.Solutions.AdvancedLRS.UI.Wizard.WizardPage();
            this.lblUnderConstruction = new System.Windows.Forms.Label();
            this.headerUnderConstruction = new ESRI.Solutions.AdvancedLRS.UI.Wizard.Header();
            this.wizardPageLateralOffset = new ESRI.Solutions.AdvancedLRS.UI.Wizard.WizardPage();
            this.eventLateralOffsetPropertyPage1 = new EventLateralOffsetPropertyPage();
            this.headerLateralOffset = new ESRI.Solutions.AdvancedLRS.UI.Wizard.Header();
            this.wizardPageEventBehaviorRules = new ESRI.Solutions.AdvancedLRS.UI.Wizard.WizardPage();
            this.eventBehaviorRulesPropertyPage1 = new EventBehaviorRulesPropertyPage();
            this.headerEventBehaviorRules = new ESRI.Solutions.AdvancedLRS.UI.Wizard.Header();
            this.wizardPageReferentFields = new ESRI.Solutions.AdvancedLRS.UI.Wizard.WizardPage();
            this.eventReferentLocationFieldsPropertyPage1 = new EventReferentLocationFieldsPropertyPage();
            this.headerNormalEvent2 = new ESRI.Solutions.AdvancedLRS.UI.Wizard.Header();
            this.wizardPageStationingFields = new ESRI.Solutions.AdvancedLRS.UI.Wizard.WizardPage();
            this.eventStationingFieldsPropertyPage1 = new EventStationingFieldsPropertyPage();
            this.header1 = new ESRI.Solutions.AdvancedLRS.UI.Wizard.Header();
            this.wizardPageDerivedNetworkFields = new ESRI.Solutions.AdvancedLRS.UI.Wizard.WizardPage();
            this.eventDerivedNetworkFieldsPropertyPage1 = new EventDerivedNetworkFieldsPropertyPage();
            this.header3 = new ESRI.Solutions.AdvancedLRS.UI.Wizard.Header();
            this.wizardPageEventFields = new ESRI.Solutions.AdvancedLRS.UI.Wizard.WizardPage();
            this.eventFeatureClassFieldsPropertyPage1 = new EventFeatureClassFieldsPropertyPage();
            this.header2 = new ESRI.Solutions.AdvancedLRS.UI.Wizard.Header();
            this.wizardPageNormalEvent = new ESRI.Solutions.AdvancedLRS.UI.Wizard.WizardPage();
            this.eventDefinitionNamePropertyPage1 = new EventDefinitionNamePropertyPage();
            this.headerGeneralProperties = new ESRI.Solutions.AdvancedLRS.UI.Wizard.Header();
            this.wizard1.SuspendLayout();
            this.wizardPageEventType.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            this.pnlExternalEvent.SuspendLayout();
            this.wizardPage1.SuspendLayout();
            this.wizardPageUnderConstruction.SuspendLayout();
            this.wizardPageLateralOffset.SuspendLayout();
            this.wizardPageEventBehaviorRules.SuspendLayout();
            this.wizardPageReferentFields.SuspendLayout();
            this.wizardPageStationingFields.SuspendLayout();
            this.wizardPageDerivedNetworkFields.SuspendLayout();
            this.wizardPageEventFields.SuspendLayout();
            this.wizardPageNormalEvent.SuspendLayout();
            this.SuspendLayout();
            // 
            // wizard1
            // 
            this.wizard1.Controls.Add(this.wizardPage1);
            this.wizard1.Controls.Add(this.wizardPageUnderConstruction);
            this.wizard1.Controls.Add(this.wizardPageLateralOffset);
            this.wizard1.Controls.Add(this.wizardPageEventBehaviorRules);
            this.wizard1.Controls.Add(this.wizardPageReferentFields);
            this.wizard1.Controls.Add(this.wizardPageStationingFields);
            this.wizard1.Controls.Add(this.wizardPageDerivedNetworkFields);
            this.wizard1.Controls.Add(this.wizardPageEventFields);
            this.wizard1.Controls.Add(this.wizardPageNormalEvent);
            this.wizard1.Controls.Add(this.wizardPageEventType);
            resources.ApplyResources(this.wizard1, "wizard1");
            this.wizard1.Name = "wizard1";
            this.wizard1.Pages.AddRange(new ESRI.Solutions.AdvancedLRS.UI.Wizard.WizardPage[] {
            this.wizardPage1,
            this.wizardPageEventType,
            this.wizardPageNormalEvent,
            this.wizardPageEventFields,
            this.wizardPageDerivedNetworkFields,
            this.wizardPageStationingFields,
            this.wizardPageReferentFields,
            this.wizardPageEventBehaviorRules,
            this.wizardPageLateralOffset,
            this.wizardPageUnderConstruction});
            this.wizard1.CloseFromCancel += new System.ComponentModel.CancelEventHandler(this.wizard1_CloseFromCancel);
            this.wizard1.CloseFromFinish += new System.ComponentModel.CancelEventHandler(this.wizard1_CloseFromFinish);
            // 
            // wizardPageEventType
            // 
            this.wizardPageEventType.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.wizardPageEventType.Controls.Add(this.tableLayoutPanel1);
            this.wizardPageEventType.Controls.Add(this.headerEventType);
            resources.ApplyResources(this.wizardPageEventType, "wizardPageEventType");
            this.wizardPageEventType.IsFinishPage = false;
            this.wizardPageEventType.Name = "wizardPageEventType";
            this.wizardPageEventType.CloseFromNext += new ESRI.Solutions.AdvancedLRS.UI.Wizard.PageEventHandler(this.wizardPageEventType_CloseFromNext);
            this.wizardPageEventType.ShowFromBack += new System.EventHandler(this.wizardPageEventType_ShowFromBack);
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.rbExternalEvent, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.rbInternalEvent, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanel2, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.pnlExternalEvent, 0, 3);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // rbExternalEvent
            // 
            resources.ApplyResources(this.rbExternalEvent, "rbExternalEvent");
            this.rbExternalEvent.Name = "rbExternalEvent";
            this.rbExternalEvent.UseVisualStyleBackColor = true;
            // 
            // rbInternalEvent
            // 
            resources.ApplyResources(this.rbInternalEvent, "rbInternalEvent");
            this.rbInternalEvent.Checked = true;
            this.rbInternalEvent.Name = "rbInternalEvent";
            this.rbInternalEvent.TabStop = true;
            this.rbInternalEvent.UseVisualStyleBackColor = true;
            // 
            // tableLayoutPanel2
            // 
            resources.ApplyResources(this.tableLayoutPanel2, "tableLayoutPanel2");
            this.tableLayoutPanel2.Controls.Add(this.label1, 0, 0);
            this.tableLayoutPanel2.Controls.Add(this.label2, 0, 1);
            this.tableLayoutPanel2.Controls.Add(this.label3, 0, 2);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // pnlExternalEvent
            // 
            resources.ApplyResources(this.pnlExternalEvent, "pnlExternalEvent");
            this.pnlExternalEvent.Controls.Add(this.label4, 0, 0);
            this.pnlExternalEvent.Controls.Add(this.label5, 0, 1);
            this.pnlExternalEvent.Name = "pnlExternalEvent";
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // headerEventType
            // 
            resources.ApplyResources(this.headerEventType, "headerEventType");
            this.headerEventType.BackColor = System.Drawing.SystemColors.Control;
            this.headerEventType.CausesValidation = false;
            this.headerEventType.Description = "Description";
            this.headerEventType.Image = ((System.Drawing.Image)(resources.GetObject("headerEventType.Image")));
            this.headerEventType.Name = "headerEventType";
            this.headerEventType.TabStop = false;
            this.headerEventType.Title = "Title";
            // 
            // wizardPage1
            // 
            this.wizardPage1.Controls.Add(this.infoPage1);
            resources.ApplyResources(this.wizardPage1, "wizardPage1");
            this.wizardPage1.IsFinishPage = false;
            this.wizardPage1.Name = "wizardPage1";
            // 
            // infoPage1
            // 
            this.infoPage1.BackColor = System.Drawing.Color.White;
            resources.ApplyResources(this.infoPage1, "infoPage1");
            this.infoPage1.Image = ((System.Drawing.Image)(resources.GetObject("infoPage1.Image")));
            this.infoPage1.Name = "infoPage1";
            this.infoPage1.PageError = "Error message here...";
            this.infoPage1.PageErrorVisible = false;
            this.infoPage1.PageText = "This wizard enables you to...";
            this.infoPage1.PageTitle = "Welcome to the / Completing the <Title> Wizard";
            this.infoPage1.TabStop = false;
            // 
            // wizardPageUnderConstruction
            // 
            this.wizardPageUnderConstruction.Controls.Add(this.lblUnderConstruction);
            this.wizardPageUnderConstruction.Controls.Add(this.headerUnderConstruction);
            resources.ApplyResources(this.wizardPageUnderConstruction, "wizardPageUnderConstruction");
            this.wizardPageUnderConstruction.IsFinishPage = true;
            this.wizardPageUnderConstruction.Name = "wizardPageUnderConstruction";
            this.wizardPageUnderConstruction.CloseFromBack += new ESRI.Solutions.AdvancedLRS.UI.Wizard.PageEventHandler(this.wizardPageUnderConstruction_CloseFromBack);
            this.wizardPageUnderConstruction.ShowFromNext += new System.EventHandler(this.wizardPageUnderConstruction_ShowFromNext);
            // 
            // lblUnderConstruction
            // 
            resources.ApplyResources(this.lblUnderConstruction, "lblUnderConstruction");
            this.lblUnderConstruction.Name = "lblUnderConstruction";
            // 
            // headerUnderConstruction
            // 
            resources.ApplyResources(this.headerUnderConstruction, "headerUnderConstruction");
            this.headerUnderConstruction.BackColor = System.Drawing.SystemColors.Control;
            this.headerUnderConstruction.CausesValidation = false;
            this.headerUnderConstruction.Description = "Under construction";
            this.headerUnderConstruction.Image = ((System.Drawing.Image)(resources.GetObject("headerUnderConstruction.Image")));
            this.headerUnderConstruction.Name = "headerUnderConstruction";
            this.headerUnderConstruction.TabStop = false;
            this.headerUnderConstruction.Title = "Title";
            // 
            // wizardPageLateralOffset
            // 
            this.wizardPageLateralOffset.Controls.Add(this.eventLateralOffsetPropertyPage1);
            this.wizardPageLateralOffset.Controls.Add(this.headerLateralOffset);
            resources.ApplyResources(this.wizardPageLateralOffset, "wizardPageLateralOffset");
            this.wizardPageLateralOffset.IsFinishPage = true;
            this.wizardPageLateralOffset.Name = "wizardPageLateralOffset";
            this.wizardPageLateralOffset.CloseFromBack += new ESRI.Solutions.AdvancedLRS.UI.Wizard.PageEventHandler(this.wizardPageLateralOffset_CloseFromBack);
            this.wizardPageLateralOffset.CloseFromNext += new ESRI.Solutions.AdvancedLRS.UI.Wizard.PageEventHandler(this.wizardPageLateralOffset_CloseFromNext);
            // 
            // eventLateralOffsetPropertyPage1
            // 
            resources.ApplyResources(this.eventLateralOffsetPropertyPage1, "eventLateralOffsetPropertyPage1");
            this.eventLateralOffsetPropertyPage1.IsNewEvent = false;
            this.eventLateralOffsetPropertyPage1.LRS = null;
            this.eventLateralOffsetPropertyPage1.Name = "eventLateralOffsetPropertyPage1";
            this.eventLateralOffsetPropertyPage1.ParentNetwork = null;
            this.eventLateralOffsetPropertyPage1.ResultedEvent = null;
            // 
            // headerLateralOffset
            // 
            resources.ApplyResources(this.headerLateralOffset, "headerLateralOffset");
            this.headerLateralOffset.BackColor = System.Drawing.SystemColors.Control;
            this.headerLateralOffset.CausesValidation = false;
            this.headerLateralOffset.Description = "Description";
            this.headerLateralOffset.Image = ((System.Drawing.Image)(resources.GetObject("headerLateralOffset.Image")));
            this.headerLateralOffset.Name = "headerLateralOffset";
            this.headerLateralOffset.TabStop = false;
            this.headerLateralOffset.Title = "Title";
            // 
            // wizardPageEventBehaviorRules
            // 
            this.wizardPageEventBehaviorRules.Controls.Add(this.eventBehaviorRulesPropertyPage1);
            this.wizardPageEventBehaviorRules.Controls.Add(this.headerEventBehaviorRules);
            resources.ApplyResources(this.wizardPageEventBehaviorRules, "wizardPageEventBehaviorRules");
            this.wizardPageEventBehaviorRules.IsFinishPage = false;
            this.wizardPageEventBehaviorRules.Name = "wizardPageEventBehaviorRules";
            this.wizardPageEventBehaviorRules.CloseFromBack += new ESRI.Solutions.AdvancedLRS.UI.Wizard.PageEventHandler(this.wizardPageEventBehaviorRules_CloseFromBack);
            this.wizardPageEventBehaviorRules.CloseFromNext += new ESRI.Solutions.AdvancedLRS.UI.Wizard.PageEventHandler(this.wizardPageEventBehaviorRules_CloseFromNext);
            // 
            // eventBehaviorRulesPropertyPage1
            // 
            resources.ApplyResources(this.eventBehaviorRulesPropertyPage1, "eventBehaviorRulesPropertyPage1");
            this.eventBehaviorRulesPropertyPage1.EventName = null;
            this.eventBehaviorRulesPropertyPage1.EventTableId = new System.Guid("00000000-0000-0000-0000-000000000000");
            this.eventBehaviorRulesPropertyPage1.IsEventLayerVisible = false;
            this.eventBehaviorRulesPropertyPage1.IsPointEvent = false;
            this.eventBehaviorRulesPropertyPage1.LRS = null;
            this.eventBehaviorRulesPropertyPage1.Name = "eventBehaviorRulesPropertyPage1";
            this.eventBehaviorRulesPropertyPage1.NetworkId = 0;
            // 
            // headerEventBehaviorRules
            // 
            resources.ApplyResources(this.headerEventBehaviorRules, "headerEventBehaviorRules");
            this.headerEventBehaviorRules.BackColor = System.Drawing.SystemColors.Control;
            this.headerEventBehaviorRules.CausesValidation = false;
            this.headerEventBehaviorRules.Description = "Description";
            this.headerEventBehaviorRules.Image = ((System.Drawing.Image)(resources.GetObject("headerEventBehaviorRules.Image")));
            this.headerEventBehaviorRules.Name = "headerEventBehaviorRules";
            this.headerEventBehaviorRules.TabStop = false;
            this.headerEventBehaviorRules.Title = "Title";
            // 
            // wizardPageReferentFields
            // 
            this.wizardPageReferentFields.Controls.Add(this.eventReferentLocationFieldsPropertyPage1);
            this.wizardPageReferentFields.Controls.Add(this.headerNormalEvent2);
            resources.ApplyResources(this.wizardPageReferentFields, "wizardPageReferentFields");
            this.wizardPageReferentFields.IsFinishPage = false;
            this.wizardPageReferentFields.Name = "wizardPageReferentFields";
            this.wizardPageReferentFields.CloseFromNext += new ESRI.Solutions.AdvancedLRS.UI.Wizard.PageEventHandler(this.wizardPageReferentFields_CloseFromNext);
            // 
            // eventReferentLocationFieldsPropertyPage1
            // 
            resources.ApplyResources(this.eventReferentLocationFieldsPropertyPage1, "eventReferentLocationFieldsPropertyPage1");
            this.eventReferentLocationFieldsPropertyPage1.IsLineEvent = false;
            this.eventReferentLocationFieldsPropertyPage1.IsNewEvent = false;
            this.eventReferentLocationFieldsPropertyPage1.LRS = null;
            this.eventReferentLocationFieldsPropertyPage1.Name = "eventReferentLocationFieldsPropertyPage1";
            this.eventReferentLocationFieldsPropertyPage1.ParentNetwork = null;
            this.eventReferentLocationFieldsPropertyPage1.ResultedEvent = null;
            // 
            // headerNormalEvent2
            // 
            resources.ApplyResources(this.headerNormalEvent2, "headerNormalEvent2");
            this.headerNormalEvent2.BackColor = System.Drawing.SystemColors.Control;
            this.headerNormalEvent2.CausesValidation = false;
            this.headerNormalEvent2.Description = "Description";
            this.headerNormalEvent2.Image = ((System.Drawing.Image)(resources.GetObject("headerNormalEvent2.Image")));
            this.headerNormalEvent2.Name = "headerNormalEvent2";
            this.headerNormalEvent2.TabStop = false;
            this.headerNormalEvent2.Title = "Title";
            // 
            // wizardPageStationingFields
            // 
            this.wizardPageStationingFields.Controls.Add(this.eventStationingFieldsPropertyPage1);
            this.wizardPageStationingFields.Controls.Add(this.header1);
            resources.ApplyResources(this.wizardPageStationingFields, "wizardPageStationingFields");
            this.wizardPageStationingFields.IsFinishPage = false;
            this.wizardPageStationingFields.Name = "wizardPageStationingFields";
            this.wizardPageStationingFields.CloseFromBack += new ESRI.Solutions.AdvancedLRS.UI.Wizard.PageEventHandler(this.wizardPageStationingFields_CloseFromBack);
            this.wizardPageStationingFields.CloseFromNext += new ESRI.Solutions.AdvancedLRS.UI.Wizard.PageEventHandler(this.wizardPageStationingFields_CloseFromNext);
            // 
            // eventStationingFieldsPropertyPage1
            // 
            resources.ApplyResources(this.eventStationingFieldsPropertyPage1, "eventStationingFieldsPropertyPage1");
            this.eventStationingFieldsPropertyPage1.IsLineEvent = false;
            this.eventStationingFieldsPropertyPage1.IsNewEvent = false;
            this.eventStationingFieldsPropertyPage1.LRS = null;
            this.eventStationingFieldsPropertyPage1.Name = "eventStationingFieldsPropertyPage1";
            this.eventStationingFieldsPropertyPage1.ParentNetwork = null;
            this.eventStationingFieldsPropertyPage1.ResultedEvent = null;
            // 
            // header1
            // 
            resources.ApplyResources(this.header1, "header1");
            this.header1.BackColor = System.Drawing.SystemColors.Control;
            this.header1.CausesValidation = false;
            this.header1.Description = "Description";
            this.header1.Image = ((System.Drawing.Image)(resources.GetObject("header1.Image")));
            this.header1.Name = "header1";
            this.header1.TabStop = false;
            this.header1.Title = "Title";
            // 
            // wizardPageDerivedNetworkFields
            // 
            this.wizardPageDerivedNetworkFields.Controls.Add(this.eventDerivedNetworkFieldsPropertyPage1);
            this.wizardPageDerivedNetworkFields.Controls.Add(this.header3);
            resources.ApplyResources(this.wizardPageDerivedNetworkFields, "wizardPageDerivedNetworkFields");
            this.wizardPageDerivedNetworkFields.IsFinishPage = false;
            this.wizardPageDerivedNetworkFields.Name = "wizardPageDerivedNetworkFields";
            this.wizardPageDerivedNetworkFields.CloseFromNext += new ESRI.Solutions.AdvancedLRS.UI.Wizard.PageEventHandler(this.wizardPageDerivedNetworkFields_CloseFromNext);
            // 
            // eventDerivedNetworkFieldsPropertyPage1
            // 
            resources.ApplyResources(this.eventDerivedNetworkFieldsPropertyPage1, "eventDerivedNetworkFieldsPropertyPage1");
            this.eventDerivedNetworkFieldsPropertyPage1.IsLineEvent = false;
            this.eventDerivedNetworkFieldsPropertyPage1.IsNewEvent = false;
            this.eventDerivedNetworkFieldsPropertyPage1.LRS = null;
            this.eventDerivedNetworkFieldsPropertyPage1.Name = "eventDerivedNetworkFieldsPropertyPage1";
            this.eventDerivedNetworkFieldsPropertyPage1.ParentNetwork = null;
            this.eventDerivedNetworkFieldsPropertyPage1.ResultedEvent = null;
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
            // wizardPageEventFields
            // 
            this.wizardPageEventFields.Controls.Add(this.eventFeatureClassFieldsPropertyPage1);
            this.wizardPageEventFields.Controls.Add(this.header2);
            resources.ApplyResources(this.wizardPageEventFields, "wizardPageEventFields");
            this.wizardPageEventFields.IsFinishPage = false;
            this.wizardPageEventFields.Name = "wizardPageEventFields";
            this.wizardPageEventFields.CloseFromBack += new ESRI.Solutions.AdvancedLRS.UI.Wizard.PageEventHandler(this.wizardPageEventFields_CloseFromBack);
            this.wizardPageEventFields.CloseFromNext += new ESRI.Solutions.AdvancedLRS.UI.Wizard.PageEventHandler(this.wizardPageEventFields_CloseFromNext);
            // 
            // eventFeatureClassFieldsPropertyPage1
            // 
            resources.ApplyResources(this.eventFeatureClassFieldsPropertyPage1, "eventFeatureClassFieldsPropertyPage1");
            this.eventFeatureClassFieldsPropertyPage1.IsNewEvent = false;
            this.eventFeatureClassFieldsPropertyPage1.LRS = null;
            this.eventFeatureClassFieldsPropertyPage1.Name = "eventFeatureClassFieldsPropertyPage1";
            this.eventFeatureClassFieldsPropertyPage1.ParentNetwork = null;
            this.eventFeatureClassFieldsPropertyPage1.ResultedEvent = null;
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
            // wizardPageNormalEvent
            // 
            this.wizardPageNormalEvent.Controls.Add(this.eventDefinitionNamePropertyPage1);
            this.wizardPageNormalEvent.Controls.Add(this.headerGeneralProperties);
            resources.ApplyResources(this.wizardPageNormalEvent, "wizardPageNormalEvent");
            this.wizardPageNormalEvent.IsFinishPage = false;
            this.wizardPageNormalEvent.Name = "wizardPageNormalEvent";
            this.wizardPageNormalEvent.CloseFromNext += new ESRI.Solutions.AdvancedLRS.UI.Wizard.PageEventHandler(this.wizardPageNormalEvent_CloseFromNext);
            // 
            // eventDefinitionNamePropertyPage1
            // 
            this.eventDefinitionNamePropertyPage1.BackColor = System.Drawing.SystemColors.Control;
            resources.ApplyResources(this.eventDefinitionNamePropertyPage1, "eventDefinitionNamePropertyPage1");
            this.eventDefinitionNamePropertyPage1.IsNewEvent = false;
            this.eventDefinitionNamePropertyPage1.LRS = null;
            this.eventDefinitionNamePropertyPage1.Name = "eventDefinitionNamePropertyPage1";
            this.eventDefinitionNamePropertyPage1.Networks = null;
            this.eventDefinitionNamePropertyPage1.ParentNetwork = null;
            this.eventDefinitionNamePropertyPage1.ResultedEvent = null;
            this.eventDefinitionNamePropertyPage1.EventTableChanged += new ESRI.Solutions.AdvancedLRS.UI.Controls.EventTableChangeEventHandler(this.eventDefinitionNamePropertyPage1_EventTableChanged);
            this.eventDefinitionNamePropertyPage1.NetworkChanged += new ESRI.Solutions.AdvancedLRS.UI.Controls.NetworkChangeEventHandler(this.eventDefinitionNamePropertyPage1_NetworkChanged);
            // 
            // headerGeneralProperties
            // 
            resources.ApplyResources(this.headerGeneralProperties, "headerGeneralProperties");
            this.headerGeneralProperties.BackColor = System.Drawing.SystemColors.Control;
            this.headerGeneralProperties.CausesValidation = false;
            this.headerGeneralProperties.Description = "Description";
            this.headerGeneralProperties.Image = ((System.Drawing.Image)(resources.GetObject("headerGeneralProperties.Image")));
            this.headerGeneralProperties.Name = "headerGeneralProperties";
            this.headerGeneralProperties.TabStop = false;
            this.headerGeneralProperties.Title = "Title";
            // 
            // EventSetupForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.wizard1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "EventSetupForm";
            this.ShowInTaskbar = false;
            this.Load += new System.EventHandler(this.EventSetupForm_Load);
            this.wizard1.ResumeLayout(false);
            this.wizard1.PerformLayout();
            this.wizardPageEventType.ResumeLayout(false);
            this.wizardPageEventType.PerformLayout();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.tableLayoutPanel2.ResumeLayout(false);
            this.tableLayoutPanel2.PerformLayout();
            this.pnlExternalEvent.ResumeLayout(false);
            this.pnlExternalEvent.PerformLayout();
            this.wizardPage1.ResumeLayout(false);
            this.wizardPageUnderConstruction.ResumeLayout(false);
            this.wizardPageUnderConstruction.PerformLayout();
            this.wizardPageLateralOffset.ResumeLayout(false);
            this.wizardPageLateralOffset.PerformLayout();
            this.wizardPageEventBehaviorRules.ResumeLayout(false);
            this.wizardPageEventBehaviorRules.PerformLayout();
            this.wizardPageReferentFields.ResumeLayout(false);
            this.wizardPageReferentFields.PerformLayout();
            this.wizardPageStationingFields.ResumeLayout(false);
            this.wizardPageStationingFields.PerformLayout();
            this.wizardPageDerivedNetworkFields.ResumeLayout(false);
            this.wizardPageDerivedNetworkFields.PerformLayout();
            this.wizardPageEventFields.ResumeLayout(false);
            this.wizardPageEventFields.PerformLayout();
            this.wizardPageNormalEvent.ResumeLayout(false);
            this.wizardPageNormalEvent.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private ESRI.Solutions.AdvancedLRS.UI.Wizard.Wizard wizard1;
        private ESRI.Solutions.AdvancedLRS.UI.Wizard.WizardPage wizardPage1;
        private ESRI.Solutions.AdvancedLRS.UI.Wizard.InfoContainer infoPage1;
        private ESRI.Solutions.AdvancedLRS.UI.Wizard.WizardPage wizardPageNormalEvent;
        private ESRI.Solutions.AdvancedLRS.UI.Wizard.Header headerGeneralProperties;
        private EventDefinitionNamePropertyPage eventDefinitionNamePropertyPage1;
        private ESRI.Solutions.AdvancedLRS.UI.Wizard.WizardPage wizardPageEventType;
        private ESRI.Solutions.AdvancedLRS.UI.Wizard.Header headerEventType;
        private System.Windows.Forms.RadioButton rbInternalEvent;
        private ESRI.Solutions.AdvancedLRS.UI.Wizard.WizardPage wizardPageUnderConstruction;
        private ESRI.Solutions.AdvancedLRS.UI.Wizard.Header headerUnderConstruction;
        private System.Windows.Forms.Label lblUnderConstruction;
        private ESRI.Solutions.AdvancedLRS.UI.Wizard.WizardPage wizardPageEventBehaviorRules;
        private ESRI.Solutions.AdvancedLRS.UI.Wizard.WizardPage wizardPageLateralOffset;
        private ESRI.Solutions.AdvancedLRS.UI.Wizard.Header headerLateralOffset;
        private ESRI.Solutions.AdvancedLRS.UI.Wizard.Header headerEventBehaviorRules;
        private EventBehaviorRulesPropertyPage eventBehaviorRulesPropertyPage1;
        private EventLateralOffsetPropertyPage eventLateralOffsetPropertyPage1;
        private System.Windows.Forms.RadioButton rbExternalEvent;
        private ESRI.Solutions.AdvancedLRS.UI.Wizard.WizardPage wizardPageReferentFields;
        private ESRI.Solutions.AdvancedLRS.UI.Wizard.Header headerNormalEvent2;
        private ESRI.Solutions.AdvancedLRS.UI.Wizard.WizardPage wizardPageStationingFields;
        private ESRI.Solutions.AdvancedLRS.UI.Wizard.WizardPage wizardPageEventFields;
        private EventFeatureClassFieldsPropertyPage eventFeatureClassFieldsPropertyPage1;
        private EventStationingFieldsPropertyPage eventStationingFieldsPropertyPage1;
        private EventReferentLocationFieldsPropertyPage eventReferentLocationFieldsPropertyPage1;
        private ESRI.Solutions.AdvancedLRS.UI.Wizard.Header header2;
        private ESRI.Solutions.AdvancedLRS.UI.Wizard.Header header1;
        private ESRI.Solutions.AdvancedLRS.UI.Wizard.WizardPage wizardPageDerivedNetworkFields;
        private EventDerivedNetworkFieldsPropertyPage eventDerivedNetworkFieldsPropertyPage1;
        private ESRI.Solutions.AdvancedLRS.UI.Wizard.Header header3;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TableLayoutPanel pnlExternalEvent;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label5;
    }
}
