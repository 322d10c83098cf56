using System.Collections;
using System.Windows.Forms;

namespace LTDClient.Core.Windows
{
    /// <summary>
    /// A list view that sorts its rows by a clicked column.
    /// </summary>
    public class ListViewEx : ListView
    {
        private class ColumnComparer : IComparer
        {
            public int Column;
            public bool Descending;

            public int Compare(object x, object y)
            {
                int result = string.Compare(((ListViewItem)x).SubItems[Column].Text, ((ListViewItem)y).SubItems[Column].Text);
                return Descending ? -result : result;
            }
        }

        /// <summary>
        /// Sorts by the clicked column; a second click on the same column reverses the order.
        /// </summary>
        public void ColumnClicked(ColumnClickEventArgs e)
        {
            var comparer = ListViewItemSorter as ColumnComparer;
            if (comparer != null && comparer.Column == e.Column)
            {
                comparer.Descending = !comparer.Descending;
                Sort();
            }
            else
            {
                ListViewItemSorter = new ColumnComparer { Column = e.Column };
            }
        }
    }
}
