/*
 * Static helpers that convert between the WinForms SortOrder used for grid sort glyphs and the
 * ComponentModel ListSortDirection used for list sorting, in either direction.
 */
using System.Windows.Forms;
using System.ComponentModel;

namespace TORDALOR.UI.WinForms.Controls
{
    public class DataGridViewsRoutines
    {
        /// <summary>
        /// Converts Windows.Forms.SortOrder to ComponentModel.ListSortDirection.
        /// </summary>
        /// <param name="SortOrder">SortOrder enum to convert.</param>
        /// <returns>Result ListSortDirection enum.</returns>
        public static ListSortDirection ListSortDirectionFromSortOrder(SortOrder SortOrder)
        {
            switch (SortOrder)
            {
                case SortOrder.Ascending:
                    return ListSortDirection.Ascending;
                case SortOrder.Descending:
                    return ListSortDirection.Descending;
                // SortOrder.None has no direction, so it and any undefined value map to Ascending;
                // converting None there and back therefore gives Ascending, not None.
                default:
                    return ListSortDirection.Ascending;
            }
        }

        /// <summary>
        /// Converts ComponentModel.ListSortDirection to Windows.Forms.SortOrder.
        /// </summary>
        /// <param name="ListSortDirection">ListSortDirection enum to convert.</param>
        /// <returns>Result SortOrder enum.</returns>
        public static SortOrder SortOrderFromListSortDirection(ListSortDirection ListSortDirection)
        {
            switch (ListSortDirection)
            {
                case ListSortDirection.Ascending:
                    return SortOrder.Ascending;
                case ListSortDirection.Descending:
                    return SortOrder.Descending;
                // Values outside the two defined members fall back to Ascending, the same default
                // the other method uses.
                default:
                    return SortOrder.Ascending;
            }
        }
    }
}
