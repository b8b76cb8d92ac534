using System.Windows.Forms;

namespace ESRI.Solutions.RoadsAndHighways.UI.Forms
{
    partial class DeleteCenterlineConflictsForm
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DeleteCenterlineConflictsForm));
            this.lblMessage = new System.Windows.Forms.Label();
            this.dgvConflicts = new System.Windows.Forms.DataGridView();
            this.columnRouteId = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.columnNetwork = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.columnFromDate = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.columnToDate = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.flowLayoutPanelButtons = new System.Windows.Forms.FlowLayoutPanel();
            this.btnOK = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.dgvConflicts)).BeginInit();
            this.flowLayoutPanelButtons.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblMessage
            // 
            resources.ApplyResources(this.lblMessage, "lblMessage");
            this.lblMessage.Dock = System.Windows.Forms.DockStyle.Top;
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.Padding = new System.Windows.Forms.Padding(6);
            // 
            // dgvConflicts
            // 
            this.dgvConflicts.AllowUserToAddRows = false;
            this.dgvConflicts.AllowUserToDeleteRows = false;
            this.dgvConflicts.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.dgvConflicts.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.columnRouteId,
            this.columnNetwork,
            this.columnFromDate,
            this.columnToDate});
            this.dgvConflicts.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgvConflicts.Name = "dgvConflicts";
            this.dgvConflicts.ReadOnly = true;
            this.dgvConflicts.RowHeadersVisible = false;
            this.dgvConflicts.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            // 
            // columnRouteId
            // 
            this.columnRouteId.DataPropertyName = "RouteId";
            resources.ApplyResources(this.columnRouteId, "columnRouteId");
            this.columnRouteId.Name = "columnRouteId";
            this.columnRouteId.ReadOnly = true;
            // 
            // columnNetwork
            // 
            this.columnNetwork.DataPropertyName = "Network";
            resources.ApplyResources(this.columnNetwork, "columnNetwork");
            this.columnNetwork.Name = "columnNetwork";
            this.columnNetwork.ReadOnly = true;
            // 
            // columnFromDate
            // 
            this.columnFromDate.DataPropertyName = "FromDate";
            resources.ApplyResources(this.columnFromDate, "columnFromDate");
            this.columnFromDate.Name = "columnFromDate";
            this.columnFromDate.ReadOnly = true;
            // 
            // columnToDate
            // 
            this.columnToDate.DataPropertyName = "ToDate";
            resources.ApplyResources(this.columnToDate, "columnToDate");
            this.columnToDate.Name = "columnToDate";
            this.columnToDate.ReadOnly = true;
            // 
            // btnOK
            // 
            resources.ApplyResources(this.btnOK, "btnOK");
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Name = "btnOK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // flowLayoutPanelButtons
            // 
            this.flowLayoutPanelButtons.AutoSize = true;
            this.flowLayoutPanelButtons.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.flowLayoutPanelButtons.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
            this.flowLayoutPanelButtons.Controls.Add(this.btnOK);
            this.flowLayoutPanelButtons.Name = "flowLayoutPanelButtons";
            // 
            // DeleteCenterlineConflictsForm
            // 
            resources.ApplyResources(this, "$this");
            this.AcceptButton = this.btnOK;
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnOK;
            this.Controls.Add(this.dgvConflicts);
            this.Controls.Add(this.lblMessage);
            this.Controls.Add(this.flowLayoutPanelButtons);
            this.MinimizeBox = false;
            this.Name = "DeleteCenterlineConflictsForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            ((System.ComponentModel.ISupportInitialize)(this.dgvConflicts)).EndInit();
            this.flowLayoutPanelButtons.ResumeLayout(false);
            this.flowLayoutPanelButtons.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private Label lblMessage;
        private DataGridView dgvConflicts;
        private DataGridViewTextBoxColumn columnRouteId;
        private DataGridViewTextBoxColumn columnNetwork;
        private DataGridViewTextBoxColumn columnFromDate;
        private DataGridViewTextBoxColumn columnToDate;
        private FlowLayoutPanel flowLayoutPanelButtons;
        private Button btnOK;
    }
}
