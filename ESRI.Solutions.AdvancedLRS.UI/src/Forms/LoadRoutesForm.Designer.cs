namespace ESRI.Solutions.AdvancedLRS.UI.Forms
{
    partial class LoadRoutesForm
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LoadRoutesForm));
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.lblPolylineFC = new System.Windows.Forms.Label();
            this.txtPolylineFC = new System.Windows.Forms.TextBox();
            this.btnBrowse = new System.Windows.Forms.Button();
            this.lblRouteIdField = new System.Windows.Forms.Label();
            this.cboRouteIdField = new System.Windows.Forms.ComboBox();
            this.lblFromDateField = new System.Windows.Forms.Label();
            this.cboFromDateField = new System.Windows.Forms.ComboBox();
            this.lblToDateField = new System.Windows.Forms.Label();
            this.cboToDateField = new System.Windows.Forms.ComboBox();
            this.dgvExtraColumns = new System.Windows.Forms.DataGridView();
            this.colSourceField = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colNetworkField = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.chkAllowOverlaps = new System.Windows.Forms.CheckBox();
            this.chkCheckMalformedRouteIds = new System.Windows.Forms.CheckBox();
            this.lblProgress = new System.Windows.Forms.Label();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnLoad = new System.Windows.Forms.Button();
            this.btnCheckDuplicates = new System.Windows.Forms.Button();
            this.tableLayoutPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvExtraColumns)).BeginInit();
            this.flowLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.AutoSize));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.AutoSize));
            this.tableLayoutPanel1.Controls.Add(this.lblPolylineFC, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.txtPolylineFC, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.btnBrowse, 2, 0);
            this.tableLayoutPanel1.Controls.Add(this.lblRouteIdField, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.cboRouteIdField, 1, 1);
            this.tableLayoutPanel1.Controls.Add(this.lblFromDateField, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.cboFromDateField, 1, 2);
            this.tableLayoutPanel1.Controls.Add(this.lblToDateField, 0, 3);
            this.tableLayoutPanel1.Controls.Add(this.cboToDateField, 1, 3);
            this.tableLayoutPanel1.Controls.Add(this.dgvExtraColumns, 0, 4);
            this.tableLayoutPanel1.Controls.Add(this.chkAllowOverlaps, 0, 5);
            this.tableLayoutPanel1.Controls.Add(this.chkCheckMalformedRouteIds, 0, 6);
            this.tableLayoutPanel1.Controls.Add(this.lblProgress, 0, 7);
            this.tableLayoutPanel1.Controls.Add(this.progressBar, 0, 8);
            this.tableLayoutPanel1.Controls.Add(this.flowLayoutPanel1, 0, 9);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.Padding = new System.Windows.Forms.Padding(8);
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.tableLayoutPanel1.SetColumnSpan(this.cboRouteIdField, 2);
            this.tableLayoutPanel1.SetColumnSpan(this.cboFromDateField, 2);
            this.tableLayoutPanel1.SetColumnSpan(this.cboToDateField, 2);
            this.tableLayoutPanel1.SetColumnSpan(this.dgvExtraColumns, 3);
            this.tableLayoutPanel1.SetColumnSpan(this.chkAllowOverlaps, 3);
            this.tableLayoutPanel1.SetColumnSpan(this.chkCheckMalformedRouteIds, 3);
            this.tableLayoutPanel1.SetColumnSpan(this.lblProgress, 3);
            this.tableLayoutPanel1.SetColumnSpan(this.progressBar, 3);
            this.tableLayoutPanel1.SetColumnSpan(this.flowLayoutPanel1, 3);
            // 
            // lblPolylineFC
            // 
            this.lblPolylineFC.Anchor = System.Windows.Forms.AnchorStyles.Left;
            resources.ApplyResources(this.lblPolylineFC, "lblPolylineFC");
            this.lblPolylineFC.AutoSize = true;
            this.lblPolylineFC.Name = "lblPolylineFC";
            // 
            // txtPolylineFC
            // 
            resources.ApplyResources(this.txtPolylineFC, "txtPolylineFC");
            this.txtPolylineFC.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtPolylineFC.Name = "txtPolylineFC";
            this.txtPolylineFC.ReadOnly = true;
            // 
            // btnBrowse
            // 
            resources.ApplyResources(this.btnBrowse, "btnBrowse");
            this.btnBrowse.Name = "btnBrowse";
            this.btnBrowse.UseVisualStyleBackColor = true;
            this.btnBrowse.Click += new System.EventHandler(this.btnBrowse_Click);
            // 
            // lblRouteIdField
            // 
            this.lblRouteIdField.Anchor = System.Windows.Forms.AnchorStyles.Left;
            resources.ApplyResources(this.lblRouteIdField, "lblRouteIdField");
            this.lblRouteIdField.AutoSize = true;
            this.lblRouteIdField.Name = "lblRouteIdField";
            this.lblRouteIdField.Text = global::ESRI.Solutions.AdvancedLRS.UI.Properties.Resources.RouteIDFieldNameLabel;
            // 
            // cboRouteIdField
            // 
            resources.ApplyResources(this.cboRouteIdField, "cboRouteIdField");
            this.cboRouteIdField.Dock = System.Windows.Forms.DockStyle.Fill;
            this.cboRouteIdField.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboRouteIdField.Name = "cboRouteIdField";
            this.cboRouteIdField.SelectedIndexChanged += new System.EventHandler(this.fieldSelection_Changed);
            // 
            // lblFromDateField
            // 
            this.lblFromDateField.Anchor = System.Windows.Forms.AnchorStyles.Left;
            resources.ApplyResources(this.lblFromDateField, "lblFromDateField");
            this.lblFromDateField.AutoSize = true;
            this.lblFromDateField.Name = "lblFromDateField";
            this.lblFromDateField.Text = global::ESRI.Solutions.AdvancedLRS.UI.Properties.Resources.FromDate;
            // 
            // cboFromDateField
            // 
            resources.ApplyResources(this.cboFromDateField, "cboFromDateField");
            this.cboFromDateField.Dock = System.Windows.Forms.DockStyle.Fill;
            this.cboFromDateField.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboFromDateField.Name = "cboFromDateField";
            this.cboFromDateField.SelectedIndexChanged += new System.EventHandler(this.fieldSelection_Changed);
            // 
            // lblToDateField
            // 
            this.lblToDateField.Anchor = System.Windows.Forms.AnchorStyles.Left;
            resources.ApplyResources(this.lblToDateField, "lblToDateField");
            this.lblToDateField.AutoSize = true;
            this.lblToDateField.Name = "lblToDateField";
            this.lblToDateField.Text = global::ESRI.Solutions.AdvancedLRS.UI.Properties.Resources.ToDate;
            // 
            // cboToDateField
            // 
            resources.ApplyResources(this.cboToDateField, "cboToDateField");
            this.cboToDateField.Dock = System.Windows.Forms.DockStyle.Fill;
            this.cboToDateField.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboToDateField.Name = "cboToDateField";
            this.cboToDateField.SelectedIndexChanged += new System.EventHandler(this.fieldSelection_Changed);
            // 
            // dgvExtraColumns
            // 
            this.dgvExtraColumns.AllowUserToAddRows = false;
            this.dgvExtraColumns.AllowUserToDeleteRows = false;
            this.dgvExtraColumns.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.dgvExtraColumns.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.colSourceField,
            this.colNetworkField});
            resources.ApplyResources(this.dgvExtraColumns, "dgvExtraColumns");
            this.dgvExtraColumns.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgvExtraColumns.EditMode = System.Windows.Forms.DataGridViewEditMode.EditOnEnter;
            this.dgvExtraColumns.Name = "dgvExtraColumns";
            this.dgvExtraColumns.RowHeadersVisible = false;
            // 
            // colSourceField
            // 
            resources.ApplyResources(this.colSourceField, "colSourceField");
            this.colSourceField.Name = "colSourceField";
            this.colSourceField.ReadOnly = true;
            // 
            // colNetworkField
            // 
            resources.ApplyResources(this.colNetworkField, "colNetworkField");
            this.colNetworkField.Name = "colNetworkField";
            // 
            // chkAllowOverlaps
            // 
            resources.ApplyResources(this.chkAllowOverlaps, "chkAllowOverlaps");
            this.chkAllowOverlaps.AutoSize = true;
            this.chkAllowOverlaps.Name = "chkAllowOverlaps";
            this.chkAllowOverlaps.UseVisualStyleBackColor = true;
            // 
            // chkCheckMalformedRouteIds
            // 
            resources.ApplyResources(this.chkCheckMalformedRouteIds, "chkCheckMalformedRouteIds");
            this.chkCheckMalformedRouteIds.AutoSize = true;
            this.chkCheckMalformedRouteIds.Checked = true;
            this.chkCheckMalformedRouteIds.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkCheckMalformedRouteIds.Name = "chkCheckMalformedRouteIds";
            this.chkCheckMalformedRouteIds.UseVisualStyleBackColor = true;
            // 
            // lblProgress
            // 
            resources.ApplyResources(this.lblProgress, "lblProgress");
            this.lblProgress.AutoSize = true;
            this.lblProgress.Name = "lblProgress";
            // 
            // progressBar
            // 
            resources.ApplyResources(this.progressBar, "progressBar");
            this.progressBar.Dock = System.Windows.Forms.DockStyle.Fill;
            this.progressBar.Name = "progressBar";
            this.progressBar.Step = 1;
            // 
            // flowLayoutPanel1
            // 
            resources.ApplyResources(this.flowLayoutPanel1, "flowLayoutPanel1");
            this.flowLayoutPanel1.AutoSize = true;
            this.flowLayoutPanel1.Controls.Add(this.btnCancel);
            this.flowLayoutPanel1.Controls.Add(this.btnLoad);
            this.flowLayoutPanel1.Controls.Add(this.btnCheckDuplicates);
            this.flowLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.flowLayoutPanel1.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            // 
            // btnCancel
            // 
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.AutoSize = true;
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Text = global::ESRI.Solutions.AdvancedLRS.UI.Properties.Resources.AmpCancel;
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnLoad
            // 
            resources.ApplyResources(this.btnLoad, "btnLoad");
            this.btnLoad.AutoSize = true;
            this.btnLoad.Name = "btnLoad";
            this.btnLoad.UseVisualStyleBackColor = true;
            this.btnLoad.Click += new System.EventHandler(this.btnLoad_Click);
            // 
            // btnCheckDuplicates
            // 
            resources.ApplyResources(this.btnCheckDuplicates, "btnCheckDuplicates");
            this.btnCheckDuplicates.AutoSize = true;
            this.btnCheckDuplicates.Name = "btnCheckDuplicates";
            this.btnCheckDuplicates.UseVisualStyleBackColor = true;
            this.btnCheckDuplicates.Click += new System.EventHandler(this.btnCheckDuplicates_Click);
            // 
            // LoadRoutesForm
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.tableLayoutPanel1);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "LoadRoutesForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.LoadRoutesForm_FormClosing);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvExtraColumns)).EndInit();
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.Label lblPolylineFC;
        private System.Windows.Forms.TextBox txtPolylineFC;
        private System.Windows.Forms.Button btnBrowse;
        private System.Windows.Forms.Label lblRouteIdField;
        private System.Windows.Forms.ComboBox cboRouteIdField;
        private System.Windows.Forms.Label lblFromDateField;
        private System.Windows.Forms.ComboBox cboFromDateField;
        private System.Windows.Forms.Label lblToDateField;
        private System.Windows.Forms.ComboBox cboToDateField;
        private System.Windows.Forms.DataGridView dgvExtraColumns;
        private System.Windows.Forms.DataGridViewTextBoxColumn colSourceField;
        private System.Windows.Forms.DataGridViewComboBoxColumn colNetworkField;
        private System.Windows.Forms.CheckBox chkAllowOverlaps;
        private System.Windows.Forms.CheckBox chkCheckMalformedRouteIds;
        private System.Windows.Forms.Label lblProgress;
        private System.Windows.Forms.ProgressBar progressBar;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnLoad;
        private System.Windows.Forms.Button btnCheckDuplicates;
    }
}
