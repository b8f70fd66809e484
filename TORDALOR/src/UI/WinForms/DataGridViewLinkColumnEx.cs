using System.Windows.Forms;

namespace TORDALOR.UI.WinForms
{
    /// <summary>
    /// Replacement for standard DataGridViewLinkColumn.
    /// Adds DataGridViewLinkCellEx as column template.
    /// </summary>
    public class DataGridViewLinkColumnEx : DataGridViewLinkColumn
    {
        public DataGridViewLinkColumnEx()
            : base()
        {
            // Cells added to this column are copies of this template, so every cell gets the
            // disable-link behaviour.
            CellTemplate=new DataGridViewLinkCellEx();
        }
    }
}
