namespace ESRI.Solutions.AdvancedLRS.UI
{
    partial class RoutePriorityControl
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RoutePriorityControl));
            this.lblPriorityRules = new System.Windows.Forms.Label();
            this.btnDeleteRule = new System.Windows.Forms.Button();
            this.btnAddRule = new System.Windows.Forms.Button();
            this.dgvPriorityRules = new System.Windows.Forms.DataGridView();
            this.cbxPromptPriorityWhenEditing = new System.Windows.Forms.CheckBox();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.RuleColumn = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.OrderTypeColumn = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.TableColumn = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.FieldColumn = new System.Windows.Forms.DataGridViewComboBoxColumn();
            ((System.ComponentModel.ISupportInitialize)(this.dgvPriorityRules)).BeginInit();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblPriorityRules
            // 
            resources.ApplyResources(this.lblPriorityRules, "lblPriorityRules");
            this.tableLayoutPanel1.SetColumnSpan(this.lblPriorityRules, 2);
            this.lblPriorityRules.Name = "lblPriorityRules";
            // 
            // btnDeleteRule
            // 
            resources.ApplyResources(this.btnDeleteRule, "btnDeleteRule");
            this.btnDeleteRule.Name = "btnDeleteRule";
            this.btnDeleteRule.UseVisualStyleBackColor = true;
            this.btnDeleteRule.Click += new System.EventHandler(this.btnDeleteRule_Click);
            // 
            // btnAddRule
            // 
            resources.ApplyResources(this.btnAddRule, "btnAddRule");
            this.btnAddRule.Name = "btnAddRule";
            this.btnAddRule.UseVisualStyleBackColor = true;
            this.btnAddRule.Click += new System.EventHandler(this.btnAddRule_Click);
            // 
            // dgvPriorityRules
            // 
            this.dgvPriorityRules.AllowUserToAddRows = false;
            this.dgvPriorityRules.AllowUserToDeleteRows = false;
            this.dgvPriorityRules.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.dgvPriorityRules.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvPriorityRules.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.RuleColumn,
            this.OrderTypeColumn,
            this.TableColumn,
            this.FieldColumn});
            resources.ApplyResources(this.dgvPriorityRules, "dgvPriorityRules");
            this.dgvPriorityRules.EditMode = System.Windows.Forms.DataGridViewEditMode.EditOnEnter;
            this.dgvPriorityRules.Name = "dgvPriorityRules";
            this.tableLayoutPanel1.SetRowSpan(this.dgvPriorityRules, 3);
            this.dgvPriorityRules.ShowEditingIcon = false;
            this.dgvPriorityRules.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgvPriorityRules_CellValueChanged);
            this.dgvPriorityRules.SelectionChanged += new System.EventHandler(this.dgvPriorityRules_SelectionChanged);
            // 
            // cbxPromptPriorityWhenEditing
            // 
            resources.ApplyResources(this.cbxPromptPriorityWhenEditing, "cbxPromptPriorityWhenEditing");
            this.tableLayoutPanel1.SetColumnSpan(this.cbxPromptPriorityWhenEditing, 2);
            this.cbxPromptPriorityWhenEditing.Name = "cbxPromptPriorityWhenEditing";
            this.cbxPromptPriorityWhenEditing.UseVisualStyleBackColor = true;
            this.cbxPromptPriorityWhenEditing.CheckedChanged += new System.EventHandler(this.cbxPromptPriorityWhenEditing_CheckedChanged);
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.lblPriorityRules, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.cbxPromptPriorityWhenEditing, 0, 4);
            this.tableLayoutPanel1.Controls.Add(this.dgvPriorityRules, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.btnAddRule, 1, 1);
            this.tableLayoutPanel1.Controls.Add(this.btnDeleteRule, 1, 2);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // RuleColumn
            // 
            resources.ApplyResources(this.RuleColumn, "RuleColumn");
            this.RuleColumn.Items.AddRange(new object[] {
            global::ESRI.Solutions.AdvancedLRS.UI.Properties.Resources.Greater,
            global::ESRI.Solutions.AdvancedLRS.UI.Properties.Resources.Lesser});
            this.RuleColumn.Name = "RuleColumn";
            this.RuleColumn.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.RuleColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
            // 
            // OrderTypeColumn
            // 
            resources.ApplyResources(this.OrderTypeColumn, "OrderTypeColumn");
            this.OrderTypeColumn.Items.AddRange(new object[] {
            global::ESRI.Solutions.AdvancedLRS.UI.Properties.Resources.Alphanumeric,
            global::ESRI.Solutions.AdvancedLRS.UI.Properties.Resources.Numeric});
            this.OrderTypeColumn.Name = "OrderTypeColumn";
            this.OrderTypeColumn.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.OrderTypeColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
            // 
            // TableColumn
            // 
            resources.ApplyResources(this.TableColumn, "TableColumn");
            this.TableColumn.Name = "TableColumn";
            this.TableColumn.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.TableColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
            // 
            // FieldColumn
            // 
            resources.ApplyResources(this.FieldColumn, "FieldColumn");
            this.FieldColumn.Name = "FieldColumn";
            this.FieldColumn.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.FieldColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
            // 
            // RoutePriorityControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tableLayoutPanel1);
            this.Name = "RoutePriorityControl";
            ((System.ComponentModel.ISupportInitialize)(this.dgvPriorityRules)).EndInit();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Label lblPriorityRules;
        private System.Windows.Forms.Button btnDeleteRule;
        private System.Windows.Forms.Button btnAddRule;
        private System.Windows.Forms.DataGridView dgvPriorityRules;
        private System.Windows.Forms.CheckBox cbxPromptPriorityWhenEditing;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.DataGridViewComboBoxColumn RuleColumn;
        private System.Windows.Forms.DataGridViewComboBoxColumn OrderTypeColumn;
        private System.Windows.Forms.DataGridViewComboBoxColumn TableColumn;
        private System.Windows.Forms.DataGridViewComboBoxColumn FieldColumn;
    }
}
