using System.Windows.Forms;

namespace ESRI.Solutions.AdvancedLRS.UI
{
    partial class EventPropertiesForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EventPropertiesForm));
            this.btnApply = new System.Windows.Forms.Button();
            this.btnOk = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.PerpendicularOffset = new System.Windows.Forms.TabPage();
            this.eventLateralOffsetPropertyPage1 = new ESRI.Solutions.AdvancedLRS.UI.EventLateralOffsetPropertyPage();
            this.Referents = new System.Windows.Forms.TabPage();
            this.eventReferentLocationFieldsPropertyPage1 = new ESRI.Solutions.AdvancedLRS.UI.EventReferentLocationFieldsPropertyPage();
            this.General = new System.Windows.Forms.TabPage();
            this.eventDefinitionNamePropertyPage1 = new ESRI.Solutions.AdvancedLRS.UI.EventDefinitionNamePropertyPage();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.Properties = new System.Windows.Forms.TabPage();
            this.eventFeatureClassFieldsPropertyPage1 = new ESRI.Solutions.AdvancedLRS.UI.EventFeatureClassFieldsPropertyPage();
            this.DerivedMeasures = new System.Windows.Forms.TabPage();
            this.eventDerivedNetworkFieldsPropertyPage1 = new ESRI.Solutions.AdvancedLRS.UI.EventDerivedNetworkFieldsPropertyPage();
            this.Stationing = new System.Windows.Forms.TabPage();
            this.eventStationingFieldsPropertyPage1 = new ESRI.Solutions.AdvancedLRS.UI.EventStationingFieldsPropertyPage();
            this.Behaviors = new System.Windows.Forms.TabPage();
            this.eventBehaviorRulesPropertyPage1 = new ESRI.Solutions.AdvancedLRS.UI.EventBehaviorRulesPropertyPage();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.PerpendicularOffset.SuspendLayout();
            this.Referents.SuspendLayout();
            this.General.SuspendLayout();
            this.tabControl1.SuspendLayout();
            this.Properties.SuspendLayout();
            this.DerivedMeasures.SuspendLayout();
            this.Stationing.SuspendLayout();
            this.Behaviors.SuspendLayout();
            this.flowLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnApply
            // 
            resources.ApplyResources(this.btnApply, "btnApply");
            this.btnApply.Name = "btnApply";
            this.btnApply.UseVisualStyleBackColor = true;
            this.btnApply.Click += new System.EventHandler(this.btnApply_Click);
            // 
            // btnOk
            // 
            resources.ApplyResources(this.btnOk, "btnOk");
            this.btnOk.Name = "btnOk";
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // btnCancel
            // 
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // PerpendicularOffset
            // 
            this.PerpendicularOffset.Controls.Add(this.eventLateralOffsetPropertyPage1);
            resources.ApplyResources(this.PerpendicularOffset, "PerpendicularOffset");
            this.PerpendicularOffset.Name = "PerpendicularOffset";
            this.PerpendicularOffset.UseVisualStyleBackColor = true;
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
            // Referents
            // 
            this.Referents.Controls.Add(this.eventReferentLocationFieldsPropertyPage1);
            resources.ApplyResources(this.Referents, "Referents");
            this.Referents.Name = "Referents";
            this.Referents.UseVisualStyleBackColor = true;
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
            // General
            // 
            this.General.Controls.Add(this.eventDefinitionNamePropertyPage1);
            resources.ApplyResources(this.General, "General");
            this.General.Name = "General";
            this.General.UseVisualStyleBackColor = true;
            // 
            // eventDefinitionNamePropertyPage1
            // 
            resources.ApplyResources(this.eventDefinitionNamePropertyPage1, "eventDefinitionNamePropertyPage1");
            this.eventDefinitionNamePropertyPage1.IsNewEvent = false;
            this.eventDefinitionNamePropertyPage1.LRS = null;
            this.eventDefinitionNamePropertyPage1.Name = "eventDefinitionNamePropertyPage1";
            this.eventDefinitionNamePropertyPage1.Networks = null;
            this.eventDefinitionNamePropertyPage1.ParentNetwork = null;
            this.eventDefinitionNamePropertyPage1.ResultedEvent = null;
            this.eventDefinitionNamePropertyPage1.NetworkChanged += new ESRI.Solutions.AdvancedLRS.UI.Controls.NetworkChangeEventHandler(this.eventDefinitionNamePropertyPage1_NetworkChanged);
            // 
            // tabControl1
            // 
            resources.ApplyResources(this.tabControl1, "tabControl1");
            this.tabControl1.Controls.Add(this.General);
            this.tabControl1.Controls.Add(this.Properties);
            this.tabControl1.Controls.Add(this.DerivedMeasures);
            this.tabControl1.Controls.Add(this.Stationing);
            this.tabControl1.Controls.Add(this.Referents);
            this.tabControl1.Controls.Add(this.Behaviors);
            this.tabControl1.Controls.Add(this.PerpendicularOffset);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.TabStop = false;
            // 
            // Properties
            // 
            this.Properties.Controls.Add(this.eventFeatureClassFieldsPropertyPage1);
            resources.ApplyResources(this.Properties, "Properties");
            this.Properties.Name = "Properties";
            this.Properties.UseVisualStyleBackColor = true;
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
            // DerivedMeasures
            // 
            this.DerivedMeasures.Controls.Add(this.eventDerivedNetworkFieldsPropertyPage1);
            resources.ApplyResources(this.DerivedMeasures, "DerivedMeasures");
            this.DerivedMeasures.Name = "DerivedMeasures";
            this.DerivedMeasures.UseVisualStyleBackColor = true;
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
            // Stationing
            // 
            this.Stationing.Controls.Add(this.eventStationingFieldsPropertyPage1);
            resources.ApplyResources(this.Stationing, "Stationing");
            this.Stationing.Name = "Stationing";
            this.Stationing.UseVisualStyleBackColor = true;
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
            // Behaviors
            // 
            this.Behaviors.Controls.Add(this.eventBehaviorRulesPropertyPage1);
            resources.ApplyResources(this.Behaviors, "Behaviors");
            this.Behaviors.Name = "Behaviors";
            this.Behaviors.UseVisualStyleBackColor = true;
            // 
            // eventBehaviorRulesPropertyPage1
            // 
            resources.ApplyResources(this.eventBehaviorRulesPropertyPage1, "eventBehaviorRulesPropertyPage1");
            this.eventBehaviorRulesPropertyPage1.EventName = null;
            this.eventBehaviorRulesPropertyPage1.IsPointEvent = false;
            this.eventBehaviorRulesPropertyPage1.EventTableId = new System.Guid("00000000-0000-0000-0000-000000000000");
            this.eventBehaviorRulesPropertyPage1.IsEventLayerVisible = true;
            this.eventBehaviorRulesPropertyPage1.LRS = null;
            this.eventBehaviorRulesPropertyPage1.Name = "eventBehaviorRulesPropertyPage1";
            this.eventBehaviorRulesPropertyPage1.NetworkId = 0;
            // 
            // flowLayoutPanel1
            // 
            resources.ApplyResources(this.flowLayoutPanel1, "flowLayoutPanel1");
            this.flowLayoutPanel1.Controls.Add(this.btnApply);
            this.flowLayoutPanel1.Controls.Add(this.btnCancel);
            this.flowLayoutPanel1.Controls.Add(this.btnOk);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            // 
            // EventPropertiesForm
            // 
            this.AcceptButton = this.btnOk;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.Controls.Add(this.flowLayoutPanel1);
            this.Controls.Add(this.tabControl1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "EventPropertiesForm";
            this.ShowInTaskbar = false;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.EventPropertiesForm_FormClosing);
            this.PerpendicularOffset.ResumeLayout(false);
            this.Referents.ResumeLayout(false);
            this.General.ResumeLayout(false);
            this.tabControl1.ResumeLayout(false);
            this.Properties.ResumeLayout(false);
            this.DerivedMeasures.ResumeLayout(false);
            this.Stationing.ResumeLayout(false);
            this.Behaviors.ResumeLayout(false);
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private Button btnOk;
        private Button btnCancel;
        private Button btnApply;
        private TabPage PerpendicularOffset;
        private TabPage Referents;
        private TabPage General;
        private TabControl tabControl1;
        private TabPage Behaviors;
        private TabPage Stationing;
        private EventLateralOffsetPropertyPage eventLateralOffsetPropertyPage1;
        private EventReferentLocationFieldsPropertyPage eventReferentLocationFieldsPropertyPage1;
        private EventStationingFieldsPropertyPage eventStationingFieldsPropertyPage1;
        private EventBehaviorRulesPropertyPage eventBehaviorRulesPropertyPage1;
        private EventDefinitionNamePropertyPage eventDefinitionNamePropertyPage1;
        private TabPage Properties;
        private EventFeatureClassFieldsPropertyPage eventFeatureClassFieldsPropertyPage1;
        private TabPage DerivedMeasures;
        private EventDerivedNetworkFieldsPropertyPage eventDerivedNetworkFieldsPropertyPage1;
        private FlowLayoutPanel flowLayoutPanel1;
    }
}
