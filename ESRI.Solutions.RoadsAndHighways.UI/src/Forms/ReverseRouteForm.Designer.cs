namespace ESRI.Solutions.RoadsAndHighways.UI.Forms
{
	partial class ReverseRouteForm
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		private System.Windows.Forms.StatusStrip statusStripStatus;
		private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel1;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.ErrorProvider errorProvider;
		private System.Windows.Forms.Button btnOpenRouteIdForm;
		private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel2;
		private System.Windows.Forms.Label lblStartDate;
		private System.Windows.Forms.ToolTip toolTip;
		private System.Windows.Forms.CheckBox cbxDoNotApplyEventBehaviors;
		private Controls.ToolButton toolSelectRoute;
		private System.Windows.Forms.DateTimePicker dtpStartDate;
		private System.Windows.Forms.TextBox txtStartDate;
		private System.Windows.Forms.TextBox txtRouteID;
		private System.Windows.Forms.Label lblRouteID;
		private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;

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
		    System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ReverseRouteForm));
		    this.statusStripStatus = new System.Windows.Forms.StatusStrip();
		    this.toolStripStatusLabel2 = new System.Windows.Forms.ToolStripStatusLabel();
		    this.toolStripStatusLabel1 = new System.Windows.Forms.ToolStripStatusLabel();
		    this.btnOpenRouteIdForm = new System.Windows.Forms.Button();
		    this.btnOK = new System.Windows.Forms.Button();
		    this.btnCancel = new System.Windows.Forms.Button();
		    this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
		    this.lblStartDate = new System.Windows.Forms.Label();
		    this.toolTip = new System.Windows.Forms.ToolTip(this.components);
		    this.cbxDoNotApplyEventBehaviors = new System.Windows.Forms.CheckBox();
		    this.lblRouteID = new System.Windows.Forms.Label();
		    this.txtRouteID = new System.Windows.Forms.TextBox();
		    this.txtStartDate = new System.Windows.Forms.TextBox();
		    this.dtpStartDate = new System.Windows.Forms.DateTimePicker();
		    this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
		    this.toolSelectRoute = new ESRI.Solutions.RoadsAndHighways.UI.Controls.ToolButton();
		    this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
		    this.statusStripStatus.SuspendLayout();
		    ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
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
		    this.toolStripStatusLabel2.Spring = true;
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
		    // toolTip
		    // 
		    this.toolTip.AutoPopDelay = 3000;
		    this.toolTip.InitialDelay = 500;
		    this.toolTip.ReshowDelay = 500;
		    this.toolTip.ShowAlways = true;
		    // 
		    // cbxDoNotApplyEventBehaviors
		    // 
		    resources.ApplyResources(this.cbxDoNotApplyEventBehaviors, "cbxDoNotApplyEventBehaviors");
		    this.tableLayoutPanel1.SetColumnSpan(this.cbxDoNotApplyEventBehaviors, 4);
		    this.cbxDoNotApplyEventBehaviors.Name = "cbxDoNotApplyEventBehaviors";
		    this.cbxDoNotApplyEventBehaviors.UseVisualStyleBackColor = true;
		    // 
		    // lblRouteID
		    // 
		    resources.ApplyResources(this.lblRouteID, "lblRouteID");
		    this.lblRouteID.ForeColor = System.Drawing.Color.Black;
		    this.lblRouteID.Name = "lblRouteID";

		    resources.ApplyResources(this.txtRouteID, "txtRouteID");
		    this.txtRouteID.Name = "txtRouteID";
		    this.txtRouteID.ReadOnly = true;
		    this.txtRouteID.Tag = "Route ID";
		    this.txtRouteID.TextChanged += new System.EventHandler(this.txtRouteID_TextChanged);
		    this.txtRouteID.Validating += new System.ComponentModel.CancelEventHandler(this.txtRouteID_Validating);
		    // 
		    // txtStartDate
		    // 
		    resources.ApplyResources(this.txtStartDate, "txtStartDate");
		    this.txtStartDate.Name = "txtStartDate";
		    this.txtStartDate.TextChanged += new System.EventHandler(this.txtStartDate_TextChanged);
		    this.txtStartDate.DoubleClick += new System.EventHandler(this.txtStartDate_DoubleClick);
		    // 
		    // dtpStartDate
		    // 
		    resources.ApplyResources(this.dtpStartDate, "dtpStartDate");
		    this.dtpStartDate.Name = "dtpStartDate";
		    this.dtpStartDate.TabStop = false;
		    this.dtpStartDate.ValueChanged += new System.EventHandler(this.dtpStartDate_ValueChanged);
		    // 
		    // flowLayoutPanel1
		    // 
		    resources.ApplyResources(this.flowLayoutPanel1, "flowLayoutPanel1");
		    this.tableLayoutPanel1.SetColumnSpan(this.flowLayoutPanel1, 4);
		    this.flowLayoutPanel1.Controls.Add(this.btnCancel);
		    this.flowLayoutPanel1.Controls.Add(this.btnOK);
		    this.flowLayoutPanel1.Name = "flowLayoutPanel1";
		    // 
		    // toolSelectRoute
		    // 
		    this.toolSelectRoute.Image = global::ESRI.Solutions.RoadsAndHighways.UI.Properties.Resources.GenericArrowToolWhite16;
		    resources.ApplyResources(this.toolSelectRoute, "toolSelectRoute");
		    this.toolSelectRoute.IsActive = false;
		    this.toolSelectRoute.Name = "toolSelectRoute";
		    this.toolSelectRoute.Click += new System.EventHandler(this.toolSelectRoute_Click);
		    // 
		    // tableLayoutPanel1
		    // 
		    resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
		    this.tableLayoutPanel1.Controls.Add(this.lblStartDate, 0, 0);
		    this.tableLayoutPanel1.Controls.Add(this.toolSelectRoute, 2, 3);
		    this.tableLayoutPanel1.Controls.Add(this.btnOpenRouteIdForm, 3, 3);
		    this.tableLayoutPanel1.Controls.Add(this.flowLayoutPanel1, 0, 5);
		    this.tableLayoutPanel1.Controls.Add(this.txtStartDate, 0, 1);
		    this.tableLayoutPanel1.Controls.Add(this.lblRouteID, 0, 2);
		    this.tableLayoutPanel1.Controls.Add(this.cbxDoNotApplyEventBehaviors, 0, 4);
		    this.tableLayoutPanel1.Controls.Add(this.txtRouteID, 0, 3);
		    this.tableLayoutPanel1.Controls.Add(this.dtpStartDate, 2, 1);
		    this.tableLayoutPanel1.Name = "tableLayoutPanel1";
		    // 
		    // ReverseRouteForm
		    // 
		    resources.ApplyResources(this, "$this");
		    this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		    this.Controls.Add(this.tableLayoutPanel1);
		    this.Controls.Add(this.statusStripStatus);
		    this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
		    this.Name = "ReverseRouteForm";
		    this.ShowIcon = false;
		    this.ShowInTaskbar = false;
		    this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.ReverseRouteForm_FormClosed);
		    this.Load += new System.EventHandler(this.ReverseRouteForm_Load);
		    this.statusStripStatus.ResumeLayout(false);
		    this.statusStripStatus.PerformLayout();
		    ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
		    this.flowLayoutPanel1.ResumeLayout(false);
		    this.flowLayoutPanel1.PerformLayout();
		    this.tableLayoutPanel1.ResumeLayout(false);
		    this.tableLayoutPanel1.PerformLayout();
		    this.ResumeLayout(false);
		    this.PerformLayout();

		}

		#endregion
	}
}
