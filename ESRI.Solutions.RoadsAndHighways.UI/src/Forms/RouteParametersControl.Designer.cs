namespace ESRI.Solutions.RoadsAndHighways.UI.Forms
{
	partial class RouteParametersControl
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		#region Component Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RouteParametersControl));
			this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
			this.dateTimePicker = new System.Windows.Forms.DateTimePicker();
			this.txtDate = new System.Windows.Forms.TextBox();
			this.lblEffectiveDate = new System.Windows.Forms.Label();
			this.btnOpenRouteIdForm = new System.Windows.Forms.Button();
			this.lblRouteId = new System.Windows.Forms.Label();
			this.txtRouteId = new System.Windows.Forms.TextBox();
			this.lblFromMeasure = new System.Windows.Forms.Label();
			this.txtFromMeasure = new System.Windows.Forms.TextBox();
			this.txtToMeasure = new System.Windows.Forms.TextBox();
			this.lblToMeasure = new System.Windows.Forms.Label();
			this.cbxRecalibrateRouteDownstream = new System.Windows.Forms.CheckBox();
			this.cbxUseWholeRoute = new System.Windows.Forms.CheckBox();
			this.dateTimePickerRetired = new System.Windows.Forms.DateTimePicker();
			this.txtRetiredDate = new System.Windows.Forms.TextBox();
			this.lblRetiredDate = new System.Windows.Forms.Label();
			this.smallErrorProvider = new System.Windows.Forms.ErrorProvider(this.components);
			this.toolTip = new System.Windows.Forms.ToolTip(this.components);
			this.btnFromRouteStart = new System.Windows.Forms.Button();
			this.btnFromRouteEnd = new System.Windows.Forms.Button();
			this.btnToRouteStart = new System.Windows.Forms.Button();
			this.btnToRouteEnd = new System.Windows.Forms.Button();
			this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
			this.toolSelectToMeasure = new ESRI.Solutions.RoadsAndHighways.UI.Controls.ToolButton();
			this.toolSelectFromMeasure = new ESRI.Solutions.RoadsAndHighways.UI.Controls.ToolButton();
			this.toolSelectRoute = new ESRI.Solutions.RoadsAndHighways.UI.Controls.ToolButton();
			this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
			this.btnCalculateFromM = new System.Windows.Forms.Button();
			this.flowLayoutPanel2 = new System.Windows.Forms.FlowLayoutPanel();
			this.btnCalculateToM = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.smallErrorProvider)).BeginInit();
			this.tableLayoutPanel1.SuspendLayout();
			this.flowLayoutPanel1.SuspendLayout();
			this.flowLayoutPanel2.SuspendLayout();
			this.SuspendLayout();
			// 
			// errorProvider
			// 
			this.errorProvider.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
			this.errorProvider.ContainerControl = this;
			// 
			// dateTimePicker
			// 
			resources.ApplyResources(this.dateTimePicker, "dateTimePicker");
			this.dateTimePicker.Name = "dateTimePicker";
			this.dateTimePicker.TabStop = false;
			this.dateTimePicker.ValueChanged += new System.EventHandler(this.dateTimePicker_ValueChanged);
			// 
			// txtDate
			// 
			resources.ApplyResources(this.txtDate, "txtDate");
			this.txtDate.Name = "txtDate";
			this.txtDate.TextChanged += new System.EventHandler(this.txtDate_TextChanged);
			this.txtDate.DoubleClick += new System.EventHandler(this.txtDate_DoubleClick);
			// 
			// lblEffectiveDate
			// 
			resources.ApplyResources(this.lblEffectiveDate, "lblEffectiveDate");
			this.lblEffectiveDate.ForeColor = System.Drawing.SystemColors.ControlText;
			this.lblEffectiveDate.Name = "lblEffectiveDate";
			// 
			// btnOpenRouteIdForm
			// 
			resources.ApplyResources(this.btnOpenRouteIdForm, "btnOpenRouteIdForm");
			this.btnOpenRouteIdForm.Name = "btnOpenRouteIdForm";
			this.btnOpenRouteIdForm.UseVisualStyleBackColor = true;
			this.btnOpenRouteIdForm.Click += new System.EventHandler(this.btnOpenRouteIDForm_Click);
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
			this.txtRouteId.TextChanged += new System.EventHandler(this.txtRouteId_TextChanged);
			this.txtRouteId.Validating += new System.ComponentModel.CancelEventHandler(this.txtRouteId_Validating);
			// 
			// lblFromMeasure
			// 
			resources.ApplyResources(this.lblFromMeasure, "lblFromMeasure");
			this.lblFromMeasure.ForeColor = System.Drawing.SystemColors.ControlText;
			this.lblFromMeasure.Name = "lblFromMeasure";
			// 
			// txtFromMeasure
			// 
			resources.ApplyResources(this.txtFromMeasure, "txtFromMeasure");
			this.txtFromMeasure.Name = "txtFromMeasure";
			this.txtFromMeasure.Tag = "From Measure";
			this.txtFromMeasure.TextChanged += new System.EventHandler(this.txtFromMeasure_TextChanged);
			this.txtFromMeasure.Leave += new System.EventHandler(this.txtFromMeasure_Leave);
			this.txtFromMeasure.MouseEnter += new System.EventHandler(this.txtFromMeasure_MouseEnter);
			this.txtFromMeasure.MouseLeave += new System.EventHandler(this.txtFromMeasure_MouseLeave);
			// 
			// txtToMeasure
			// 
			resources.ApplyResources(this.txtToMeasure, "txtToMeasure");
			this.txtToMeasure.Name = "txtToMeasure";
			this.txtToMeasure.Tag = "To Measure";
			this.txtToMeasure.TextChanged += new System.EventHandler(this.txtToMeasure_TextChanged);
			this.txtToMeasure.Leave += new System.EventHandler(this.txtToMeasure_Leave);
			this.txtToMeasure.MouseEnter += new System.EventHandler(this.txtToMeasure_MouseEnter);
			this.txtToMeasure.MouseLeave += new System.EventHandler(this.txtToMeasure_MouseLeave);
			// 
			// lblToMeasure
			// 
			resources.ApplyResources(this.lblToMeasure, "lblToMeasure");
			this.lblToMeasure.ForeColor = System.Drawing.SystemColors.ControlText;
			this.lblToMeasure.Name = "lblToMeasure";
			// 
			// cbxRecalibrateRouteDownstream
			// 
			resources.ApplyResources(this.cbxRecalibrateRouteDownstream, "cbxRecalibrateRouteDownstream");
			this.cbxRecalibrateRouteDownstream.Checked = true;
			this.cbxRecalibrateRouteDownstream.CheckState = System.Windows.Forms.CheckState.Checked;
			this.cbxRecalibrateRouteDownstream.ForeColor = System.Drawing.SystemColors.ControlText;
			this.cbxRecalibrateRouteDownstream.Name = "cbxRecalibrateRouteDownstream";
			this.cbxRecalibrateRouteDownstream.UseVisualStyleBackColor = true;
			this.cbxRecalibrateRouteDownstream.CheckedChanged += new System.EventHandler(this.cbxRecalibrateRouteDownstream_CheckedChanged);
			// 
			// cbxUseWholeRoute
			// 
			resources.ApplyResources(this.cbxUseWholeRoute, "cbxUseWholeRoute");
			this.cbxUseWholeRoute.ForeColor = System.Drawing.SystemColors.ControlText;
			this.cbxUseWholeRoute.Name = "cbxUseWholeRoute";
			this.cbxUseWholeRoute.UseVisualStyleBackColor = true;
			this.cbxUseWholeRoute.CheckedChanged += new System.EventHandler(this.cbxUseWholeRoute_CheckedChanged);
			// 
			// dateTimePickerRetired
			// 
			resources.ApplyResources(this.dateTimePickerRetired, "dateTimePickerRetired");
			this.dateTimePickerRetired.Name = "dateTimePickerRetired";
			this.dateTimePickerRetired.TabStop = false;
			// 
			// txtRetiredDate
			// 
			resources.ApplyResources(this.txtRetiredDate, "txtRetiredDate");
			this.txtRetiredDate.Name = "txtRetiredDate";
			// 
			// lblRetiredDate
			// 
			resources.ApplyResources(this.lblRetiredDate, "lblRetiredDate");
			this.lblRetiredDate.Name = "lblRetiredDate";
			// 
			// smallErrorProvider
			// 
			this.smallErrorProvider.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
			this.smallErrorProvider.ContainerControl = this;
			resources.ApplyResources(this.smallErrorProvider, "smallErrorProvider");
			// 
			// toolTip
			// 
			this.toolTip.AutoPopDelay = 3000;
			this.toolTip.InitialDelay = 500;
			this.toolTip.ReshowDelay = 100;
			this.toolTip.ShowAlways = true;
			// 
			// btnFromRouteStart
			// 
			resources.ApplyResources(this.btnFromRouteStart, "btnFromRouteStart");
			this.btnFromRouteStart.Name = "btnFromRouteStart";
			this.toolTip.SetToolTip(this.btnFromRouteStart, resources.GetString("btnFromRouteStart.ToolTip"));
			this.btnFromRouteStart.UseVisualStyleBackColor = true;
			this.btnFromRouteStart.Click += new System.EventHandler(this.btnFromRouteStart_Click);
			// 
			// btnFromRouteEnd
			// 
			resources.ApplyResources(this.btnFromRouteEnd, "btnFromRouteEnd");
			this.btnFromRouteEnd.Name = "btnFromRouteEnd";
			this.toolTip.SetToolTip(this.btnFromRouteEnd, resources.GetString("btnFromRouteEnd.ToolTip"));
			this.btnFromRouteEnd.UseVisualStyleBackColor = true;
			this.btnFromRouteEnd.Click += new System.EventHandler(this.btnFromRouteEnd_Click);
			// 
			// btnToRouteStart
			// 
			resources.ApplyResources(this.btnToRouteStart, "btnToRouteStart");
			this.btnToRouteStart.Name = "btnToRouteStart";
			this.toolTip.SetToolTip(this.btnToRouteStart, resources.GetString("btnToRouteStart.ToolTip"));
			this.btnToRouteStart.UseVisualStyleBackColor = true;
			this.btnToRouteStart.Click += new System.EventHandler(this.btnToRouteStart_Click);
			// 
			// btnToRouteEnd
			// 
			resources.ApplyResources(this.btnToRouteEnd, "btnToRouteEnd");
			this.btnToRouteEnd.Name = "btnToRouteEnd";
			this.toolTip.SetToolTip(this.btnToRouteEnd, resources.GetString("btnToRouteEnd.ToolTip"));
			this.btnToRouteEnd.UseVisualStyleBackColor = true;
			this.btnToRouteEnd.Click += new System.EventHandler(this.btnToRouteEnd_Click);
			// 
			// tableLayoutPanel1
			// 
			resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
			this.tableLayoutPanel1.Controls.Add(this.cbxUseWholeRoute, 0, 11);
			this.tableLayoutPanel1.Controls.Add(this.cbxRecalibrateRouteDownstream, 0, 10);
			this.tableLayoutPanel1.Controls.Add(this.toolSelectToMeasure, 2, 9);
			this.tableLayoutPanel1.Controls.Add(this.toolSelectFromMeasure, 2, 7);
			this.tableLayoutPanel1.Controls.Add(this.txtToMeasure, 0, 9);
			this.tableLayoutPanel1.Controls.Add(this.lblToMeasure, 0, 8);
			this.tableLayoutPanel1.Controls.Add(this.toolSelectRoute, 2, 5);
			this.tableLayoutPanel1.Controls.Add(this.txtFromMeasure, 0, 7);
			this.tableLayoutPanel1.Controls.Add(this.lblFromMeasure, 0, 6);
			this.tableLayoutPanel1.Controls.Add(this.dateTimePicker, 2, 1);
			this.tableLayoutPanel1.Controls.Add(this.txtRetiredDate, 0, 3);
			this.tableLayoutPanel1.Controls.Add(this.txtRouteId, 0, 5);
			this.tableLayoutPanel1.Controls.Add(this.lblRouteId, 0, 4);
			this.tableLayoutPanel1.Controls.Add(this.lblEffectiveDate, 0, 0);
			this.tableLayoutPanel1.Controls.Add(this.lblRetiredDate, 0, 2);
			this.tableLayoutPanel1.Controls.Add(this.txtDate, 0, 1);
			this.tableLayoutPanel1.Controls.Add(this.dateTimePickerRetired, 2, 3);
			this.tableLayoutPanel1.Controls.Add(this.btnOpenRouteIdForm, 3, 5);
			this.tableLayoutPanel1.Controls.Add(this.flowLayoutPanel1, 3, 7);
			this.tableLayoutPanel1.Controls.Add(this.flowLayoutPanel2, 3, 9);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			// 
			// toolSelectToMeasure
			// 
			resources.ApplyResources(this.toolSelectToMeasure, "toolSelectToMeasure");
			this.toolSelectToMeasure.Image = global::ESRI.Solutions.RoadsAndHighways.UI.Properties.Resources.GenericArrowToolWhite16;
			this.toolSelectToMeasure.IsActive = false;
			this.toolSelectToMeasure.Name = "toolSelectToMeasure";
			this.toolSelectToMeasure.Click += new System.EventHandler(this.toolSelectToMeasure_Click);
			// 
			// toolSelectFromMeasure
			// 
			resources.ApplyResources(this.toolSelectFromMeasure, "toolSelectFromMeasure");
			this.toolSelectFromMeasure.Image = global::ESRI.Solutions.RoadsAndHighways.UI.Properties.Resources.GenericArrowToolWhite16;
			this.toolSelectFromMeasure.IsActive = false;
			this.toolSelectFromMeasure.Name = "toolSelectFromMeasure";
			this.toolSelectFromMeasure.Click += new System.EventHandler(this.toolSelectFromMeasure_Click);
			// 
			// toolSelectRoute
			// 
			resources.ApplyResources(this.toolSelectRoute, "toolSelectRoute");
			this.toolSelectRoute.Image = global::ESRI.Solutions.RoadsAndHighways.UI.Properties.Resources.GenericArrowToolWhite16;
			this.toolSelectRoute.IsActive = false;
			this.toolSelectRoute.Name = "toolSelectRoute";
			this.toolSelectRoute.Click += new System.EventHandler(this.toolSelectRoute_Click);
			// 
			// flowLayoutPanel1
			// 
			resources.ApplyResources(this.flowLayoutPanel1, "flowLayoutPanel1");
			this.flowLayoutPanel1.Controls.Add(this.btnCalculateFromM);
			this.flowLayoutPanel1.Controls.Add(this.btnFromRouteStart);
			this.flowLayoutPanel1.Controls.Add(this.btnFromRouteEnd);
			this.flowLayoutPanel1.Name = "flowLayoutPanel1";
			// 
			// btnCalculateFromM
			// 
			resources.ApplyResources(this.btnCalculateFromM, "btnCalculateFromM");
			this.btnCalculateFromM.Image = global::ESRI.Solutions.RoadsAndHighways.UI.Properties.Resources.GenericCalculator16;
			this.btnCalculateFromM.Name = "btnCalculateFromM";
			this.btnCalculateFromM.UseVisualStyleBackColor = true;
			this.btnCalculateFromM.Click += new System.EventHandler(this.btnCalculateFromM_Click);
			// 
			// flowLayoutPanel2
			// 
			resources.ApplyResources(this.flowLayoutPanel2, "flowLayoutPanel2");
			this.flowLayoutPanel2.Controls.Add(this.btnCalculateToM);
			this.flowLayoutPanel2.Controls.Add(this.btnToRouteStart);
			this.flowLayoutPanel2.Controls.Add(this.btnToRouteEnd);
			this.flowLayoutPanel2.Name = "flowLayoutPanel2";
			// 
			// btnCalculateToM
			// 
			resources.ApplyResources(this.btnCalculateToM, "btnCalculateToM");
			this.btnCalculateToM.Image = global::ESRI.Solutions.RoadsAndHighways.UI.Properties.Resources.GenericCalculator16;
			this.btnCalculateToM.Name = "btnCalculateToM";
			this.btnCalculateToM.UseVisualStyleBackColor = true;
			this.btnCalculateToM.Click += new System.EventHandler(this.btnCalculateToM_Click);
			// 
			// RouteParametersControl
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.tableLayoutPanel1);
			this.Name = "RouteParametersControl";
			this.Load += new System.EventHandler(this.RouteParametersControl_Load);
			((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.smallErrorProvider)).EndInit();
			this.tableLayoutPanel1.ResumeLayout(false);
			this.tableLayoutPanel1.PerformLayout();
			this.flowLayoutPanel1.ResumeLayout(false);
			this.flowLayoutPanel2.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion

		private System.Windows.Forms.ErrorProvider errorProvider;
		private System.Windows.Forms.DateTimePicker dateTimePicker;
		private System.Windows.Forms.TextBox txtDate;
		private System.Windows.Forms.Label lblEffectiveDate;
		private System.Windows.Forms.Button btnOpenRouteIdForm;
		private System.Windows.Forms.Label lblRouteId;
		private System.Windows.Forms.TextBox txtRouteId;
		private System.Windows.Forms.TextBox txtToMeasure;
		private System.Windows.Forms.Label lblToMeasure;
		private System.Windows.Forms.Label lblFromMeasure;
		private System.Windows.Forms.TextBox txtFromMeasure;
		private System.Windows.Forms.CheckBox cbxUseWholeRoute;
		private System.Windows.Forms.CheckBox cbxRecalibrateRouteDownstream;
		private System.Windows.Forms.Label lblRetiredDate;
		private System.Windows.Forms.TextBox txtRetiredDate;
		private System.Windows.Forms.DateTimePicker dateTimePickerRetired;
		private ESRI.Solutions.RoadsAndHighways.UI.Controls.ToolButton toolSelectFromMeasure;
		private ESRI.Solutions.RoadsAndHighways.UI.Controls.ToolButton toolSelectToMeasure;
		private ESRI.Solutions.RoadsAndHighways.UI.Controls.ToolButton toolSelectRoute;
		private System.Windows.Forms.ErrorProvider smallErrorProvider;
		private System.Windows.Forms.ToolTip toolTip;
		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
		private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
		private System.Windows.Forms.Button btnCalculateFromM;
		private System.Windows.Forms.Button btnFromRouteStart;
		private System.Windows.Forms.Button btnFromRouteEnd;
		private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel2;
		private System.Windows.Forms.Button btnCalculateToM;
		private System.Windows.Forms.Button btnToRouteStart;
		private System.Windows.Forms.Button btnToRouteEnd;
	}
}
