namespace ESRI.Solutions.AdvancedLRS.UI
{
    partial class NetworkPropertiesForm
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NetworkPropertiesForm));
            this.btnApply = new System.Windows.Forms.Button();
            this.btnOk = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.tabPage6_Calibration = new System.Windows.Forms.TabPage();
            this.networkGapPropertiesControl1 = new NetworkGapPropertiesControl();
            this.tabPage5_RouteDominance = new System.Windows.Forms.TabPage();
            this.routePriorityControl1 = new RoutePriorityControl();
            this.tabPage4_Padding = new System.Windows.Forms.TabPage();
            this.fieldPaddingControl1 = new FieldPaddingControl();
            this.tabPage3_RouteId = new System.Windows.Forms.TabPage();
            this.networkRouteIdControl1 = new NetworkRouteIdControl();
            this.tabPage1_General = new System.Windows.Forms.TabPage();
            this.networkGeneralPropertiesControl1 = new NetworkGeneralPropertiesControl();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPage2_Columns = new System.Windows.Forms.TabPage();
            this.networkColumnsControl1 = new NetworkColumnsControl();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.tabPage6_Calibration.SuspendLayout();
            this.tabPage5_RouteDominance.SuspendLayout();
            this.tabPage4_Padding.SuspendLayout();
            this.tabPage3_RouteId.SuspendLayout();
            this.tabPage1_General.SuspendLayout();
            this.tabControl1.SuspendLayout();
            this.tabPage2_Columns.SuspendLayout();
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
            // tabPage6_Calibration
            // 
            this.tabPage6_Calibration.Controls.Add(this.networkGapPropertiesControl1);
            resources.ApplyResources(this.tabPage6_Calibration, "tabPage6_Calibration");
            this.tabPage6_Calibration.Name = "tabPage6_Calibration";
            this.tabPage6_Calibration.UseVisualStyleBackColor = true;
            // 
            // networkGapPropertiesControl1
            // 
            resources.ApplyResources(this.networkGapPropertiesControl1, "networkGapPropertiesControl1");
            this.networkGapPropertiesControl1.Name = "networkGapPropertiesControl1";
            // 
            // tabPage5_RouteDominance
            // 
            this.tabPage5_RouteDominance.Controls.Add(this.routePriorityControl1);
            resources.ApplyResources(this.tabPage5_RouteDominance, "tabPage5_RouteDominance");
            this.tabPage5_RouteDominance.Name = "tabPage5_RouteDominance";
            this.tabPage5_RouteDominance.UseVisualStyleBackColor = true;
            // 
            // routePriorityControl1
            // 
            resources.ApplyResources(this.routePriorityControl1, "routePriorityControl1");
            this.routePriorityControl1.Name = "routePriorityControl1";
            // 
            // tabPage4_Padding
            // 
            this.tabPage4_Padding.Controls.Add(this.fieldPaddingControl1);
            resources.ApplyResources(this.tabPage4_Padding, "tabPage4_Padding");
            this.tabPage4_Padding.Name = "tabPage4_Padding";
            this.tabPage4_Padding.UseVisualStyleBackColor = true;
            // 
            // fieldPaddingControl1
            // 
            resources.ApplyResources(this.fieldPaddingControl1, "fieldPaddingControl1");
            this.fieldPaddingControl1.Name = "fieldPaddingControl1";
            // 
            // tabPage3_RouteId
            // 
            this.tabPage3_RouteId.Controls.Add(this.networkRouteIdControl1);
            resources.ApplyResources(this.tabPage3_RouteId, "tabPage3_RouteId");
            this.tabPage3_RouteId.Name = "tabPage3_RouteId";
            this.tabPage3_RouteId.UseVisualStyleBackColor = true;
            // 
            // networkRouteIdControl1
            // 
            resources.ApplyResources(this.networkRouteIdControl1, "networkRouteIdControl1");
            this.networkRouteIdControl1.Name = "networkRouteIdControl1";
            // 
            // tabPage1_General
            // 
            this.tabPage1_General.Controls.Add(this.networkGeneralPropertiesControl1);
            resources.ApplyResources(this.tabPage1_General, "tabPage1_General");
            this.tabPage1_General.Name = "tabPage1_General";
            this.tabPage1_General.UseVisualStyleBackColor = true;
            // 
            // networkGeneralPropertiesControl1
            // 
            resources.ApplyResources(this.networkGeneralPropertiesControl1, "networkGeneralPropertiesControl1");
            this.networkGeneralPropertiesControl1.Name = "networkGeneralPropertiesControl1";
            // 
            // tabControl1
            // 
            resources.ApplyResources(this.tabControl1, "tabControl1");
            this.tabControl1.Controls.Add(this.tabPage1_General);
            this.tabControl1.Controls.Add(this.tabPage2_Columns);
            this.tabControl1.Controls.Add(this.tabPage3_RouteId);
            this.tabControl1.Controls.Add(this.tabPage4_Padding);
            this.tabControl1.Controls.Add(this.tabPage5_RouteDominance);
            this.tabControl1.Controls.Add(this.tabPage6_Calibration);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.TabStop = false;
            this.tabControl1.Selecting += new System.Windows.Forms.TabControlCancelEventHandler(this.tabControl1_Selecting);
            // 
            // tabPage2_Columns
            // 
            this.tabPage2_Columns.Controls.Add(this.networkColumnsControl1);
            resources.ApplyResources(this.tabPage2_Columns, "tabPage2_Columns");
            this.tabPage2_Columns.Name = "tabPage2_Columns";
            this.tabPage2_Columns.UseVisualStyleBackColor = true;
            // 
            // networkColumnsControl1
            // 
            resources.ApplyResources(this.networkColumnsControl1, "networkColumnsControl1");
            this.networkColumnsControl1.Name = "networkColumnsControl1";
            // 
            // flowLayoutPanel1
            // 
            resources.ApplyResources(this.flowLayoutPanel1, "flowLayoutPanel1");
            this.flowLayoutPanel1.Controls.Add(this.btnApply);
            this.flowLayoutPanel1.Controls.Add(this.btnCancel);
            this.flowLayoutPanel1.Controls.Add(this.btnOk);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            // 
            // NetworkPropertiesForm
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
            this.Name = "NetworkPropertiesForm";
            this.ShowInTaskbar = false;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.NetworkPropertiesForm_FormClosing);
            this.Load += new System.EventHandler(this.CreateNewNetworkForm_Load);
            this.tabPage6_Calibration.ResumeLayout(false);
            this.tabPage6_Calibration.PerformLayout();
            this.tabPage5_RouteDominance.ResumeLayout(false);
            this.tabPage4_Padding.ResumeLayout(false);
            this.tabPage3_RouteId.ResumeLayout(false);
            this.tabPage1_General.ResumeLayout(false);
            this.tabPage1_General.PerformLayout();
            this.tabControl1.ResumeLayout(false);
            this.tabPage2_Columns.ResumeLayout(false);
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Button btnOk;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnApply;
        private System.Windows.Forms.TabPage tabPage6_Calibration;
        private NetworkGapPropertiesControl networkGapPropertiesControl1;
        private System.Windows.Forms.TabPage tabPage5_RouteDominance;
        private RoutePriorityControl routePriorityControl1;
        private System.Windows.Forms.TabPage tabPage4_Padding;
        private FieldPaddingControl fieldPaddingControl1;
        private System.Windows.Forms.TabPage tabPage3_RouteId;
        private NetworkRouteIdControl networkRouteIdControl1;
        private System.Windows.Forms.TabPage tabPage1_General;
        private NetworkGeneralPropertiesControl networkGeneralPropertiesControl1;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tabPage2_Columns;
        private NetworkColumnsControl networkColumnsControl1;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
    }
}
