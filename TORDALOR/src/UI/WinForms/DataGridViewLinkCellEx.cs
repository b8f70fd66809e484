using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;

namespace TORDALOR.UI.WinForms
{
    /// <summary>
    /// Replacement for standard DataGridViewLinkCell.
    /// Adds a property to disable the link.
    /// </summary>
    public class DataGridViewLinkCellEx : DataGridViewLinkCell
    {
        private Cursor defCursor;

        public DataGridViewLinkCellEx()
            : base()
        {
        }

        /// <summary>
        /// Disable or enable link.
        /// Adds "link.Value!=null" condition whether the link must be actived.
        /// When link is disabled, it is painted with the cell text colors and without underline;
        /// enabled again, it takes back the link colors and underline of its column's template.
        /// </summary>
        [DefaultValue(true)]
        public bool LinkEnabled
        {
            get
            {
                // The cell's Value is read each time, so a link becomes active once a value arrives.
                return link && (Value != null);
            }
            set
            {
                link = value;
            }
        }
        private bool link = true;
        // Set while the link colours are replaced by the plain text ones.
        private bool plain;

        /// <summary>
        /// Standard event handler with disabling link painting.
        /// </summary>
        protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex,
            DataGridViewElementStates cellState, object value, object formattedValue, string errorText,
            DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle,
            DataGridViewPaintParts paintParts)
        {
            // fix for text repainting
            if (!link || value == null)
            {
                bool selected = ((cellState & DataGridViewElementStates.Selected) == DataGridViewElementStates.Selected);
                // A disabled link takes the ordinary text colours, and the selection colours when
                // the row is selected, so it reads as plain text on the selection background.
                LinkColor = (selected) ? cellStyle.SelectionForeColor : cellStyle.ForeColor;
                ActiveLinkColor = (selected) ? cellStyle.SelectionForeColor : cellStyle.ForeColor;
                VisitedLinkColor = (selected) ? cellStyle.SelectionForeColor : cellStyle.ForeColor;
                LinkBehavior = LinkBehavior.NeverUnderline;
                plain = true;
            }
            else if (plain)
            {
                DataGridViewLinkCell template = OwningColumn?.CellTemplate as DataGridViewLinkCell ?? new DataGridViewLinkCell();
                LinkColor = template.LinkColor;
                ActiveLinkColor = template.ActiveLinkColor;
                VisitedLinkColor = template.VisitedLinkColor;
                LinkBehavior = template.LinkBehavior;
                plain = false;
            }

            base.Paint(graphics, clipBounds, cellBounds, rowIndex, cellState, value,
                formattedValue, errorText, cellStyle, advancedBorderStyle, paintParts);
        }

        // Check whether the mouse coordinates are within the link text bounds.
        private bool LinkBoundsContainPoint(int x, int y, int rowIndex)
        {
            // Content bounds are the link text area, so a point on the cell's empty space does not
            // count as being over the link.
            Rectangle bounds = GetContentBounds(rowIndex);
            if (bounds.Contains(x, y))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Standard event handler with link mouse move processing.
        /// </summary>
        protected override void OnMouseMove(DataGridViewCellMouseEventArgs e)
        {
            if (!link && DataGridView != null)
            {
                if (LinkBoundsContainPoint(e.X, e.Y, e.RowIndex))
                {
                    // Coordinates are replaced with int.MaxValue so the base handler sees the
                    // mouse as outside the link text; this keeps the hand cursor and hover styling
                    // off a disabled link.
                    DataGridViewCellMouseEventArgs arg = new DataGridViewCellMouseEventArgs(
                        e.ColumnIndex, e.RowIndex, int.MaxValue, int.MaxValue, e);
                    base.OnMouseMove(arg);
                }
                else
                {
                    base.OnMouseMove(e);
                }
            }
            else
            {
                base.OnMouseMove(e);
            }
        }

        /// <summary>
        /// Standard event handler with link mouse down processing.
        /// </summary>
        protected override void OnMouseDown(DataGridViewCellMouseEventArgs e)
        {
            if (!link && DataGridView != null)
            {
                // The same coordinate substitution as in OnMouseMove stops the base from treating
                // a press on disabled link text as a link activation.
                if (LinkBoundsContainPoint(e.X, e.Y, e.RowIndex))
                {
                    DataGridViewCellMouseEventArgs arg = new DataGridViewCellMouseEventArgs(
                        e.ColumnIndex, e.RowIndex, int.MaxValue, int.MaxValue, e);
                    base.OnMouseDown(arg);
                }
                else
                {
                    base.OnMouseDown(e);
                }
            }
            else
            {
                base.OnMouseDown(e);
            }
        }

        /// <summary>
        /// Standard event handler with link key up processing.
        /// </summary>
        protected override void OnKeyUp(KeyEventArgs e, int rowIndex)
        {
            // Key handling is skipped entirely for a disabled link so the key that would activate
            // the link does nothing.
            if (link)
            {
                base.OnKeyUp(e, rowIndex);
            }
        }

        /// <summary>
        /// Standard event handler with default cursor definition.
        /// </summary>
        protected override void OnDataGridViewChanged()
        {
            if (DataGridView != null)
            {
                // The grid's cursor is remembered when the cell joins a grid, so it can be
                // restored after a click.
                defCursor = DataGridView.Cursor;
            }
            base.OnDataGridViewChanged();
        }

        protected override void OnContentClick(DataGridViewCellEventArgs e)
        {
            if ((DataGridView != null) && (defCursor!=null))
            {
                // After a content click the grid's cursor is put back to the remembered one, so
                // the hand cursor from the link does not stay in place.
                DataGridView.Cursor = defCursor;
            }
            base.OnContentClick(e);
        }
    }
}
