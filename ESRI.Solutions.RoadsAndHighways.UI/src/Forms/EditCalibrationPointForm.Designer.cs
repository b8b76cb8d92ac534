namespace ESRI.Solutions.RoadsAndHighways.UI.Forms
{
    partial class EditCalibrationPointForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EditCalibrationPointForm));
            this.statusStripStatus = new System.Windows.Forms.StatusStrip();
            this.toolStripStatusLabel2 = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripStatusLabel1 = new System.Windows.Forms.ToolStripStatusLabel();
            this.btnOpenRouteIdForm = new System.Windows.Forms.Button();
            this.dtpRetireDate = new System.Windows.Forms.DateTimePicker();
            this.lblRouteID = new System.Windows.Forms.Label();
            this.txtRetireDate = new System.Windows.Forms.TextBox();
            this.lblMeasure = new System.Windows.Forms.Label();
            this.lblNetwork = new System.Windows.Forms.Label();
            this.txtMeasure = new System.Windows.Forms.TextBox();
            this.lblRetireDate = new System.Windows.Forms.Label();
            this.txtRouteID = new System.Windows.Forms.TextBox();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            this.lblStartDate = new System.Windows.Forms.Label();
            this.dtpStartDate = new System.Windows.Forms.DateTimePicker();
            this.txtStartDate = new System.Windows.Forms.TextBox();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.chkRecalibrate = new System.Windows.Forms.CheckBox();
            this.txtNetwork = new System.Windows.Forms.TextBox();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.statusStripStatus.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
            this.tableLayoutPanel1.SuspendLayout();
            this.flowLayoutPanel1.SuspendLayout();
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
            // lblMeasure
            // 
            resources.ApplyResources(this.lblMeasure, "lblMeasure");
            this.lblMeasure.ForeColor = System.Drawing.Color.Black;
            this.lblMeasure.Name = "lblMeasure";
            // 
            // lblNetwork
            // 
            resources.ApplyResources(this.lblNetwork, "lblNetwork");
            this.lblNetwork.ForeColor = System.Drawing.Color.Black;
            this.lblNetwork.Name = "lblNetwork";
            // 
            // txtMeasure
            // 
            resources.ApplyResources(this.txtMeasure, "txtMeasure");
            this.txtMeasure.Name = "txtMeasure";
            this.txtMeasure.Tag = "";
            this.txtMeasure.TextChanged += new System.EventHandler(this.txtMeasure_TextChanged);
            this.txtMeasure.Leave += new System.EventHandler(this.txtMeasure_Leave);
            this.txtMeasure.Validating += new System.ComponentModel.CancelEventHandler(this.txtMeasure_Validating);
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
            this.txtRouteID.Tag = "";
            this.txtRouteID.TextChanged += new System.EventHandler(this.txtRouteID_TextChanged);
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
            // toolTip
            // 
            this.toolTip.AutoPopDelay = 3000;
            this.toolTip.InitialDelay = 500;
            this.toolTip.ReshowDelay = 500;
            this.toolTip.ShowAlways = true;
            // 
            // chkRecalibrate
            // 
            resources.ApplyResources(this.chkRecalibrate, "chkRecalibrate");
            this.chkRecalibrate.Checked = true;
            this.chkRecalibrate.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkRecalibrate.Name = "chkRecalibrate";
            this.chkRecalibrate.UseVisualStyleBackColor = true;
            // 
            // txtNetwork
            // 
            resources.ApplyResources(this.txtNetwork, "txtNetwork");
            this.txtNetwork.Name = "txtNetwork";
            this.txtNetwork.ReadOnly = true;
            this.txtNetwork.Tag = "";
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.lblNetwork, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.chkRecalibrate, 0, 10);
            this.tableLayoutPanel1.Controls.Add(this.txtNetwork, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.dtpStartDate, 2, 3);
            this.tableLayoutPanel1.Controls.Add(this.btnOpenRouteIdForm, 2, 7);
            this.tableLayoutPanel1.Controls.Add(this.lblStartDate, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.txtMeasure, 0, 9);
            this.tableLayoutPanel1.Controls.Add(this.txtStartDate, 0, 3);
            this.tableLayoutPanel1.Controls.Add(this.lblMeasure, 0, 8);
            this.tableLayoutPanel1.Controls.Add(this.lblRetireDate, 0, 4);
            this.tableLayoutPanel1.Controls.Add(this.txtRouteID, 0, 7);
            this.tableLayoutPanel1.Controls.Add(this.txtRetireDate, 0, 5);
            this.tableLayoutPanel1.Controls.Add(this.dtpRetireDate, 2, 5);
            this.tableLayoutPanel1.Controls.Add(this.lblRouteID, 0, 6);
            this.tableLayoutPanel1.Controls.Add(this.flowLayoutPanel1, 0, 11);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // flowLayoutPanel1
            // 
            resources.ApplyResources(this.flowLayoutPanel1, "flowLayoutPanel1");
            this.tableLayoutPanel1.SetColumnSpan(this.flowLayoutPanel1, 3);
            this.flowLayoutPanel1.Controls.Add(this.btnCancel);
            this.flowLayoutPanel1.Controls.Add(this.btnOK);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            // 
            // EditCalibrationPointForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tableLayoutPanel1);
            this.Controls.Add(this.statusStripStatus);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.Name = "EditCalibrationPointForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.EditCalibrationPointForm_FormClosed);
            this.Load += new System.EventHandler(this.EditCalibrationPointForm_Load);
            this.statusStripStatus.ResumeLayout(false);
            this.statusStripStatus.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.StatusStrip statusStripStatus;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel1;
        private System.Windows.Forms.DateTimePicker dtpRetireDate;
        private System.Windows.Forms.Label lblRouteID;
        private System.Windows.Forms.TextBox txtRetireDate;
        private System.Windows.Forms.Label lblMeasure;
        private System.Windows.Forms.Label lblNetwork;
        private System.Windows.Forms.TextBox txtMeasure;
        private System.Windows.Forms.Label lblRetireDate;
        private System.Windows.Forms.TextBox txtRouteID;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.ErrorProvider errorProvider;
        private System.Windows.Forms.Button btnOpenRouteIdForm;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel2;
        private System.Windows.Forms.Label lblStartDate;
        private System.Windows.Forms.DateTimePicker dtpStartDate;
        private System.Windows.Forms.TextBox txtStartDate;
        private System.Windows.Forms.ToolTip toolTip;
        private System.Windows.Forms.CheckBox chkRecalibrate;
        private System.Windows.Forms.TextBox txtNetwork;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
    }
}
