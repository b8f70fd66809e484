/*
 * Link column whose new cells are built from the colour-fixing link cell template.
 */
using System.Windows.Forms;

namespace TORDALOR.UI.WinForms.Controls
{
    public class DataGridViewLinkColumn_ColorFix : DataGridViewLinkColumnEx
    {
        public DataGridViewLinkColumn_ColorFix()
        {
            CellTemplate = new DataGridViewLinkCell_ColorFix();
        }
    }
}
