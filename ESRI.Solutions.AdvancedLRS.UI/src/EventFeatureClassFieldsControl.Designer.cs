namespace ESRI.Solutions.AdvancedLRS.UI
{
	partial class EventFeatureClassFieldsControl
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

		#region Component Designer generated code

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EventFeatureClassFieldsControl));
            this.lblFCName = new System.Windows.Forms.Label();
            this.txtEventFCName = new System.Windows.Forms.TextBox();
            this.lblGeometryType = new System.Windows.Forms.Label();
            this.rbPointEvent = new System.Windows.Forms.RadioButton();
            this.rbLineEvent = new System.Windows.Forms.RadioButton();
            this.chkCreateLocErrorField = new System.Windows.Forms.CheckBox();
            this.chkEventsSpanRoutes = new System.Windows.Forms.CheckBox();
            this.lblFieldMapping = new System.Windows.Forms.Label();
            this.dgvFields = new System.Windows.Forms.DataGridView();
            this.columnFieldName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.columnMapTo = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.DescriptionField = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.txtEventLocation = new System.Windows.Forms.TextBox();
            this.lblLocation = new System.Windows.Forms.Label();
            this.chkStoreRouteName = new System.Windows.Forms.CheckBox();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            ((System.ComponentModel.ISupportInitialize)(this.dgvFields)).BeginInit();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblFCName
            // 
            resources.ApplyResources(this.lblFCName, "lblFCName");
            this.lblFCName.Name = "lblFCName";
            // 
            // txtEventFCName
            // 
            resources.ApplyResources(this.txtEventFCName, "txtEventFCName");
            this.txtEventFCName.Name = "txtEventFCName";
            this.txtEventFCName.ReadOnly = true;
            // 
            // lblGeometryType
            // 
            resources.ApplyResources(this.lblGeometryType, "lblGeometryType");
            this.lblGeometryType.Name = "lblGeometryType";
            // 
            // rbPointEvent
            // 
            resources.ApplyResources(this.rbPointEvent, "rbPointEvent");
            this.rbPointEvent.Checked = true;
            this.rbPointEvent.Name = "rbPointEvent";
            this.rbPointEvent.TabStop = true;
            this.rbPointEvent.UseVisualStyleBackColor = true;
            // 
            // rbLineEvent
            // 
            resources.ApplyResources(this.rbLineEvent, "rbLineEvent");
            this.rbLineEvent.Name = "rbLineEvent";
            this.rbLineEvent.TabStop = true;
            this.rbLineEvent.UseVisualStyleBackColor = true;
            this.rbLineEvent.CheckedChanged += new System.EventHandler(this.rbLineEvent_CheckedChanged);
            // 
            // chkCreateLocErrorField
            // 
            resources.ApplyResources(this.chkCreateLocErrorField, "chkCreateLocErrorField");
            this.chkCreateLocErrorField.Name = "chkCreateLocErrorField";
            this.chkCreateLocErrorField.UseVisualStyleBackColor = true;
            this.chkCreateLocErrorField.CheckedChanged += new System.EventHandler(this.chkCreateLocErrorField_CheckedChanged);
            // 
            // chkEventsSpanRoutes
            // 
            resources.ApplyResources(this.chkEventsSpanRoutes, "chkEventsSpanRoutes");
            this.chkEventsSpanRoutes.Name = "chkEventsSpanRoutes";
            this.chkEventsSpanRoutes.UseVisualStyleBackColor = true;
            this.chkEventsSpanRoutes.CheckedChanged += new System.EventHandler(this.chkEventsSpanRoutes_CheckedChanged);
            // 
            // lblFieldMapping
            // 
            resources.ApplyResources(this.lblFieldMapping, "lblFieldMapping");
            this.lblFieldMapping.Name = "lblFieldMapping";
            // 
            // dgvFields
            // 
            this.dgvFields.AllowUserToAddRows = false;
            this.dgvFields.AllowUserToDeleteRows = false;
            this.dgvFields.AllowUserToResizeRows = false;
            this.dgvFields.BackgroundColor = System.Drawing.SystemColors.Control;
            this.dgvFields.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvFields.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.columnFieldName,
            this.columnMapTo,
            this.DescriptionField});
            resources.ApplyResources(this.dgvFields, "dgvFields");
            this.dgvFields.EditMode = System.Windows.Forms.DataGridViewEditMode.EditOnEnter;
            this.dgvFields.MultiSelect = false;
            this.dgvFields.Name = "dgvFields";
            this.dgvFields.RowHeadersVisible = false;
            this.dgvFields.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
            this.dgvFields.ShowEditingIcon = false;
            this.dgvFields.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgvFields_CellValueChanged);
            this.dgvFields.DataError += new System.Windows.Forms.DataGridViewDataErrorEventHandler(this.dgvFields_DataError);
            // 
            // columnFieldName
            // 
            resources.ApplyResources(this.columnFieldName, "columnFieldName");
            this.columnFieldName.Name = "columnFieldName";
            this.columnFieldName.ReadOnly = true;
            this.columnFieldName.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // columnMapTo
            // 
            this.columnMapTo.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            resources.ApplyResources(this.columnMapTo, "columnMapTo");
            this.columnMapTo.Name = "columnMapTo";
            this.columnMapTo.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            // 
            // DescriptionField
            // 
            this.DescriptionField.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            resources.ApplyResources(this.DescriptionField, "DescriptionField");
            this.DescriptionField.Name = "DescriptionField";
            this.DescriptionField.ReadOnly = true;
            this.DescriptionField.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.DescriptionField.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // txtEventLocation
            // 
            resources.ApplyResources(this.txtEventLocation, "txtEventLocation");
            this.txtEventLocation.Name = "txtEventLocation";
            this.txtEventLocation.ReadOnly = true;
            // 
            // lblLocation
            // 
            resources.ApplyResources(this.lblLocation, "lblLocation");
            this.lblLocation.Name = "lblLocation";
            // 
            // chkStoreRouteName
            // 
            resources.ApplyResources(this.chkStoreRouteName, "chkStoreRouteName");
            this.chkStoreRouteName.Name = "chkStoreRouteName";
            this.chkStoreRouteName.UseVisualStyleBackColor = true;
            this.chkStoreRouteName.CheckedChanged += new System.EventHandler(this.chkStoreRouteName_CheckedChanged);
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.txtEventFCName, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.dgvFields, 0, 11);
            this.tableLayoutPanel1.Controls.Add(this.chkStoreRouteName, 0, 8);
            this.tableLayoutPanel1.Controls.Add(this.lblFieldMapping, 0, 10);
            this.tableLayoutPanel1.Controls.Add(this.txtEventLocation, 0, 3);
            this.tableLayoutPanel1.Controls.Add(this.chkEventsSpanRoutes, 0, 9);
            this.tableLayoutPanel1.Controls.Add(this.lblLocation, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.lblGeometryType, 0, 4);
            this.tableLayoutPanel1.Controls.Add(this.lblFCName, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.chkCreateLocErrorField, 0, 7);
            this.tableLayoutPanel1.Controls.Add(this.rbLineEvent, 0, 6);
            this.tableLayoutPanel1.Controls.Add(this.rbPointEvent, 0, 5);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // EventFeatureClassFieldsControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tableLayoutPanel1);
            this.Name = "EventFeatureClassFieldsControl";
            ((System.ComponentModel.ISupportInitialize)(this.dgvFields)).EndInit();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

		}
        private System.Windows.Forms.Label lblFCName;
        private System.Windows.Forms.TextBox txtEventFCName;
        private System.Windows.Forms.Label lblGeometryType;
        private System.Windows.Forms.RadioButton rbPointEvent;
        private System.Windows.Forms.RadioButton rbLineEvent;
        private System.Windows.Forms.CheckBox chkCreateLocErrorField;
        private System.Windows.Forms.CheckBox chkEventsSpanRoutes;
		private System.Windows.Forms.Label lblFieldMapping;
		private System.Windows.Forms.DataGridView dgvFields;
		private System.Windows.Forms.TextBox txtEventLocation;
		private System.Windows.Forms.Label lblLocation;
		private System.Windows.Forms.CheckBox chkStoreRouteName;
        private System.Windows.Forms.DataGridViewTextBoxColumn columnFieldName;
        private System.Windows.Forms.DataGridViewComboBoxColumn columnMapTo;
        private System.Windows.Forms.DataGridViewTextBoxColumn DescriptionField;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;

		#endregion
	}
}
