namespace ESRI.Solutions.RoadsAndHighways.UI.Forms
{
    partial class ReassignRouteForm2
    {
        private System.ComponentModel.IContainer components = null;

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ReassignRouteForm2));
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.statusStripStatus = new System.Windows.Forms.StatusStrip();
            this.toolStripStatusLabel1 = new System.Windows.Forms.ToolStripStatusLabel();
            this.lblRouteId = new System.Windows.Forms.Label();
            this.txtRouteId = new System.Windows.Forms.TextBox();
            this.btnBack = new System.Windows.Forms.Button();
            this.grpRouteAttributes = new System.Windows.Forms.GroupBox();
            this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.btnClear = new System.Windows.Forms.Button();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.flowLayoutPanel2 = new System.Windows.Forms.FlowLayoutPanel();
            this.dgvRouteFields = new DataGridViewExt();
            this.columnFieldName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.columnMapTo = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.toolSelectRoute = new ESRI.Solutions.RoadsAndHighways.UI.Controls.ToolButton();
            this.statusStripStatus.SuspendLayout();
            this.grpRouteAttributes.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            this.flowLayoutPanel1.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.flowLayoutPanel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvRouteFields)).BeginInit();
            this.SuspendLayout();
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
            // statusStripStatus
            // 
            this.statusStripStatus.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripStatusLabel1});
            resources.ApplyResources(this.statusStripStatus, "statusStripStatus");
            this.statusStripStatus.Name = "statusStripStatus";
            // 
            // toolStripStatusLabel1
            // 
            this.toolStripStatusLabel1.Name = "toolStripStatusLabel1";
            resources.ApplyResources(this.toolStripStatusLabel1, "toolStripStatusLabel1");
            this.toolStripStatusLabel1.Spring = true;
            // 
            // lblRouteId
            // 
            resources.ApplyResources(this.lblRouteId, "lblRouteId");
            this.lblRouteId.ForeColor = System.Drawing.SystemColors.ControlText;
            this.lblRouteId.Name = "lblRouteId";
            // 
            // txtRouteId
            // 
            resources.ApplyResources(this.txtRouteId, "txtRouteId");
            this.txtRouteId.Name = "txtRouteId";
            this.txtRouteId.ReadOnly = true;
            this.txtRouteId.Tag = "Route ID";
            // 
            // btnBack
            // 
            resources.ApplyResources(this.btnBack, "btnBack");
            this.btnBack.DialogResult = System.Windows.Forms.DialogResult.Retry;
            this.btnBack.Name = "btnBack";
            this.btnBack.UseVisualStyleBackColor = true;
            this.btnBack.Click += new System.EventHandler(this.btnBack_Click);
            // 
            // grpRouteAttributes
            // 
            resources.ApplyResources(this.grpRouteAttributes, "grpRouteAttributes");
            this.tableLayoutPanel1.SetColumnSpan(this.grpRouteAttributes, 2);
            this.grpRouteAttributes.Controls.Add(this.tableLayoutPanel2);
            this.grpRouteAttributes.ForeColor = System.Drawing.Color.Blue;
            this.grpRouteAttributes.Name = "grpRouteAttributes";
            this.grpRouteAttributes.TabStop = false;
            // 
            // tableLayoutPanel2
            // 
            resources.ApplyResources(this.tableLayoutPanel2, "tableLayoutPanel2");
            this.tableLayoutPanel2.Controls.Add(this.lblRouteId, 0, 0);
            this.tableLayoutPanel2.Controls.Add(this.txtRouteId, 1, 0);
            this.tableLayoutPanel2.Controls.Add(this.dgvRouteFields, 0, 1);
            this.tableLayoutPanel2.Controls.Add(this.flowLayoutPanel1, 0, 2);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            // 
            // flowLayoutPanel1
            // 
            resources.ApplyResources(this.flowLayoutPanel1, "flowLayoutPanel1");
            this.tableLayoutPanel2.SetColumnSpan(this.flowLayoutPanel1, 2);
            this.flowLayoutPanel1.Controls.Add(this.toolSelectRoute);
            this.flowLayoutPanel1.Controls.Add(this.btnClear);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            // 
            // btnClear
            // 
            resources.ApplyResources(this.btnClear, "btnClear");
            this.btnClear.ForeColor = System.Drawing.SystemColors.ControlText;
            this.btnClear.Name = "btnClear";
            this.btnClear.UseVisualStyleBackColor = true;
            this.btnClear.Click += new System.EventHandler(this.btnClear_Click);
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.btnBack, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.flowLayoutPanel2, 1, 1);
            this.tableLayoutPanel1.Controls.Add(this.grpRouteAttributes, 0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // flowLayoutPanel2
            // 
            resources.ApplyResources(this.flowLayoutPanel2, "flowLayoutPanel2");
            this.flowLayoutPanel2.Controls.Add(this.btnCancel);
            this.flowLayoutPanel2.Controls.Add(this.btnOK);
            this.flowLayoutPanel2.Name = "flowLayoutPanel2";
            // 
            // dgvRouteFields
            // 
            this.dgvRouteFields.AllowUserToAddRows = false;
            this.dgvRouteFields.AllowUserToDeleteRows = false;
            this.dgvRouteFields.BackgroundColor = System.Drawing.SystemColors.Control;
            this.dgvRouteFields.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvRouteFields.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.columnFieldName,
            this.columnMapTo});
            this.tableLayoutPanel2.SetColumnSpan(this.dgvRouteFields, 2);
            resources.ApplyResources(this.dgvRouteFields, "dgvRouteFields");
            this.dgvRouteFields.Name = "dgvRouteFields";
            this.dgvRouteFields.CellValidating += new System.Windows.Forms.DataGridViewCellValidatingEventHandler(this.dgvRouteFields_CellValidating);
            this.dgvRouteFields.EditingControlShowing += new System.Windows.Forms.DataGridViewEditingControlShowingEventHandler(this.dgvRouteFields_EditingControlShowing);
            // 
            // columnFieldName
            // 
            resources.ApplyResources(this.columnFieldName, "columnFieldName");
            this.columnFieldName.Name = "columnFieldName";
            this.columnFieldName.ReadOnly = true;
            // 
            // columnMapTo
            // 
            this.columnMapTo.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            resources.ApplyResources(this.columnMapTo, "columnMapTo");
            this.columnMapTo.Name = "columnMapTo";
            this.columnMapTo.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.columnMapTo.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
            // 
            // toolSelectRoute
            // 
            resources.ApplyResources(this.toolSelectRoute, "toolSelectRoute");
            this.toolSelectRoute.ForeColor = System.Drawing.SystemColors.ControlText;
            this.toolSelectRoute.Image = ESRI.Solutions.RoadsAndHighways.UI.Properties.Resources.EyeDropper16;
            this.toolSelectRoute.IsActive = false;
            this.toolSelectRoute.Name = "toolSelectRoute";
            this.toolSelectRoute.Click += new System.EventHandler(this.toolSelectRoute_Click);
            // 
            // ReassignRouteForm2
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tableLayoutPanel1);
            this.Controls.Add(this.statusStripStatus);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.Name = "ReassignRouteForm2";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.ReassignRouteForm2_FormClosed);
            this.Load += new System.EventHandler(this.ReassignRouteForm2_Load);
            this.statusStripStatus.ResumeLayout(false);
            this.statusStripStatus.PerformLayout();
            this.grpRouteAttributes.ResumeLayout(false);
            this.grpRouteAttributes.PerformLayout();
            this.tableLayoutPanel2.ResumeLayout(false);
            this.tableLayoutPanel2.PerformLayout();
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.PerformLayout();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.flowLayoutPanel2.ResumeLayout(false);
            this.flowLayoutPanel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvRouteFields)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.StatusStrip statusStripStatus;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel1;
        private System.Windows.Forms.Label lblRouteId;
        private System.Windows.Forms.TextBox txtRouteId;
        private System.Windows.Forms.Button btnBack;
        private System.Windows.Forms.DataGridViewTextBoxColumn columnFieldName;
        private System.Windows.Forms.DataGridViewComboBoxColumn columnMapTo;
        private ESRI.Solutions.RoadsAndHighways.UI.Controls.ToolButton toolSelectRoute;
        private System.Windows.Forms.GroupBox grpRouteAttributes;
        private DataGridViewExt dgvRouteFields;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
        private System.Windows.Forms.Button btnClear;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel2;
    }
}
