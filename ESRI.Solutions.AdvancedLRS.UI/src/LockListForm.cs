/*
 * Shows route lock rows in a modal grid and returns the user's OK or Cancel choice through
 * ShowDialog. The rows arrive as a list of anonymous objects, and each public property becomes a
 * column. The caller decides whether the "don't prompt" checkbox appears. Checking it writes the
 * registry value that LockChecker reads before listing the locks it is about to acquire. A button
 * exports the grid to Notepad as quoted, comma-separated text.
 */
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using ESRI.Solutions.AdvancedLRS.UI.ExtensionMethods;

namespace ESRI.Solutions.AdvancedLRS.UI
{
    public partial class LockListForm : Form
    {
        public LockListForm(string titleText, List<object> dataSource, bool showDontPromptMessage, DataGridViewAutoSizeColumnsMode autoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells)
        {
            InitializeComponent();
            if (!string.IsNullOrEmpty(titleText))
            {
                txtTitle.Text = titleText;
            }
            txtTitle.SetSize();
            chkDontPrompt.SetSize();
            // The autosize mode is applied before the data source is bound, so the columns created
            // from the object properties use it.
            dgvRouteLocks.AutoSizeColumnsMode = autoSizeColumnsMode;
            dgvRouteLocks.DataSource = dataSource;
            chkDontPrompt.Enabled = showDontPromptMessage;
            chkDontPrompt.Visible = showDontPromptMessage;
            // The hidden checkbox's row height goes to the grid, so no blank gap is left.
            dgvRouteLocks.Height = showDontPromptMessage ? dgvRouteLocks.Height : dgvRouteLocks.Height + chkDontPrompt.Height;
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// Put the DataGridView contents in quotes, separated by comma in an instance of Notepad.
        /// </summary>
        private void btnNotepad_Click(object sender, EventArgs e)
        {
            StringBuilder outputText = new StringBuilder();
            IEnumerable<DataGridViewColumn> columns = dgvRouteLocks.Columns.Cast<DataGridViewColumn>();
            // The header line holds each column's header text, quoted, followed by one quoted line
            // per grid row.
            outputText.AppendLine(string.Join(",", columns.Select(column => "\"" + column.HeaderText + "\"").ToArray()));

            foreach (DataGridViewRow row in dgvRouteLocks.Rows)
            {
                IEnumerable<DataGridViewCell> cells = row.Cells.Cast<DataGridViewCell>();
                outputText.AppendLine(string.Join(",", cells.Select(cell => "\"" + cell.Value + "\"").ToArray()));
            }

            GenericUtils.ShowInNotepad(outputText.ToString());

        }

        private void chkDontPrompt_CheckedChanged(object sender, EventArgs e)
        {
            // Only checking writes the value 1, and this form never clears it, so unchecking does
            // not bring the prompt back.
            if (chkDontPrompt.Checked)
            {
                RegistryHelper.SetRegistryKey("SOFTWARE\\EsriLocationReferencing", "DoNotPromptToAcquireLocks", 1);
            }
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

    }
}
