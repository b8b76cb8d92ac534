using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

namespace ESRI.Solutions.AdvancedLRS.UI
{
    /// <summary>
    /// This class provides functionility for moving items up and down
    /// in a System.Windows.Forms.ListBox. It is marked as internal to
    /// hide it from the public API of this assembly.
    /// </summary>
    internal static class ListBoxHelper
    {
        /// <summary>
        /// Move all selected items from one list box to another.
        /// </summary>
        internal static void MoveSelected(ListBox fromBox, ListBox toBox)
        {
            // Items are copied first because removing from fromBox would otherwise change
            // SelectedItems while it is being iterated. They keep their relative order and are
            // appended to the end of toBox.
            if (fromBox == null || toBox == null)
                return;

            var selectedItems = new List<object>(fromBox.SelectedItems.Count);

            // create a list of items to move
            foreach (var item in fromBox.SelectedItems)
            {
                selectedItems.Add(item);
            }

            foreach (object item in selectedItems)
            {
                // append it to the target list and remove it from the source list
                toBox.Items.Add(item);
                fromBox.Items.Remove(item);
            }
        }

        /// <summary>
        /// Each selected item moves up one slot unless the slot above is also selected, so a
        /// selected block at the top stays put and the selection keeps its shape. For example, with
        /// items 0 and 2 selected among four, item 0 stays and item 2 moves to 1.
        /// </summary>
        internal static void MoveSelectedUp(ListBox listBox)
        {
            if (listBox == null || listBox.Items.Count < 2)
                return;

            // we have to track multiple selected items, so use a binary array to track selected indices.
            var selectedStates = new BitArray(listBox.Items.Count);
            foreach (int index in listBox.SelectedIndices)
                selectedStates[index] = true;

            for (int x = 1; x < listBox.Items.Count; x++)
            {
                if (selectedStates[x] && !selectedStates[x - 1])
                {
                    object TheItem = listBox.Items[x];
                    listBox.Items.RemoveAt(x);
                    listBox.Items.Insert(x - 1, TheItem);
                    // The flags move with the item, so an item that has just moved can stop the
                    // next selected one from passing it.
                    selectedStates[x - 1] = true;
                    selectedStates[x] = false;
                }
            }

            // restore selected indices
            for (int x = 0; x < listBox.Items.Count; x++)
                listBox.SetSelected(x, selectedStates[x]);
        }

        /// <summary>
        /// Mirror of MoveSelectedUp. Scanning from the bottom lets a selected block at the end stay
        /// in place while each gap below a selected item is filled one step at a time.
        /// </summary>
        internal static void MoveSelectedDown(ListBox listBox)
        {
            if (listBox == null || listBox.Items.Count < 2)
                return;

            // we have to track multiple selected items, so use a binary array to track selected indices.
            var selectedStates = new BitArray(listBox.Items.Count);
            foreach (int index in listBox.SelectedIndices)
                selectedStates[index] = true;

            for (int x = listBox.Items.Count - 2; x >= 0; x--)
            {
                if (selectedStates[x] && !selectedStates[x + 1])
                {
                    object TheItem = listBox.Items[x];
                    listBox.Items.RemoveAt(x);
                    listBox.Items.Insert(x + 1, TheItem);
                    selectedStates[x + 1] = true;
                    selectedStates[x] = false;
                }
            }

            // restore selected indices
            for (int x = 0; x < listBox.Items.Count; x++)
                listBox.SetSelected(x, selectedStates[x]);
        }
    }
}
