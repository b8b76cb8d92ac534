using ESRI.Solutions.AdvancedLRS.UI.Properties;
using ESRI.Solutions.AdvancedLRS.UI.Utils;
using System.Windows.Forms;

namespace ESRI.Solutions.AdvancedLRS.UI.Forms
{
    /// <summary>
    /// This form is degined to display information about duplicates in a route table that
    /// the user is attempting to georeference to a spatial feature class.
    /// The purpose of this form is to clearly inform the user of imperfections in their route
    /// datasets with lots of detail, ultimately making the task of making their dataset usable
    /// by LRS much more simple.
    /// </summary>
    public partial class RouteDuplicatesForm : Form
    {
        /// <summary>
        /// Default Constructor
        /// </summary>
        public RouteDuplicatesForm()
        {
            InitializeComponent();
            GlobalizationHelper.SetRightToLeft(this);
            // A RichTextBox has no context menu of its own, so cut, copy and paste items are
            // added, but only when the designer has not assigned a menu.
            if (rtbDups.ContextMenuStrip == null)
            {
                var contextMenu = new ContextMenuStrip { ShowImageMargin = false };
                var cutToolStripMenuItem = new ToolStripMenuItem(Resources.Cut);
                cutToolStripMenuItem.Click += (sender, e) =>
                {
                    rtbDups.Cut();
                };
                contextMenu.Items.Add(cutToolStripMenuItem);
                var copyToolStripMenuItem = new ToolStripMenuItem(Resources.Copy);
                copyToolStripMenuItem.Click += (sender, e) =>
                {
                    rtbDups.Copy();
                };
                contextMenu.Items.Add(copyToolStripMenuItem);
                var pasteToolStripMenuItem = new ToolStripMenuItem(Resources.Paste);
                pasteToolStripMenuItem.Click += (sender, e) =>
                {
                    rtbDups.Paste();
                };
                contextMenu.Items.Add(pasteToolStripMenuItem);
                rtbDups.ContextMenuStrip = contextMenu;
            }
        }

        /// <summary>
        /// (public void) SetDuplicateList:
        /// Consumes a string formatted list of duplicate routes, provided by the georeferencing
        /// method of routes.
        /// returns nothing, only sets the list.
        /// </summary>
        /// <param name="dups"></param>
        public void SetDuplicateList(string dups)
        {
            // Replaces any earlier list instead of appending to it; the text is shown as given,
            // with no parsing or formatting.
            rtbDups.Text = dups;
        }
    }
}
