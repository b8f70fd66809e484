using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

using System.Windows.Forms.VisualStyles;

namespace TORDALOR.UI.WinForms.Controls
{
    public class DataGridViewImageColumn_WithHeaderImage : DataGridViewImageColumn
    {
        [Browsable(true)]
        [EditorBrowsable(EditorBrowsableState.Always)]
        public System.Drawing.Image HeaderImage
        {
            get;
            set;
        }

        public DataGridViewImageColumn_WithHeaderImage()
            : base()
        {
            // Header cells created for this column use the image-aware header cell type, which
            // draws HeaderImage.
            DefaultHeaderCellType = typeof(DataGridViewColumnHeaderCell_WithImage);
            // Mono builds the header cell in the base constructor and ignores the default type.
            HeaderCell = new DataGridViewColumnHeaderCell_WithImage();
        }

        public override object Clone()
        {
            object o = base.Clone();
            DataGridViewImageColumn_WithHeaderImage image = o as DataGridViewImageColumn_WithHeaderImage;
            if (image != null)
            {
                // The designer and grid copy columns via Clone, and the base copy does not know
                // about HeaderImage, so it is carried over here; the image reference is shared,
                // not duplicated.
                image.HeaderImage = HeaderImage;
            }
            return o;
        }
    }
}
