using System.Windows.Forms;
using ESRI.Solutions.RoadsAndHighways.Core.Helpers;

namespace ESRI.Solutions.RoadsAndHighways.UI.Forms
{
    partial class RealignRouteForm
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RealignRouteForm));
            this.routeParametersControl = new ESRI.Solutions.RoadsAndHighways.UI.Forms.RouteParametersControl();
            this.gbxNewMeasures = new System.Windows.Forms.GroupBox();
            this.tableLayoutPanelNewMeasures = new System.Windows.Forms.TableLayoutPanel();
            this.lblNewFromMeasure = new System.Windows.Forms.Label();
            this.txtNewFromMeasure = new System.Windows.Forms.TextBox();
            this.lblNewToMeasure = new System.Windows.Forms.Label();
            this.txtNewToMeasure = new System.Windows.Forms.TextBox();
            this.cbxDoNotApplyEventBehaviors = new System.Windows.Forms.CheckBox();
            this.flowLayoutPanelButtons = new System.Windows.Forms.FlowLayoutPanel();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.statusStripStatus = new System.Windows.Forms.StatusStrip();
            this.toolStripStatusLabel1 = new System.Windows.Forms.ToolStripStatusLabel();
            this.gbxNewMeasures.SuspendLayout();
            this.tableLayoutPanelNewMeasures.SuspendLayout();
            this.flowLayoutPanelButtons.SuspendLayout();
            this.tableLayoutPanel.SuspendLayout();
            this.statusStripStatus.SuspendLayout();
            this.SuspendLayout();
            // 
            // routeParametersControl
            // 
            this.routeParametersControl.ActivityType = ESRI.Solutions.AdvancedLRS.Core.ActivityTypes.RealignRoute;
            this.routeParametersControl.AutoSize = true;
            this.routeParametersControl.CalculateFromMVisible = false;
            this.routeParametersControl.CalculateToMVisible = false;
            this.routeParametersControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.routeParametersControl.IsDisplayMeasureGraphics = true;
            this.routeParametersControl.TreatMissingMeasureGraphicsAsError = true;
            this.routeParametersControl.Name = "routeParametersControl";
            this.routeParametersControl.NoSelectedGeometryError = global::ESRI.Solutions.RoadsAndHighways.UI.Properties.Resources.NoCenterlinesSelected;
            this.routeParametersControl.RouteStartEndVisible = true;
            this.routeParametersControl.UseWholeRouteVisible = false;
            // 
            // lblNewFromMeasure
            // 
            resources.ApplyResources(this.lblNewFromMeasure, "lblNewFromMeasure");
            this.lblNewFromMeasure.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.lblNewFromMeasure.AutoSize = true;
            this.lblNewFromMeasure.Name = "lblNewFromMeasure";
            // 
            // txtNewFromMeasure
            // 
            this.txtNewFromMeasure.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtNewFromMeasure.Name = "txtNewFromMeasure";
            // 
            // lblNewToMeasure
            // 
            resources.ApplyResources(this.lblNewToMeasure, "lblNewToMeasure");
            this.lblNewToMeasure.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.lblNewToMeasure.AutoSize = true;
            this.lblNewToMeasure.Name = "lblNewToMeasure";
            // 
            // txtNewToMeasure
            // 
            this.txtNewToMeasure.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtNewToMeasure.Name = "txtNewToMeasure";
            // 
            // tableLayoutPanelNewMeasures
            // 
            resources.ApplyResources(this.tableLayoutPanelNewMeasures, "tableLayoutPanelNewMeasures");
            this.tableLayoutPanelNewMeasures.AutoSize = true;
            this.tableLayoutPanelNewMeasures.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanelNewMeasures.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanelNewMeasures.Controls.Add(this.lblNewFromMeasure, 0, 0);
            this.tableLayoutPanelNewMeasures.Controls.Add(this.txtNewFromMeasure, 1, 0);
            this.tableLayoutPanelNewMeasures.Controls.Add(this.lblNewToMeasure, 0, 1);
            this.tableLayoutPanelNewMeasures.Controls.Add(this.txtNewToMeasure, 1, 1);
            this.tableLayoutPanelNewMeasures.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanelNewMeasures.Name = "tableLayoutPanelNewMeasures";
            this.tableLayoutPanelNewMeasures.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanelNewMeasures.RowStyles.Add(new System.Windows.Forms.RowStyle());
            // 
            // gbxNewMeasures
            // 
            resources.ApplyResources(this.gbxNewMeasures, "gbxNewMeasures");
            this.gbxNewMeasures.AutoSize = true;
            this.gbxNewMeasures.Controls.Add(this.tableLayoutPanelNewMeasures);
            this.gbxNewMeasures.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gbxNewMeasures.Name = "gbxNewMeasures";
            // 
            // cbxDoNotApplyEventBehaviors
            // 
            resources.ApplyResources(this.cbxDoNotApplyEventBehaviors, "cbxDoNotApplyEventBehaviors");
            this.cbxDoNotApplyEventBehaviors.AutoSize = true;
            this.cbxDoNotApplyEventBehaviors.Name = "cbxDoNotApplyEventBehaviors";
            this.cbxDoNotApplyEventBehaviors.UseVisualStyleBackColor = true;
            // 
            // btnOK
            // 
            resources.ApplyResources(this.btnOK, "btnOK");
            this.btnOK.Name = "btnOK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // flowLayoutPanelButtons
            // 
            this.flowLayoutPanelButtons.AutoSize = true;
            this.flowLayoutPanelButtons.Dock = System.Windows.Forms.DockStyle.Fill;
            this.flowLayoutPanelButtons.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
            this.flowLayoutPanelButtons.Controls.Add(this.btnCancel);
            this.flowLayoutPanelButtons.Controls.Add(this.btnOK);
            this.flowLayoutPanelButtons.Name = "flowLayoutPanelButtons";
            // 
            // tableLayoutPanel
            // 
            resources.ApplyResources(this.tableLayoutPanel, "tableLayoutPanel");
            this.tableLayoutPanel.AutoSize = true;
            this.tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel.Controls.Add(this.routeParametersControl, 0, 0);
            this.tableLayoutPanel.Controls.Add(this.gbxNewMeasures, 0, 1);
            this.tableLayoutPanel.Controls.Add(this.cbxDoNotApplyEventBehaviors, 0, 2);
            this.tableLayoutPanel.Controls.Add(this.flowLayoutPanelButtons, 0, 3);
            this.tableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel.Name = "tableLayoutPanel";
            this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            // 
            // statusStripStatus
            // 
            this.statusStripStatus.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripStatusLabel1});
            this.statusStripStatus.Name = "statusStripStatus";
            // 
            // toolStripStatusLabel1
            // 
            this.toolStripStatusLabel1.Name = "toolStripStatusLabel1";
            this.toolStripStatusLabel1.Spring = true;
            this.toolStripStatusLabel1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // RealignRouteForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.Controls.Add(this.tableLayoutPanel);
            this.Controls.Add(this.statusStripStatus);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.Name = "RealignRouteForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = CorePublicConsts.ActivityNameRealignRoute;
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.RealignRouteForm_FormClosed);
            this.Load += new System.EventHandler(this.RealignRouteForm_Load);
            this.tableLayoutPanelNewMeasures.ResumeLayout(false);
            this.tableLayoutPanelNewMeasures.PerformLayout();
            this.gbxNewMeasures.ResumeLayout(false);
            this.gbxNewMeasures.PerformLayout();
            this.flowLayoutPanelButtons.ResumeLayout(false);
            this.flowLayoutPanelButtons.PerformLayout();
            this.tableLayoutPanel.ResumeLayout(false);
            this.tableLayoutPanel.PerformLayout();
            this.statusStripStatus.ResumeLayout(false);
            this.statusStripStatus.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private RouteParametersControl routeParametersControl;
        private GroupBox gbxNewMeasures;
        private TableLayoutPanel tableLayoutPanelNewMeasures;
        private Label lblNewFromMeasure;
        private TextBox txtNewFromMeasure;
        private Label lblNewToMeasure;
        private TextBox txtNewToMeasure;
        private CheckBox cbxDoNotApplyEventBehaviors;
        private FlowLayoutPanel flowLayoutPanelButtons;
        private Button btnOK;
        private Button btnCancel;
        private TableLayoutPanel tableLayoutPanel;
        private StatusStrip statusStripStatus;
        private ToolStripStatusLabel toolStripStatusLabel1;
    }
}
