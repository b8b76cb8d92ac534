using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using ESRI.ArcGIS.Framework;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.UI.Utils;

namespace ESRI.Solutions.RoadsAndHighways.UI.Forms
{
    /// <summary>
    /// Lists the routes that still use centerlines the user asked to delete: those centerlines are
    /// kept. One row per centerline sequence, with the route id, its network and its dates. The
    /// title names the delete operation (core or custom delete).
    /// </summary>
    public class DeleteCenterlineConflictsForm : Form
    {
        private Label lblMessage;
        private DataGridView dgvConflicts;
        private FlowLayoutPanel flowLayoutPanelButtons;
        private Button btnOK;

        public DeleteCenterlineConflictsForm(IApplication application, Lrs lrs, List<CenterlineSequence> conflictingCenterlineSequences, string operationName)
        {
            InitializeComponent();
            GlobalizationHelper.SetRightToLeft(this);

            if (!string.IsNullOrEmpty(operationName))
                Text = operationName;

            dgvConflicts.DataSource = MakeConflictsTable(lrs, conflictingCenterlineSequences);
        }

        /// <summary>
        /// One row per sequence; the same route on the same network and dates is listed once.
        /// </summary>
        private static DataTable MakeConflictsTable(Lrs lrs, IEnumerable<CenterlineSequence> centerlineSequences)
        {
            var table = new DataTable("CenterlineConflicts");
            table.Columns.Add("Route ID", typeof(string));
            table.Columns.Add("Network", typeof(string));
            table.Columns.Add("From Date", typeof(DateTime));
            table.Columns.Add("To Date", typeof(DateTime));

            if (centerlineSequences == null)
                return table;

            var listed = new HashSet<string>();
            foreach (var centerlineSequence in centerlineSequences.Where(clSeq => clSeq != null))
            {
                string networkName = GetNetworkName(lrs, centerlineSequence.NetworkId);
                string key = centerlineSequence.RouteId + "|" + networkName + "|" + centerlineSequence.FromDate + "|" + centerlineSequence.ToDate;
                if (!listed.Add(key))
                    continue;

                table.Rows.Add(centerlineSequence.RouteId,
                               networkName,
                               centerlineSequence.FromDate.HasValue ? (object)centerlineSequence.FromDate.Value : DBNull.Value,
                               centerlineSequence.ToDate.HasValue ? (object)centerlineSequence.ToDate.Value : DBNull.Value);
            }
            return table;
        }

        /// <summary>
        /// The name of the LRS network with that id; the id itself when the LRS does not know it.
        /// </summary>
        private static string GetNetworkName(Lrs lrs, int? networkId)
        {
            if (!networkId.HasValue)
                return string.Empty;

            Network network = null;
            if (lrs != null && lrs.Networks != null)
                network = lrs.Networks.FirstOrDefault(n => n != null && n.NetworkId == networkId.Value);

            return network != null ? network.Name : networkId.Value.ToString();
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void InitializeComponent()
        {
            this.lblMessage = new Label();
            this.dgvConflicts = new DataGridView();
            this.flowLayoutPanelButtons = new FlowLayoutPanel();
            this.btnOK = new Button();
            ((System.ComponentModel.ISupportInitialize)(this.dgvConflicts)).BeginInit();
            this.flowLayoutPanelButtons.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblMessage
            // 
            this.lblMessage.AutoSize = false;
            this.lblMessage.Dock = DockStyle.Top;
            this.lblMessage.Height = 40;
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.Padding = new Padding(6);
            this.lblMessage.Text = "The selected centerlines are still used by the routes listed below and were not deleted. Retire or realign these routes first.";
            // 
            // dgvConflicts
            // 
            this.dgvConflicts.AllowUserToAddRows = false;
            this.dgvConflicts.AllowUserToDeleteRows = false;
            this.dgvConflicts.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            this.dgvConflicts.Dock = DockStyle.Fill;
            this.dgvConflicts.Name = "dgvConflicts";
            this.dgvConflicts.ReadOnly = true;
            this.dgvConflicts.RowHeadersVisible = false;
            this.dgvConflicts.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            // 
            // btnOK
            // 
            this.btnOK.DialogResult = DialogResult.OK;
            this.btnOK.Name = "btnOK";
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new EventHandler(this.btnOK_Click);
            // 
            // flowLayoutPanelButtons
            // 
            this.flowLayoutPanelButtons.AutoSize = true;
            this.flowLayoutPanelButtons.Dock = DockStyle.Bottom;
            this.flowLayoutPanelButtons.FlowDirection = FlowDirection.RightToLeft;
            this.flowLayoutPanelButtons.Controls.Add(this.btnOK);
            this.flowLayoutPanelButtons.Name = "flowLayoutPanelButtons";
            // 
            // DeleteCenterlineConflictsForm
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.btnOK;
            this.ClientSize = new System.Drawing.Size(520, 320);
            this.Controls.Add(this.dgvConflicts);
            this.Controls.Add(this.lblMessage);
            this.Controls.Add(this.flowLayoutPanelButtons);
            this.MinimizeBox = false;
            this.Name = "DeleteCenterlineConflictsForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            ((System.ComponentModel.ISupportInitialize)(this.dgvConflicts)).EndInit();
            this.flowLayoutPanelButtons.ResumeLayout(false);
            this.flowLayoutPanelButtons.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
