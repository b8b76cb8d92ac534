namespace ESRI.Solutions.AdvancedLRS.UI
{
    using System;
    using System.ComponentModel;
    using System.Windows.Forms;

    partial class NetworkRouteIdControl
    {
        private IContainer components = null;
        private RadioButton rbUseSingleFieldRouteId;
        private CheckBox chkAutomaticRouteId;
        private ToolTip toolTip1;
        private TableLayoutPanel tableLayoutPanel1;
        private RadioButton rbUseMultifieldRouteId;
        private TableLayoutPanel tableLayoutPanel2;
        private Label lblAvailableFields;
        private TextBox txtRouteIdFieldName;
        private Label lblSelectedFields;
        private Label lblRouteIdFieldName;
        private Button btnFieldDown;
        private Button btnFieldMoveRight;
        private Button btnFieldUp;
        private Button btnFieldMoveLeft;
        private ListBox lbxAvailableFields;
        private ListBox lbxSelectedFields;
        private Panel pnRouteFieldSelector;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NetworkRouteIdControl));
            this.rbUseSingleFieldRouteId = new System.Windows.Forms.RadioButton();
            this.chkAutomaticRouteId = new System.Windows.Forms.CheckBox();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.pnRouteFieldSelector = new System.Windows.Forms.Panel();
            this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            this.lblAvailableFields = new System.Windows.Forms.Label();
            this.txtRouteIdFieldName = new System.Windows.Forms.TextBox();
            this.lblSelectedFields = new System.Windows.Forms.Label();
            this.lblRouteIdFieldName = new System.Windows.Forms.Label();
            this.btnFieldDown = new System.Windows.Forms.Button();
            this.btnFieldMoveRight = new System.Windows.Forms.Button();
            this.btnFieldUp = new System.Windows.Forms.Button();
            this.btnFieldMoveLeft = new System.Windows.Forms.Button();
            this.lbxAvailableFields = new System.Windows.Forms.ListBox();
            this.lbxSelectedFields = new System.Windows.Forms.ListBox();
            this.rbUseMultifieldRouteId = new System.Windows.Forms.RadioButton();
            this.tableLayoutPanel1.SuspendLayout();
            this.pnRouteFieldSelector.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // rbUseSingleFieldRouteId
            // 
            resources.ApplyResources(this.rbUseSingleFieldRouteId, "rbUseSingleFieldRouteId");
            this.rbUseSingleFieldRouteId.Checked = true;
            this.rbUseSingleFieldRouteId.Name = "rbUseSingleFieldRouteId";
            this.rbUseSingleFieldRouteId.TabStop = true;
            this.rbUseSingleFieldRouteId.UseVisualStyleBackColor = true;
            // 
            // chkAutomaticRouteId
            // 
            resources.ApplyResources(this.chkAutomaticRouteId, "chkAutomaticRouteId");
            this.chkAutomaticRouteId.Name = "chkAutomaticRouteId";
            this.chkAutomaticRouteId.UseVisualStyleBackColor = true;
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.rbUseSingleFieldRouteId, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.pnRouteFieldSelector, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.rbUseMultifieldRouteId, 0, 1);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // pnRouteFieldSelector
            // 
            this.pnRouteFieldSelector.Controls.Add(this.tableLayoutPanel2);
            resources.ApplyResources(this.pnRouteFieldSelector, "pnRouteFieldSelector");
            this.pnRouteFieldSelector.Name = "pnRouteFieldSelector";
            // 
            // tableLayoutPanel2
            // 
            resources.ApplyResources(this.tableLayoutPanel2, "tableLayoutPanel2");
            this.tableLayoutPanel2.Controls.Add(this.lblAvailableFields, 0, 0);
            this.tableLayoutPanel2.Controls.Add(this.txtRouteIdFieldName, 0, 6);
            this.tableLayoutPanel2.Controls.Add(this.lblSelectedFields, 2, 0);
            this.tableLayoutPanel2.Controls.Add(this.lblRouteIdFieldName, 0, 5);
            this.tableLayoutPanel2.Controls.Add(this.btnFieldDown, 3, 3);
            this.tableLayoutPanel2.Controls.Add(this.btnFieldMoveRight, 1, 2);
            this.tableLayoutPanel2.Controls.Add(this.btnFieldUp, 3, 2);
            this.tableLayoutPanel2.Controls.Add(this.btnFieldMoveLeft, 1, 3);
            this.tableLayoutPanel2.Controls.Add(this.lbxAvailableFields, 0, 1);
            this.tableLayoutPanel2.Controls.Add(this.lbxSelectedFields, 2, 1);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            // 
            // lblAvailableFields
            // 
            resources.ApplyResources(this.lblAvailableFields, "lblAvailableFields");
            this.lblAvailableFields.Name = "lblAvailableFields";
            // 
            // txtRouteIdFieldName
            // 
            this.tableLayoutPanel2.SetColumnSpan(this.txtRouteIdFieldName, 3);
            resources.ApplyResources(this.txtRouteIdFieldName, "txtRouteIdFieldName");
            this.txtRouteIdFieldName.Name = "txtRouteIdFieldName";
            // 
            // lblSelectedFields
            // 
            resources.ApplyResources(this.lblSelectedFields, "lblSelectedFields");
            this.lblSelectedFields.Name = "lblSelectedFields";
            // 
            // lblRouteIdFieldName
            // 
            resources.ApplyResources(this.lblRouteIdFieldName, "lblRouteIdFieldName");
            this.lblRouteIdFieldName.Name = "lblRouteIdFieldName";
            // 
            // btnFieldDown
            // 
            resources.ApplyResources(this.btnFieldDown, "btnFieldDown");
            this.btnFieldDown.Name = "btnFieldDown";
            this.btnFieldDown.UseVisualStyleBackColor = true;
            this.btnFieldDown.Click += new System.EventHandler(this.btnFieldDown_Click);
            // 
            // btnFieldMoveRight
            // 
            resources.ApplyResources(this.btnFieldMoveRight, "btnFieldMoveRight");
            this.btnFieldMoveRight.Name = "btnFieldMoveRight";
            this.btnFieldMoveRight.UseVisualStyleBackColor = true;
            this.btnFieldMoveRight.Click += new System.EventHandler(this.btnFieldMoveRight_Click);
            // 
            // btnFieldUp
            // 
            resources.ApplyResources(this.btnFieldUp, "btnFieldUp");
            this.btnFieldUp.Name = "btnFieldUp";
            this.btnFieldUp.UseVisualStyleBackColor = true;
            this.btnFieldUp.Click += new System.EventHandler(this.btnFieldUp_Click);
            // 
            // btnFieldMoveLeft
            // 
            resources.ApplyResources(this.btnFieldMoveLeft, "btnFieldMoveLeft");
            this.btnFieldMoveLeft.Name = "btnFieldMoveLeft";
            this.btnFieldMoveLeft.UseVisualStyleBackColor = true;
            this.btnFieldMoveLeft.Click += new System.EventHandler(this.btnFieldMoveLeft_Click);
            // 
            // lbxAvailableFields
            // 
            resources.ApplyResources(this.lbxAvailableFields, "lbxAvailableFields");
            this.lbxAvailableFields.FormattingEnabled = true;
            this.lbxAvailableFields.Name = "lbxAvailableFields";
            this.tableLayoutPanel2.SetRowSpan(this.lbxAvailableFields, 4);
            this.lbxAvailableFields.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
            this.lbxAvailableFields.Sorted = true;
            // 
            // lbxSelectedFields
            // 
            resources.ApplyResources(this.lbxSelectedFields, "lbxSelectedFields");
            this.lbxSelectedFields.FormattingEnabled = true;
            this.lbxSelectedFields.Name = "lbxSelectedFields";
            this.tableLayoutPanel2.SetRowSpan(this.lbxSelectedFields, 4);
            this.lbxSelectedFields.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
            // 
            // rbUseMultifieldRouteId
            // 
            resources.ApplyResources(this.rbUseMultifieldRouteId, "rbUseMultifieldRouteId");
            this.rbUseMultifieldRouteId.Name = "rbUseMultifieldRouteId";
            this.rbUseMultifieldRouteId.UseVisualStyleBackColor = true;
            this.rbUseMultifieldRouteId.CheckedChanged += new System.EventHandler(this.rbUseMultifieldRouteId_CheckedChanged);
            // 
            // NetworkRouteIdControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tableLayoutPanel1);
            this.Name = "NetworkRouteIdControl";
            this.tableLayoutPanel1.ResumeLayout(false);
            this.pnRouteFieldSelector.ResumeLayout(false);
            this.tableLayoutPanel2.ResumeLayout(false);
            this.tableLayoutPanel2.PerformLayout();
            this.ResumeLayout(false);

        }
    }
}
