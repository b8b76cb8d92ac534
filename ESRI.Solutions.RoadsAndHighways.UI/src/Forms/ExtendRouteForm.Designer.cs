using System.Windows.Forms;
using ESRI.Solutions.RoadsAndHighways.Core.Helpers;

namespace ESRI.Solutions.RoadsAndHighways.UI.Forms
{
    partial class ExtendRouteForm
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ExtendRouteForm));
            this.routeParametersControl = new ESRI.Solutions.RoadsAndHighways.UI.Forms.RouteParametersControl();
            this.cbxDoNotApplyEventBehaviors = new System.Windows.Forms.CheckBox();
            this.flowLayoutPanelButtons = new System.Windows.Forms.FlowLayoutPanel();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.statusStripStatus = new System.Windows.Forms.StatusStrip();
            this.toolStripStatusLabel1 = new System.Windows.Forms.ToolStripStatusLabel();
            this.flowLayoutPanelButtons.SuspendLayout();
            this.tableLayoutPanel.SuspendLayout();
            this.statusStripStatus.SuspendLayout();
            this.SuspendLayout();
            // 
            // routeParametersControl
            // 
            this.routeParametersControl.ActivityType = ESRI.Solutions.AdvancedLRS.Core.ActivityTypes.ExtendRoute;
            this.routeParametersControl.AutoSize = true;
            this.routeParametersControl.CalculateFromMVisible = true;
            this.routeParametersControl.CalculateToMVisible = true;
            this.routeParametersControl.Dock = System.Windows.Forms.DockStyle.Fill;
            // The added part lies off the route, so its measures have no location to mark.
            this.routeParametersControl.IsDisplayMeasureGraphics = false;
            this.routeParametersControl.TreatMissingMeasureGraphicsAsError = false;
            this.routeParametersControl.Name = "routeParametersControl";
            this.routeParametersControl.NoSelectedGeometryError = global::ESRI.Solutions.RoadsAndHighways.UI.Properties.Resources.NoCenterlinesSelected;
            this.routeParametersControl.RouteStartEndVisible = true;
            this.routeParametersControl.UseWholeRouteVisible = false;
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
            this.tableLayoutPanel.Controls.Add(this.cbxDoNotApplyEventBehaviors, 0, 1);
            this.tableLayoutPanel.Controls.Add(this.flowLayoutPanelButtons, 0, 2);
            this.tableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel.Name = "tableLayoutPanel";
            this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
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
            // ExtendRouteForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.Controls.Add(this.tableLayoutPanel);
            this.Controls.Add(this.statusStripStatus);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.Name = "ExtendRouteForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = CorePublicConsts.ActivityNameExtendRoute;
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.ExtendRouteForm_FormClosed);
            this.Load += new System.EventHandler(this.ExtendRouteForm_Load);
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
        private CheckBox cbxDoNotApplyEventBehaviors;
        private FlowLayoutPanel flowLayoutPanelButtons;
        private Button btnOK;
        private Button btnCancel;
        private TableLayoutPanel tableLayoutPanel;
        private StatusStrip statusStripStatus;
        private ToolStripStatusLabel toolStripStatusLabel1;
    }
}
