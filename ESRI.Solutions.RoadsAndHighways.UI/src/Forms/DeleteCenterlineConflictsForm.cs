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
    public partial class DeleteCenterlineConflictsForm : Form
    {
        public DeleteCenterlineConflictsForm(IApplication application, Lrs lrs, List<CenterlineSequence> conflictingCenterlineSequences, string operationName)
        {
            InitializeComponent();
            GlobalizationHelper.SetRightToLeft(this);

            if (!string.IsNullOrEmpty(operationName))
                Text = operationName;

            // The grid shows only its own columns, bound by name to the table's.
            dgvConflicts.AutoGenerateColumns = false;
            dgvConflicts.DataSource = MakeConflictsTable(lrs, conflictingCenterlineSequences);
        }

        /// <summary>
        /// One row per sequence; the same route on the same network and dates is listed once.
        /// </summary>
        private static DataTable MakeConflictsTable(Lrs lrs, IEnumerable<CenterlineSequence> centerlineSequences)
        {
            var table = new DataTable("CenterlineConflicts");
            table.Columns.Add("RouteId", typeof(string));
            table.Columns.Add("Network", typeof(string));
            table.Columns.Add("FromDate", typeof(DateTime));
            table.Columns.Add("ToDate", typeof(DateTime));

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
    }
}
