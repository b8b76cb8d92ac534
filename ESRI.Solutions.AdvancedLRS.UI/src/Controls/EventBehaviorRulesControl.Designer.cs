namespace ESRI.Solutions.AdvancedLRS.UI.Controls
{
	partial class EventBehaviorRulesControl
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EventBehaviorRulesControl));
			this.cbListViewCombo = new System.Windows.Forms.ComboBox();
			this.pnlEventLayer = new System.Windows.Forms.Panel();
			this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
			this.lblEventLayer = new System.Windows.Forms.Label();
			this.cboEventLayer = new System.Windows.Forms.ComboBox();
			this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
			this.panel1 = new System.Windows.Forms.Panel();
			this.behaviorRulesList = new ComboBoxListView();
			this.pnlEventLayer.SuspendLayout();
			this.tableLayoutPanel2.SuspendLayout();
			this.tableLayoutPanel1.SuspendLayout();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// cbListViewCombo
			// 
			this.cbListViewCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbListViewCombo.FormattingEnabled = true;
			this.cbListViewCombo.Items.AddRange(new object[] {
			resources.GetString("cbListViewCombo.Items"),
			resources.GetString("cbListViewCombo.Items1"),
			resources.GetString("cbListViewCombo.Items2"),
			resources.GetString("cbListViewCombo.Items3")});
			resources.ApplyResources(this.cbListViewCombo, "cbListViewCombo");
			this.cbListViewCombo.Name = "cbListViewCombo";
			this.cbListViewCombo.SelectedValueChanged += new System.EventHandler(this.cboListView_SelectedValueChanged);
			this.cbListViewCombo.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.cboListView_KeyPress);
			this.cbListViewCombo.Leave += new System.EventHandler(this.cboListView_Leave);
			// 
			// pnlEventLayer
			// 
			resources.ApplyResources(this.pnlEventLayer, "pnlEventLayer");
			this.pnlEventLayer.Controls.Add(this.tableLayoutPanel2);
			this.pnlEventLayer.Name = "pnlEventLayer";
			// 
			// tableLayoutPanel2
			// 
			resources.ApplyResources(this.tableLayoutPanel2, "tableLayoutPanel2");
			this.tableLayoutPanel2.Controls.Add(this.lblEventLayer, 0, 0);
			this.tableLayoutPanel2.Controls.Add(this.cboEventLayer, 0, 1);
			this.tableLayoutPanel2.Name = "tableLayoutPanel2";
			// 
			// lblEventLayer
			// 
			resources.ApplyResources(this.lblEventLayer, "lblEventLayer");
			this.lblEventLayer.Name = "lblEventLayer";
			// 
			// cboEventLayer
			// 
			resources.ApplyResources(this.cboEventLayer, "cboEventLayer");
			this.cboEventLayer.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cboEventLayer.FormattingEnabled = true;
			this.cboEventLayer.Name = "cboEventLayer";
			this.cboEventLayer.SelectedIndexChanged += new System.EventHandler(this.cboEventLayer_SelectedIndexChanged);
			// 
			// tableLayoutPanel1
			// 
			resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
			this.tableLayoutPanel1.Controls.Add(this.pnlEventLayer, 0, 0);
			this.tableLayoutPanel1.Controls.Add(this.panel1, 0, 1);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.cbListViewCombo);
			this.panel1.Controls.Add(this.behaviorRulesList);
			resources.ApplyResources(this.panel1, "panel1");
			this.panel1.Name = "panel1";
			// 
			// behaviorRulesList
			// 
			this.behaviorRulesList.BorderStyle = System.Windows.Forms.BorderStyle.None;
			resources.ApplyResources(this.behaviorRulesList, "behaviorRulesList");
			this.behaviorRulesList.Name = "behaviorRulesList";
			this.behaviorRulesList.UseCompatibleStateImageBehavior = false;
			this.behaviorRulesList.View = System.Windows.Forms.View.Details;
			this.behaviorRulesList.MouseUp += new System.Windows.Forms.MouseEventHandler(this.behaviorRulesList_MouseUp);
			// 
			// EventBehaviorRulesControl
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.tableLayoutPanel1);
			this.Name = "EventBehaviorRulesControl";
			this.Load += new System.EventHandler(this.EventBehaviorRulesControl_Load);
			this.Resize += new System.EventHandler(this.EventBehaviorRulesControl_Resize);
			this.pnlEventLayer.ResumeLayout(false);
			this.pnlEventLayer.PerformLayout();
			this.tableLayoutPanel2.ResumeLayout(false);
			this.tableLayoutPanel2.PerformLayout();
			this.tableLayoutPanel1.ResumeLayout(false);
			this.tableLayoutPanel1.PerformLayout();
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		private System.Windows.Forms.ComboBox cbListViewCombo;
		private System.Windows.Forms.Panel pnlEventLayer;
		private System.Windows.Forms.ComboBox cboEventLayer;
		private System.Windows.Forms.Label lblEventLayer;
		private ComboBoxListView behaviorRulesList;
		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
		private System.Windows.Forms.Panel panel1;
	}
}
