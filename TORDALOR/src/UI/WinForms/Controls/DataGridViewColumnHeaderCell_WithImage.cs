/*
 * Paints a column header that shows an image in place of its text. The base painter draws
 * everything except the content foreground. The owning column's HeaderImage is then drawn centred
 * in the cell. When the column is another type or has no image, the header paints normally.
 */
using System.Drawing;
using System.Windows.Forms;

namespace TORDALOR.UI.WinForms.Controls
{
    /// <summary>
    /// Column header cell that draws the owning column's HeaderImage, centred, in place of the
    /// header text.
    /// </summary>
    public class DataGridViewColumnHeaderCell_WithImage : DataGridViewColumnHeaderCell
    {
        protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex,
            DataGridViewElementStates dataGridViewElementState, object value, object formattedValue, string errorText,
            DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle,
            DataGridViewPaintParts paintParts)
        {
            DataGridViewImageColumn_WithHeaderImage column = this.OwningColumn as DataGridViewImageColumn_WithHeaderImage;
            Image image = column == null ? null : column.HeaderImage;
            // Removing ContentForeground keeps the header text from being drawn under the image.
            // Without an image, the paint parts pass through unchanged.
            base.Paint(graphics, clipBounds, cellBounds, rowIndex, dataGridViewElementState, value, formattedValue, errorText,
                cellStyle, advancedBorderStyle, image == null ? paintParts : paintParts & ~DataGridViewPaintParts.ContentForeground);
            if (image != null && (paintParts & DataGridViewPaintParts.ContentForeground) != 0)
            {
                // Centring example: for a 100-pixel cell and a 16-pixel image, the image starts at
                // cellBounds.X + 42. An image wider than the cell gets a negative offset.
                graphics.DrawImage(image, cellBounds.X + (cellBounds.Width - image.Width) / 2,
                    cellBounds.Y + (cellBounds.Height - image.Height) / 2, image.Width, image.Height);
            }
        }
    }
}
