using System;
using System.Windows.Forms;
using ESRI.Solutions.AdvancedLRS.UI;
using ESRI.Solutions.AdvancedLRS.UI.Utils;
using ESRI.Solutions.RoadsAndHighways.UI.Properties;

namespace ESRI.Solutions.RoadsAndHighways.UI.Forms
{
    partial class CreateRouteForm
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CreateRouteForm));
            this.statusStripStatus = new System.Windows.Forms.StatusStrip();
            this.toolStripStatusLabel2 = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripStatusLabel1 = new System.Windows.Forms.ToolStripStatusLabel();
            this.btnToMCalc = new System.Windows.Forms.Button();
            this.btFromMCalc = new System.Windows.Forms.Button();
            this.btnOpenRouteIdForm = new System.Windows.Forms.Button();
            this.dtpRetireDate = new System.Windows.Forms.DateTimePicker();
            this.lblRouteID = new System.Windows.Forms.Label();
            this.txtRetireDate = new System.Windows.Forms.TextBox();
            this.lblFromMeasure = new System.Windows.Forms.Label();
            this.txtToMeasure = new System.Windows.Forms.TextBox();
            this.lblToMeasure = new System.Windows.Forms.Label();
            this.txtFromMeasure = new System.Windows.Forms.TextBox();
            this.lblRetireDate = new System.Windows.Forms.Label();
            this.txtRouteID = new System.Windows.Forms.TextBox();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            this.lblStartDate = new System.Windows.Forms.Label();
            this.dtpStartDate = new System.Windows.Forms.DateTimePicker();
            this.txtStartDate = new System.Windows.Forms.TextBox();
            this.dgvRouteFields = new System.Windows.Forms.DataGridView();
            this.columnFieldName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.columnMapTo = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.lblRouteAttributes = new System.Windows.Forms.Label();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.statusStripStatus.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgvRouteFields)).BeginInit();
            this.flowLayoutPanel1.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // statusStripStatus
            // 
            this.statusStripStatus.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripStatusLabel2});
            resources.ApplyResources(this.statusStripStatus, "statusStripStatus");
            this.statusStripStatus.Name = "statusStripStatus";
            // 
            // toolStripStatusLabel2
            // 
            this.toolStripStatusLabel2.Name = "toolStripStatusLabel2";
            resources.ApplyResources(this.toolStripStatusLabel2, "toolStripStatusLabel2");
            // 
            // toolStripStatusLabel1
            // 
            this.toolStripStatusLabel1.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.toolStripStatusLabel1.ForeColor = System.Drawing.Color.Black;
            this.toolStripStatusLabel1.Name = "toolStripStatusLabel1";
            resources.ApplyResources(this.toolStripStatusLabel1, "toolStripStatusLabel1");
            // 
            // btnToMCalc
            // 
            resources.ApplyResources(this.btnToMCalc, "btnToMCalc");
            this.btnToMCalc.Image = global::ESRI.Solutions.RoadsAndHighways.UI.Properties.Resources.GenericCalculator16;
            this.btnToMCalc.Name = "btnToMCalc";
            this.btnToMCalc.TabStop = false;
            this.toolTip.SetToolTip(this.btnToMCalc, resources.GetString("btnToMCalc.ToolTip"));
            this.btnToMCalc.UseVisualStyleBackColor = true;
            this.btnToMCalc.Click += new System.EventHandler(this.buttonToMCalc_Click);
            // 
            // btFromMCalc
            // 
            resources.ApplyResources(this.btFromMCalc, "btFromMCalc");
            this.btFromMCalc.Image = global::ESRI.Solutions.RoadsAndHighways.UI.Properties.Resources.GenericCalculator16;
            this.btFromMCalc.Name = "btFromMCalc";
            this.btFromMCalc.TabStop = false;
            this.toolTip.SetToolTip(this.btFromMCalc, resources.GetString("btFromMCalc.ToolTip"));
            this.btFromMCalc.UseVisualStyleBackColor = true;
            this.btFromMCalc.Click += new System.EventHandler(this.buttonFromMCalc_Click);
            // 
            // btnOpenRouteIdForm
            // 
            resources.ApplyResources(this.btnOpenRouteIdForm, "btnOpenRouteIdForm");
            this.btnOpenRouteIdForm.Name = "btnOpenRouteIdForm";
            this.btnOpenRouteIdForm.TabStop = false;
            this.toolTip.SetToolTip(this.btnOpenRouteIdForm, resources.GetString("btnOpenRouteIdForm.ToolTip"));
            this.btnOpenRouteIdForm.UseVisualStyleBackColor = true;
            this.btnOpenRouteIdForm.Click += new System.EventHandler(this.buttonOpenRteIdForm_Click);
            // 
            // dtpRetireDate
            // 
            resources.ApplyResources(this.dtpRetireDate, "dtpRetireDate");
            this.dtpRetireDate.Name = "dtpRetireDate";
            this.dtpRetireDate.TabStop = false;
            this.dtpRetireDate.ValueChanged += new System.EventHandler(this.dtpRetireDate_ValueChanged);
            // 
            // lblRouteID
            // 
            resources.ApplyResources(this.lblRouteID, "lblRouteID");
            this.lblRouteID.ForeColor = System.Drawing.Color.Black;
            this.lblRouteID.Name = "lblRouteID";
            // 
            // txtRetireDate
            // 
            resources.ApplyResources(this.txtRetireDate, "txtRetireDate");
            this.txtRetireDate.Name = "txtRetireDate";
            this.txtRetireDate.TextChanged += new System.EventHandler(this.txtRetireDate_TextChanged);
            this.txtRetireDate.DoubleClick += new System.EventHandler(this.txtRetireDate_DoubleClick);
            // 
            // lblFromMeasure
            // 
            resources.ApplyResources(this.lblFromMeasure, "lblFromMeasure");
            this.lblFromMeasure.ForeColor = System.Drawing.Color.Black;
            this.lblFromMeasure.Name = "lblFromMeasure";
            // 
            // txtToMeasure
            // 
            resources.ApplyResources(this.txtToMeasure, "txtToMeasure");
            this.txtToMeasure.Name = "txtToMeasure";
            this.txtToMeasure.Tag = "To Measure";
            this.txtToMeasure.TextChanged += new System.EventHandler(this.txtToMeasure_TextChanged);
            this.txtToMeasure.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtToMeasure_KeyPress);
            this.txtToMeasure.Leave += new System.EventHandler(this.txtToMeasure_Leave);
            this.txtToMeasure.MouseEnter += new System.EventHandler(this.txtToMeasure_MouseEnter);
            this.txtToMeasure.Validating += new System.ComponentModel.CancelEventHandler(this.txtToMeasure_Validating);
            // 
            // lblToMeasure
            // 
            resources.ApplyResources(this.lblToMeasure, "lblToMeasure");
            this.lblToMeasure.ForeColor = System.Drawing.Color.Black;
            this.lblToMeasure.Name = "lblToMeasure";
            // 
            // txtFromMeasure
            // 
            resources.ApplyResources(this.txtFromMeasure, "txtFromMeasure");
            this.txtFromMeasure.Name = "txtFromMeasure";
            this.txtFromMeasure.Tag = "From Measure";
            this.txtFromMeasure.TextChanged += new System.EventHandler(this.txtFromMeasure_TextChanged);
            this.txtFromMeasure.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtFromMeasure_KeyPress);
            this.txtFromMeasure.Leave += new System.EventHandler(this.txtFromMeasure_Leave);
            this.txtFromMeasure.MouseEnter += new System.EventHandler(this.txtFromMeasure_MouseEnter);
            this.txtFromMeasure.Validating += new System.ComponentModel.CancelEventHandler(this.txtFromMeasure_Validating);
            // 
            // lblRetireDate
            // 
            resources.ApplyResources(this.lblRetireDate, "lblRetireDate");
            this.lblRetireDate.ForeColor = System.Drawing.Color.Black;
            this.lblRetireDate.Name = "lblRetireDate";
            // 
            // txtRouteID
            // 
            resources.ApplyResources(this.txtRouteID, "txtRouteID");
            this.txtRouteID.Name = "txtRouteID";
            this.txtRouteID.ReadOnly = true;
            this.txtRouteID.Tag = "Route ID";
            this.txtRouteID.TextChanged += new System.EventHandler(this.txtRouteID_TextChanged);
            this.txtRouteID.Validating += new System.ComponentModel.CancelEventHandler(this.txtRouteID_Validating);
            // 
            // btnOK
            // 
            resources.ApplyResources(this.btnOK, "btnOK");
            this.btnOK.Name = "btnOK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // btnCancel
            // 
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // errorProvider
            // 
            this.errorProvider.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
            this.errorProvider.ContainerControl = this;
            // 
            // lblStartDate
            // 
            resources.ApplyResources(this.lblStartDate, "lblStartDate");
            this.lblStartDate.ForeColor = System.Drawing.Color.Black;
            this.lblStartDate.Name = "lblStartDate";
            // 
            // dtpStartDate
            // 
            resources.ApplyResources(this.dtpStartDate, "dtpStartDate");
            this.dtpStartDate.Name = "dtpStartDate";
            this.dtpStartDate.TabStop = false;
            this.dtpStartDate.ValueChanged += new System.EventHandler(this.dtpStartDate_ValueChanged);
            // 
            // txtStartDate
            // 
            resources.ApplyResources(this.txtStartDate, "txtStartDate");
            this.txtStartDate.Name = "txtStartDate";
            this.txtStartDate.TextChanged += new System.EventHandler(this.txtStartDate_TextChanged);
            this.txtStartDate.DoubleClick += new System.EventHandler(this.txtStartDate_DoubleClick);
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
            this.tableLayoutPanel1.SetColumnSpan(this.dgvRouteFields, 3);
            resources.ApplyResources(this.dgvRouteFields, "dgvRouteFields");
            this.dgvRouteFields.Name = "dgvRouteFields";
            this.dgvRouteFields.CellLeave += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgvRouteFields_CellLeave);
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
            // lblRouteAttributes
            // 
            resources.ApplyResources(this.lblRouteAttributes, "lblRouteAttributes");
            this.lblRouteAttributes.ForeColor = System.Drawing.Color.Black;
            this.lblRouteAttributes.Name = "lblRouteAttributes";
            // 
            // toolTip
            // 
            this.toolTip.AutoPopDelay = 3000;
            this.toolTip.InitialDelay = 500;
            this.toolTip.ReshowDelay = 500;
            this.toolTip.ShowAlways = true;
            // 
            // flowLayoutPanel1
            // 
            resources.ApplyResources(this.flowLayoutPanel1, "flowLayoutPanel1");
            this.tableLayoutPanel1.SetColumnSpan(this.flowLayoutPanel1, 3);
            this.flowLayoutPanel1.Controls.Add(this.btnCancel);
            this.flowLayoutPanel1.Controls.Add(this.btnOK);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.lblStartDate, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.flowLayoutPanel1, 0, 12);
            this.tableLayoutPanel1.Controls.Add(this.txtStartDate, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.dgvRouteFields, 0, 11);
            this.tableLayoutPanel1.Controls.Add(this.dtpStartDate, 2, 1);
            this.tableLayoutPanel1.Controls.Add(this.lblRetireDate, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.txtRetireDate, 0, 3);
            this.tableLayoutPanel1.Controls.Add(this.dtpRetireDate, 2, 3);
            this.tableLayoutPanel1.Controls.Add(this.lblRouteID, 0, 4);
            this.tableLayoutPanel1.Controls.Add(this.btnOpenRouteIdForm, 2, 5);
            this.tableLayoutPanel1.Controls.Add(this.txtRouteID, 0, 5);
            this.tableLayoutPanel1.Controls.Add(this.lblFromMeasure, 0, 6);
            this.tableLayoutPanel1.Controls.Add(this.txtFromMeasure, 0, 7);
            this.tableLayoutPanel1.Controls.Add(this.lblToMeasure, 0, 8);
            this.tableLayoutPanel1.Controls.Add(this.btFromMCalc, 2, 7);
            this.tableLayoutPanel1.Controls.Add(this.txtToMeasure, 0, 9);
            this.tableLayoutPanel1.Controls.Add(this.btnToMCalc, 2, 9);
            this.tableLayoutPanel1.Controls.Add(this.lblRouteAttributes, 0, 10);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // CreateRouteForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tableLayoutPanel1);
            this.Controls.Add(this.statusStripStatus);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.Name = "CreateRouteForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.CreateRouteForm_FormClosed);
            this.Load += new System.EventHandler(this.CreateRouteForm_Load);
            this.statusStripStatus.ResumeLayout(false);
            this.statusStripStatus.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgvRouteFields)).EndInit();
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.PerformLayout();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private StatusStrip statusStripStatus;
        private ToolStripStatusLabel toolStripStatusLabel1;
        private DateTimePicker dtpRetireDate;
        private Label lblRouteID;
        private TextBox txtRetireDate;
        private Label lblFromMeasure;
        private TextBox txtToMeasure;
        private Label lblToMeasure;
        private TextBox txtFromMeasure;
        private Label lblRetireDate;
        private TextBox txtRouteID;
        private Button btnOK;
        private Button btnCancel;
        private ErrorProvider errorProvider;
        private Button btnOpenRouteIdForm;
        private Button btnToMCalc;
        private Button btFromMCalc;
        private ToolStripStatusLabel toolStripStatusLabel2;
        private Label lblStartDate;
        private DateTimePicker dtpStartDate;
        private TextBox txtStartDate;
        private Label lblRouteAttributes;
        private DataGridView dgvRouteFields;
        private ToolTip toolTip;
        private DataGridViewTextBoxColumn columnFieldName;
        private DataGridViewComboBoxColumn columnMapTo;
        private FlowLayoutPanel flowLayoutPanel1;
        private TableLayoutPanel tableLayoutPanel1;
    }
}
