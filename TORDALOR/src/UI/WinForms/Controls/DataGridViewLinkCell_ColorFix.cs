/*
 * Paints a link cell whose colours follow the row selection. Before each paint it picks either
 * link colours or plain text colours, based on the cell state, the link flag and the owning
 * column, and then hands the drawing to the base cell.
 */
using System.Windows.Forms;
using System.Drawing;

namespace TORDALOR.UI.WinForms.Controls
{
    /// <summary>
    /// Replacement for standard DataGridViewLinkCell.
    /// Fix problem with wrong colors after selection changed.
    /// </summary>
    public class DataGridViewLinkCell_ColorFix : DataGridViewLinkCellEx
    {
        protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex,
            DataGridViewElementStates cellState, object value, object formattedValue, string errorText,
            DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle,
            DataGridViewPaintParts paintParts)
        {
            // Colours are reset only for cells in a link column; in any other column they are left
            // as they are, and the base paint runs unchanged.
            DataGridViewLinkColumn linkcolumn = this.OwningColumn as DataGridViewLinkColumn;
            if (linkcolumn != null)
            {
                // fix for text repainting
                if ((cellState & DataGridViewElementStates.Selected) == DataGridViewElementStates.Selected)
                {
                    // A disabled link or a null value is drawn as plain text, in the selection
                    // fore colour and with no underline, so it matches the selected row.
                    if (!LinkEnabled || (value == null))
                    {
                        LinkBehavior = LinkBehavior.NeverUnderline;
                        ActiveLinkColor = cellStyle.SelectionForeColor;
                        LinkColor = cellStyle.SelectionForeColor;
                        VisitedLinkColor = cellStyle.SelectionForeColor;
                    }
                    else
                    {
                        // An active link in a selected row takes back the column's own colours and
                        // underline, so plain colours set on an earlier paint do not remain.
                        LinkBehavior = LinkBehavior.SystemDefault;
                        ActiveLinkColor = linkcolumn.ActiveLinkColor;
                        LinkColor = linkcolumn.LinkColor;
                        VisitedLinkColor = linkcolumn.VisitedLinkColor;
                    }
                }
                else
                {
                    // Unselected rows follow the same rule, using the normal fore colour instead
                    // of the selection one.
                    if (!LinkEnabled || (value == null))
                    {
                        LinkBehavior = LinkBehavior.NeverUnderline;
                        ActiveLinkColor = cellStyle.ForeColor;
                        LinkColor = cellStyle.ForeColor;
                        VisitedLinkColor = cellStyle.ForeColor;
                    }
                    else
                    {
                        LinkBehavior = LinkBehavior.SystemDefault;
                        ActiveLinkColor = linkcolumn.ActiveLinkColor;
                        LinkColor = linkcolumn.LinkColor;
                        VisitedLinkColor = linkcolumn.VisitedLinkColor;
                    }
                }
            }
            // The colours are stored on the cell before this call, and the base cell receives the
            // paint arguments unchanged.
            base.Paint(graphics, clipBounds, cellBounds, rowIndex, cellState, value,
                formattedValue, errorText, cellStyle, advancedBorderStyle, paintParts);
        }
    }
}
