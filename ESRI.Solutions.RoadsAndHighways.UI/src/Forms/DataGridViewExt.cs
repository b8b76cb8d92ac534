/*
 * Moves the grid's current cell on Tab and Shift+Tab so that it lands only on cells the user can
 * edit, and hands focus to the neighbouring control once it passes the first or last such cell.
 * ProcessCmdKey catches the two keys and calls FindNextCell or FindPreviousCell repeatedly until a
 * cell that is not read-only turns up. Each finder scans the rest of the current row and then the
 * adjacent row for a visible, non-read-only column.
 */
using System;
using System.Windows.Forms;

namespace ESRI.Solutions.RoadsAndHighways.UI.Forms
{
    /// <summary>
    /// Extended data grid view support
    /// </summary>
    public class DataGridViewExt : DataGridView
    {
        /// <summary>
        /// Key processing on tab
        /// </summary>
        /// <param name="msg">key message</param>
        /// <param name="keyData">key data</param>
        /// <returns>true if processed</returns>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // With no current cell there is no position to step from, so the keys keep their
            // default handling.
            if (CurrentCell == null)
                return base.ProcessCmdKey(ref msg, keyData);

            // Back (8) combined with LButton (1) gives 9, the value of Tab, so this test matches
            // Shift+Tab.
            if (keyData == (Keys.Back | Keys.Shift | Keys.LButton | Keys.Shift))
            {
                DataGridViewCell cell = FindPreviousCell(CurrentCell.RowIndex, CurrentCell.ColumnIndex);

                // The finders skip only read-only and hidden columns, so this loop also steps past cells
                // marked read-only one by one. Each step moves strictly backwards, so it ends.
                while (cell != null && cell.ReadOnly)
                {
                    cell = FindPreviousCell(cell.RowIndex, cell.ColumnIndex);
                }
                    
                // Null means no earlier editable cell exists, so focus moves backward to the
                // previous tab-stop control, wrapping around the container if needed.
                if (cell == null)
                    Parent.SelectNextControl(this, false, true, true, true);
                else
                    CurrentCell = cell;

                // Returning true in both branches consumes the key, so the base grid does not move
                // the current cell a second time.
                return true;
            }
            else if (keyData == (Keys.Tab))
            {
                DataGridViewCell cell = FindNextCell(CurrentCell.RowIndex, CurrentCell.ColumnIndex);

                while (cell != null && cell.ReadOnly)
                {
                    cell = FindNextCell(cell.RowIndex, cell.ColumnIndex);
                }

                // Past the last editable cell, focus moves forward to the next tab-stop control
                // instead.
                if (cell == null)
                    Parent.SelectNextControl(this, true, true, true, true);
                else
                    CurrentCell = cell;

                return true;
            }

            return base.ProcessCmdKey(ref msg, keyData);
        }

        /// <summary>
        /// Example: with four columns where column 2 is read-only, starting at row 0, column 1, the
        /// scan skips column 2 and returns the cell at column 3, row 0; starting at column 3 of the
        /// last row it returns null.
        /// </summary>
        private DataGridViewCell FindNextCell(int row, int col)
        // Find the next cell in the grid going across -> down -> across (for tab key)
        {
            int foundCol = -1;
            int foundRow = row;

            for (int colIndx = col + 1; colIndx < Columns.Count; colIndx++)
            {
                if (!Columns[colIndx].ReadOnly && Columns[colIndx].Visible)
                {
                    foundCol = colIndx;
                    break;
                }
            }

            if (foundCol == -1)
            {
                // No suitable column lies to the right, so the search moves to the next row and
                // takes its first editable visible column.
                foundRow++;
                if (foundRow < Rows.Count)
                {
                    // next row
                    for (int colIndx = 0; colIndx < Columns.Count; colIndx++)
                    {
                        if (!Columns[colIndx].ReadOnly && Columns[colIndx].Visible)
                        {
                            foundCol = colIndx;
                            break;
                        }
                    }
                }
                else
                {
                    // Beyond the last row there is no next cell, and the -1 makes the method
                    // return null.
                    foundRow = -1;
                }
            }

            // The grid indexer takes the column index first and the row index second.
            if (foundRow != -1 && foundCol != -1)
                return this[foundCol, foundRow];

            return null;
        }

        private DataGridViewCell FindPreviousCell(int row, int col)
        // Find the previous cell in the grid going across -> up -> across (for shift tab key)
        {
            int foundCol = -1;
            int foundRow = row;

            for (int colIndx = col - 1; colIndx >= 0; colIndx--)
            {
                if (!Columns[colIndx].ReadOnly && Columns[colIndx].Visible)
                {
                    foundCol = colIndx;
                    break;
                }
            }

            // As in FindNextCell, but this steps to the row above and scans it from its last
            // column leftwards.
            if (foundCol == -1)
            {
                foundRow--;
                if (foundRow >= 0)
                {
                    // previous row
                    for (int colIndx = Columns.Count - 1; colIndx >= 0; colIndx--)
                    {
                        if (!Columns[colIndx].ReadOnly && Columns[colIndx].Visible)
                        {
                            foundCol = colIndx;
                            break;
                        }
                    }
                }
                else
                {
                    foundRow = -1;
                }
            }

            if (foundRow != -1 && foundCol != -1)
                return this[foundCol, foundRow];

            return null;
        }

        #region Component Designer generated code
        /// <summary>
        /// Initialize the component
        /// </summary>
        private void InitializeComponent()
        {
            ((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
            this.SuspendLayout();
            // 
            // DataGridViewExt
            // 
            ((System.ComponentModel.ISupportInitialize)(this)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion
    }
}
