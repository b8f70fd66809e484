namespace TORDALOR.UI.WinForms
{
	using System.Drawing;
	using System.Windows.Forms;

	/// <summary>
	/// Предоставляет возможность рендеринга элементов панели X509CertificateBox
	/// без рамок кнопок.
	/// </summary>
	internal sealed class X509CertificateBoxRenderer : ToolStripProfessionalRenderer
	{
		// Панель на которой находится рендерер
		private X509CertificateBox box;

		/// <summary>
		/// Инициализирует экземпляр класса.
		/// </summary>
		public X509CertificateBoxRenderer(X509CertificateBox cbox) : base()
		{
			// Square corners, so the background fill below covers the whole strip.
			RoundedEdges = false;
			this.box = cbox;
		}

		/// <summary>
		/// Отрисовывает фон панели.
		/// </summary>
		protected override void OnRenderToolStripBackground(ToolStripRenderEventArgs e)
		{
			// Painted with the owning box's BackColor so the strip blends into it. The box must
			// not be null by the first paint.
			using (SolidBrush brush = new SolidBrush(this.box.BackColor))
			{
				e.Graphics.FillRectangle(brush, e.AffectedBounds);	
			}
		}

		/// <summary>
		/// Переопределенный метод, не реализует функциональности.
		/// </summary>
		protected override void OnRenderToolStripBorder(ToolStripRenderEventArgs e)
		{
		}
	}
}
