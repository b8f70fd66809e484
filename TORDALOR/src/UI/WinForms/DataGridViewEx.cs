/*
 * A read-only, full-row-select DataGridView that paints text box, link, combo box and check box
 * cells and column headers itself. Subclasses supply per-cell colors, fonts and a leading icon
 * through virtual hooks. When an icon is drawn in a body cell, its indent is stored per column and
 * row, and OnCellFormatting reapplies it as left padding on later formatting passes. Fill column
 * sizing is set up once, on the first data source change, by InitFillMode, and OnResize then uses
 * its record of switched columns to keep their proportions. Shadowed properties with DefaultValue
 * attributes and ShouldSerialize/Reset pairs control designer serialization, and a reflection step
 * can install a ToolTip with a custom auto-pop delay.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Reflection;

namespace TORDALOR.UI.WinForms
{
	/// <summary>
	/// Every property set in the constructor has a matching DefaultValue attribute or
	/// ShouldSerialize/Reset pair below, so the designer writes only values that were changed from
	/// these settings.
	/// </summary>
	public class DataGridViewEx : DataGridView
	{
		/// <summary>
		/// Shared defaults read by the constructor and by the ShouldSerialize and Reset methods.
		/// Changing one affects grids created afterwards and what the designer treats as default.
		/// The alternating color equals the normal window color, so alternate rows look the same
		/// unless it is changed.
		/// </summary>
		public static Color DefaultBackgroundColor = SystemColors.Window;
		public static Color DefaultAlternatingBackColor = SystemColors.Window;
		public static Color DefaultSelectionBackColor = SystemColors.Highlight;
		public static Color DefaultSelectionForeColor = SystemColors.HighlightText;

		/// <summary>
		/// Null until InitFillMode runs. After that it holds one bit per column that existed at
		/// that time, set for each column switched from None to Fill. A zero-length array records
		/// that setup ran and found no fill column. OnResize only touches columns whose index is
		/// below its length.
		/// </summary>
		private BitArray save;

		/// <summary>
		/// CellToolTipAutoPopDelay is set to 5000 here, the value OnCellToolTipTextNeeded treats as
		/// unchanged.
		/// </summary>
		public DataGridViewEx()
		{
			AutoGenerateColumns = false;
			AllowUserToAddRows = false;
			AllowUserToDeleteRows = false;
			CellBorderStyle = DataGridViewCellBorderStyle.None;
			ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
			ColumnHeadersHeight = 22;
			ColumnHeadersDefaultCellStyle.WrapMode = DataGridViewTriState.False;
			RowHeadersVisible = false;
			ReadOnly = true;
			SelectionMode = DataGridViewSelectionMode.FullRowSelect;
			BackgroundColor = DefaultBackgroundColor;
			AllowUserToResizeRows = false;
			AlternatingRowsDefaultCellStyle.BackColor = DefaultAlternatingBackColor;
			AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
			CausesValidation = false;
			DefaultCellStyle.SelectionBackColor = DefaultSelectionBackColor;
			DefaultCellStyle.SelectionForeColor = DefaultSelectionForeColor;
			EditMode = DataGridViewEditMode.EditProgrammatically;
			MultiSelect = false;
			StandardTab = true;
			CellToolTipAutoPopDelay = 5000;
		}

		/// <summary>
		/// style1 briefly takes style2's font, so Equals judges every other setting on its own. The
		/// two original fonts are then compared with Font.Equals: two nulls match, and one null
		/// does not. style1's font is restored in the finally block even if Equals throws, so
		/// callers see it unchanged.
		/// </summary>
		public static bool DataGridViewCellStyleEquals(DataGridViewCellStyle style1,
			DataGridViewCellStyle style2)
		{
			Font f1 = style1.Font;
			Font f2 = style2.Font;
			style1.Font = style2.Font;

			try {
				if (!style1.Equals(style2))
					return false;

				if (f1 == null && f2 == null)
					return true;

				if (f1 == null || f2 == null)
					return false;

				return f1.Equals(f2);
			} finally {
				style1.Font = f1;
			}
		}

		/// <summary>
		/// Walks Columns in collection order, not display order, and returns the Index of the first
		/// visible column. It returns 0 when there are no columns or none is visible.
		/// </summary>
		public int GetFirstVisibleColumnIndex()
		{
			foreach (DataGridViewColumn col in Columns)
				if (col.Visible)
					return col.Index;

			return 0;
		}

		/// <summary>
		/// Out-of-range indexes are rejected with ArgumentOutOfRangeException before the collection
		/// indexer is reached.
		/// </summary>
		public void SetColumnVisible(int num, bool visible)
		{
			if (num < 0 || num >= Columns.Count)
				throw new ArgumentOutOfRangeException("num");

			Columns[num].Visible = visible;
		}

		/// <summary>
		/// Exposes the protected ShowFocusCues value to other types in the same assembly.
		/// </summary>
		internal bool ShowFocusCuesInternal
		{
			get {
				return ShowFocusCues;
			}
		}

		/// <summary>
		/// Draws the icon from SelectColumnHeaderImage and returns the left padding the header text
		/// needs. With empty header text the image is centered and 0 is returned, because no text
		/// must be moved aside. For example, bounds 100 wide with a 16-pixel image place it at
		/// Left+42. With text, the image sits 4 pixels from the left and 20 is returned, whatever
		/// the image width.
		/// </summary>
		protected virtual int DrawColumnHeaderIcons(Graphics g, DataGridViewCell cell, Rectangle bounds)
		{
			Image image = SelectColumnHeaderImage(cell);

			if (image != null) {
				if (string.IsNullOrEmpty(cell.OwningColumn.HeaderText)) {
					Rectangle r = new Rectangle(
						bounds.Left + (bounds.Width - image.Width) / 2,
						bounds.Top + (bounds.Height - image.Height) / 2,
						image.Width,
						image.Height
					);
					g.DrawImage(image, r);
				} else {
					Rectangle r = new Rectangle(
						bounds.Left + 4,
						bounds.Top + (bounds.Height - image.Height) / 2,
						image.Width,
						image.Height
					);
					g.DrawImage(image, r);
					return 20;
				}
			}

			return 0;
		}

		/// <summary>
		/// Draws a row icon only in the first visible column, 4 pixels in and vertically centered.
		/// Returns 20 as the text indent when an image was drawn and 0 otherwise; OnCellPainting
		/// stores that value per cell.
		/// </summary>
		protected virtual int DrawIcons(Graphics g, DataGridViewCell cell, Rectangle bounds)
		{
			if (cell.ColumnIndex == GetFirstVisibleColumnIndex()) {
				Image image = SelectImage(cell);

				if (image != null) {
					Rectangle r = new Rectangle(
						bounds.Left + 4,
						bounds.Top + (bounds.Height - image.Height) / 2,
						image.Width,
						image.Height
					);
					g.DrawImage(image, r);
					return 20;
				}
			}

			return 0;
		}

		/// <summary>
		/// Subclass hook that returns an image for a column header cell, or null for none. The base
		/// returns null, so by default no header icons are drawn.
		/// </summary>
		protected virtual Image SelectColumnHeaderImage(DataGridViewCell cell)
		{
			return null;
		}

		/// <summary>
		/// Subclass hook that picks a row icon for a cell in the first visible column. Null means
		/// no icon and no indent.
		/// </summary>
		protected virtual Image SelectImage(DataGridViewCell cell)
		{
			return null;
		}

		/// <summary>
		/// Copies the painting style's font, or the cell's inherited font when that is null.
		/// OnCellPainting disposes the result after painting, so an override must return an
		/// instance the caller may dispose.
		/// </summary>
		protected virtual Font CreateColumnHeaderFont(DataGridViewCell cell,
			DataGridViewCellPaintingEventArgs e)
		{
			Font f0 = e.CellStyle.Font;

			if (f0 == null)
				f0 = cell.GetInheritedStyle(null, cell.RowIndex, false).Font;

			return new Font(f0, f0.Style);
		}

		/// <summary>
		/// The same rule applies to body cells: OnCellPainting owns and disposes the returned font.
		/// </summary>
		protected virtual Font CreateFont(DataGridViewCell cell,
			DataGridViewCellPaintingEventArgs e)
		{
			Font f0 = e.CellStyle.Font;

			if (f0 == null)
				f0 = cell.GetInheritedStyle(null, cell.RowIndex, false).Font;

			return new Font(f0, f0.Style);
		}

		/// <summary>
		/// Color hooks share one pattern: return true and set the ref argument to override the
		/// color, or return false to keep the style's color. All base versions return false.
		/// </summary>
		protected virtual bool GetColumnHeaderForeColor(DataGridViewCell cell,
			DataGridViewCellPaintingEventArgs e, ref Color foreColor)
		{
			return false;
		}

		protected virtual bool GetForeColor(DataGridViewCell cell,
			DataGridViewCellPaintingEventArgs e, ref Color foreColor)
		{
			return false;
		}

		protected virtual bool GetColumnHeaderBackColor(DataGridViewCell cell,
			DataGridViewCellPaintingEventArgs e, ref Color backColor)
		{
			return false;
		}

		protected virtual bool GetBackColor(DataGridViewCell cell,
			DataGridViewCellPaintingEventArgs e, ref Color backColor)
		{
			return false;
		}

		/// <summary>
		/// Single-color link hook. Returning true applies the color to normal, active and visited
		/// links through the overload below.
		/// </summary>
		protected virtual bool GetLinkColors(DataGridViewLinkCell cell,
			DataGridViewCellPaintingEventArgs e, ref Color linkColor)
		{
			return false;
		}

		/// <summary>
		/// Delegates to the single-color overload and, on true, copies the link color into the
		/// active and visited colors. Overriding this overload instead allows three separate
		/// colors.
		/// </summary>
		protected virtual bool GetLinkColors(DataGridViewLinkCell cell,
			DataGridViewCellPaintingEventArgs e, ref Color linkColor,
			ref Color activeLinkColor, ref Color visitedLinkColor)
		{
			bool result = GetLinkColors(cell, e, ref linkColor);

			if (result) {
				activeLinkColor = linkColor;
				visitedLinkColor = linkColor;
				return true;
			} else {
				return false;
			}
		}

		/// <summary>
		/// Shared empty map returned for columns without entries when no map is to be created, so
		/// lookups need no null checks. Callers only read it or test keys, and never add to it.
		/// </summary>
		private static readonly Dictionary<int, int> colHashEmpty = new Dictionary<int, int>(0);
		/// <summary>
		/// Maps column index to a second map of row index to pixels of left padding. For example,
		/// after an icon is painted at column 0, row 3, cellIdentHash[0][3] is 20.
		/// </summary>
		private Dictionary<int, Dictionary<int, int>> cellIdentHash = new Dictionary<int, Dictionary<int, int>>();

		/// <summary>
		/// Returns the row map for a column. A new empty map is added only when create is true;
		/// otherwise a missing column yields the shared empty map.
		/// </summary>
		private Dictionary<int, int> GetColumnHash(int column, bool create)
		{
			Dictionary<int, int> colHash;

			if (!cellIdentHash.TryGetValue(column, out colHash)) {
				if (!create)
					return colHashEmpty;

				colHash = new Dictionary<int, int>();
				cellIdentHash.Add(column, colHash);
			}

			return colHash;
		}

		/// <summary>
		/// Returns 0 for header positions (negative indexes) and for cells with no stored indent.
		/// </summary>
		private int GetCellIdent(int column, int row)
		{
			if (column < 0 || row < 0)
				return 0;

			Dictionary<int, int> colHash = GetColumnHash(column, false);
			int ident;

			if (!colHash.TryGetValue(row, out ident))
				return 0;

			return ident;
		}

		/// <summary>
		/// Ignores negative indexes, so header cells never get entries, and creates the column map
		/// on first use.
		/// </summary>
		private void SetCellIdent(int column, int row, int ident)
		{
			if (column < 0 || row < 0)
				return;

			Dictionary<int, int> colHash = GetColumnHash(column, true);
			colHash[row] = ident;
		}

		/// <summary>
		/// Zeroes an existing entry rather than removing it, and adds nothing for cells that never
		/// had an icon. OnCellFormatting treats a zero the same as a missing entry.
		/// </summary>
		private void ResetCellIdent(int column, int row)
		{
			Dictionary<int, int> colHash = GetColumnHash(column, false);

			if (colHash.ContainsKey(row))
				colHash[row] = 0;
		}

		/// <summary>
		/// Applies a stored indent as left padding, keeping top, right and bottom, before the base
		/// raises CellFormatting. Handlers therefore see the padding and can still change it. Cells
		/// with no entry or an entry of 0 keep their padding.
		/// </summary>
		protected override void OnCellFormatting(DataGridViewCellFormattingEventArgs e)
		{
			int ident = GetCellIdent(e.ColumnIndex, e.RowIndex);

			if (ident > 0) {
				Padding padding = e.CellStyle.Padding;
				padding = new Padding(ident, padding.Top, padding.Right, padding.Bottom);
				e.CellStyle.Padding = padding;
			}

			base.OnCellFormatting(e);
		}

		/// <summary>
		/// Removes the stored indent for each removed row index from every column map before the
		/// base raises RowsRemoved.
		/// </summary>
		protected override void OnRowsRemoved(DataGridViewRowsRemovedEventArgs e)
		{
			for (int row = e.RowIndex;
					row < e.RowIndex + e.RowCount; row++) {
				foreach (int column in cellIdentHash.Keys) {
					cellIdentHash[column].Remove(row);
				}
			}

			base.OnRowsRemoved(e);
		}

		/// <summary>
		/// Handles three cases: body cells of text box, link, combo box and check box columns;
		/// column header cells; and everything else, such as row headers and other column types,
		/// which goes to the base. Setting Handled stops the grid's own painting of the cell, so
		/// each custom branch paints both background and content.
		/// </summary>
		protected override void OnCellPainting(DataGridViewCellPaintingEventArgs e)
		{
			DataGridViewColumn column =
				(e.ColumnIndex >= 0 ? Columns[e.ColumnIndex] : null);

			if (e.RowIndex >= 0 && column != null &&
					(column is DataGridViewTextBoxColumn ||
					 column is DataGridViewLinkColumn ||
					 column is DataGridViewComboBoxColumn ||
					 column is DataGridViewCheckBoxColumn)) {
				var g = e.Graphics;
				e.Handled = true;

				var row = Rows[e.RowIndex];
				var cell = row.Cells[e.ColumnIndex];

				var linkCell = cell as DataGridViewLinkCell;
				var linkCellEx = cell as DataGridViewLinkCellEx;
				var checkBoxCell = cell as DataGridViewCheckBoxCell;

				// The font from CreateFont is disposed when this block ends, after both paint
				// calls have used it.
				using (var font = CreateFont(cell, e)) {
					Color linkColor = Color.Empty;
					Color activeLinkColor = Color.Empty;
					Color visitedLinkColor = Color.Empty;
					// The base colors depend on selection, because selected cells paint with the
					// Selection colors. Hooks that return false fall back to these colors.
					Color foreColor0 = (cell.Selected ?
						e.CellStyle.SelectionForeColor : e.CellStyle.ForeColor);
					Color backColor0 = (cell.Selected ?
						e.CellStyle.SelectionBackColor : e.CellStyle.BackColor);
					Color foreColor = Color.Empty;
					Color backColor = Color.Empty;

					// An enabled link cell first takes its colors from GetLinkColors. Failing
					// that, GetForeColor's color is applied to all three link states. Otherwise
					// the colors are restored from the column's cell template, so colors set by an
					// earlier paint do not linger. A DataGridViewLinkCellEx with its link disabled
					// falls to the next branch and is colored like text.
					if (linkCell != null && (linkCellEx == null ||
							linkCellEx.LinkEnabled)) {
						if (GetLinkColors(linkCell, e, ref linkColor,
								ref activeLinkColor, ref visitedLinkColor)) {
							linkCell.LinkColor = linkColor;
							linkCell.ActiveLinkColor = activeLinkColor;
							linkCell.VisitedLinkColor = visitedLinkColor;
						} else if (GetForeColor(linkCell, e, ref foreColor)) {
							if (foreColor != linkCell.LinkColor) {
								linkCell.LinkColor = foreColor;
								linkCell.ActiveLinkColor = foreColor;
								linkCell.VisitedLinkColor = foreColor;
							}
						} else {
							DataGridViewLinkColumn linkColumn = column as DataGridViewLinkColumn;
							DataGridViewLinkCell linkCellTemplate = (linkColumn == null ?
								null : linkColumn.CellTemplate as DataGridViewLinkCell);

							if (linkCellTemplate != null) {
								linkCell.LinkColor = linkCellTemplate.LinkColor;
								linkCell.ActiveLinkColor = linkCellTemplate.ActiveLinkColor;
								linkCell.VisitedLinkColor = linkCellTemplate.VisitedLinkColor;
							}
						}
					} else if (checkBoxCell == null) {
						// Text-like cells take their fore color from GetForeColor or from the base
						// color. Check box cells keep the style's fore color untouched.
						if (!GetForeColor(cell, e, ref foreColor))
							foreColor = foreColor0;

						// The color goes into the style member the cell actually paints with,
						// selected or not.
						if (cell.Selected)
							e.CellStyle.SelectionForeColor = foreColor;
						else
							e.CellStyle.ForeColor = foreColor;
					}

					// The background hook applies to every handled cell type, including check
					// boxes and links.
					if (!GetBackColor(cell, e, ref backColor))
						backColor = backColor0;

					if (cell.Selected)
						e.CellStyle.SelectionBackColor = backColor;
					else
						e.CellStyle.BackColor = backColor;

					if (font != null)
						e.CellStyle.Font = font;

					// Paint the background
					e.PaintBackground(e.ClipBounds, (e.PaintParts &
						DataGridViewPaintParts.SelectionBackground) ==
						DataGridViewPaintParts.SelectionBackground);

					// The icon is drawn over the background. Its indent is stored for
					// OnCellFormatting and also applied now, because this pass's style may have
					// been formatted before the indent was stored. A cell that no longer shows an
					// icon has its stored indent zeroed. The foreground call leaves out
					// background, focus and selection background, so no focus rectangle is drawn.
					int ident = DrawIcons(g, cell, e.CellBounds);

					if (ident > 0) {
						Padding padding = e.CellStyle.Padding;
						SetCellIdent(e.ColumnIndex, e.RowIndex, ident);
						e.CellStyle.Padding = new Padding(ident,
							padding.Top, padding.Right, padding.Bottom);
					} else {
						ResetCellIdent(e.ColumnIndex, e.RowIndex);
					}

					// Paint the foreground
					e.Paint(e.ClipBounds, e.PaintParts &
						~(DataGridViewPaintParts.Background |
							DataGridViewPaintParts.Focus |
							DataGridViewPaintParts.SelectionBackground));
				}
			} else if (e.RowIndex < 0 && column != null) {
				var g = e.Graphics;
				e.Handled = true;

				// Header cells get colors from the header hooks or the unchanged style, with no
				// selection handling. Their icon indent applies to this paint only and is never
				// stored.
				var cell = column.HeaderCell;

				using (var font = CreateColumnHeaderFont(cell, e)) {
					Color foreColor0 = e.CellStyle.ForeColor;
					Color backColor0 = e.CellStyle.BackColor;
					Color foreColor = Color.Empty;
					Color backColor = Color.Empty;

					if (!GetColumnHeaderForeColor(cell, e, ref foreColor))
						foreColor = foreColor0;

					e.CellStyle.ForeColor = foreColor;

					if (!GetColumnHeaderBackColor(cell, e, ref backColor))
						backColor = backColor0;

					e.CellStyle.BackColor = backColor;

					if (font != null)
						e.CellStyle.Font = font;

					// Paint the background
					e.PaintBackground(e.ClipBounds, (e.PaintParts &
						DataGridViewPaintParts.SelectionBackground) ==
						DataGridViewPaintParts.SelectionBackground);

					int ident = DrawColumnHeaderIcons(g, cell, e.CellBounds);

					if (ident > 0) {
						Padding padding = e.CellStyle.Padding;

						e.CellStyle.Padding = new Padding(ident,
							padding.Top, padding.Right, padding.Bottom);
					}

					// Paint the foreground
					e.Paint(e.ClipBounds, e.PaintParts &
						~(DataGridViewPaintParts.Background |
							DataGridViewPaintParts.Focus |
							DataGridViewPaintParts.SelectionBackground));
				}
			} else {
				base.OnCellPainting(e);
			}
		}

		/// <summary>
		/// On a right-click over a cell of an unselected row, the selection is replaced with that
		/// row and the current cell moves to its first visible column. This happens before the base
		/// handler runs, so MouseDown handlers see that row as selected. Right-clicks on selected
		/// rows, headers or empty space leave the selection as is.
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Right) {
				var hit = HitTest(e.X, e.Y);

				if (hit.Type == DataGridViewHitTestType.Cell &&
						hit.RowIndex >= 0 && !Rows[hit.RowIndex].Selected) {
					ClearSelection();
					CurrentCell = Rows[hit.RowIndex].Cells[GetFirstVisibleColumnIndex()];
					Rows[hit.RowIndex].Selected = true;
				}
			}

			base.OnMouseDown(e);
		}

		#region Properties

		/// <summary>
		/// These properties re-declare base properties only to attach DefaultValue and Browsable
		/// attributes that match the constructor. The designer then hides some of them and writes
		/// only changed values.
		/// </summary>
		[DefaultValue(false)]
		[Browsable(false)]
		public new bool AllowUserToAddRows
		{
			get { return base.AllowUserToAddRows; }
			set { base.AllowUserToAddRows = value; }
		}

		[Browsable(false)]
		[DefaultValue(false)]
		public new bool AllowUserToDeleteRows
		{
			get { return base.AllowUserToDeleteRows; }
			set { base.AllowUserToDeleteRows = value; }
		}

		[DefaultValue(false)]
		public new bool AllowUserToResizeRows
		{
			get { return base.AllowUserToResizeRows; }
			set { base.AllowUserToResizeRows = value; }
		}

		[Browsable(false)]
		public new bool AutoGenerateColumns
		{
			get { return base.AutoGenerateColumns; }
			set { base.AutoGenerateColumns = value; }
		}

		/// <summary>
		/// The Windows Forms designer finds the Reset and ShouldSerialize methods by name.
		/// AutoGenerateColumns is never written, so the constructor's false always stands.
		/// </summary>
		private void ResetAutoGenerateColumns()
		{
			AutoGenerateColumns = false;
		}

		private bool ShouldSerializeAutoGenerateColumns()
		{
			return false;
		}

		public new DataGridViewCellStyle AlternatingRowsDefaultCellStyle
		{
			get { return base.AlternatingRowsDefaultCellStyle; }
			set { base.AlternatingRowsDefaultCellStyle = value; }
		}

		/// <summary>
		/// The alternating style is serialized only when it differs from a fresh style that has the
		/// default alternating back color.
		/// </summary>
		private bool ShouldSerializeAlternatingRowsDefaultCellStyle()
		{
			DataGridViewCellStyle defaultStyle = new DataGridViewCellStyle();

			defaultStyle.BackColor = DefaultAlternatingBackColor;

			return !DataGridViewCellStyleEquals(
				defaultStyle, AlternatingRowsDefaultCellStyle);
		}

		/// <summary>
		/// Clears the style, then reapplies the constructor's back color to the style the property
		/// returns afterwards.
		/// </summary>
		private void ResetAlternatingRowsDefaultCellStyle()
		{
			AlternatingRowsDefaultCellStyle = null;
			AlternatingRowsDefaultCellStyle.BackColor = DefaultAlternatingBackColor;
		}

		[DefaultValue(DataGridViewAutoSizeColumnsMode.Fill)]
		public new DataGridViewAutoSizeColumnsMode AutoSizeColumnsMode
		{
			get { return base.AutoSizeColumnsMode; }
			set { base.AutoSizeColumnsMode = value; }
		}

		public new Color BackgroundColor
		{
			get { return base.BackgroundColor; }
			set { base.BackgroundColor = value; }
		}

		/// <summary>
		/// The background color is written only when it differs from the shared
		/// DefaultBackgroundColor.
		/// </summary>
		private bool ShouldSerializeBackgroundColor()
		{
			return !BackgroundColor.Equals(DefaultBackgroundColor);
		}

		private void ResetBackgroundColor()
		{
			BackgroundColor = DefaultBackgroundColor;
		}

		[Browsable(false)]
		[DefaultValue(false)]
		public new bool CausesValidation
		{
			get { return base.CausesValidation; }
			set { base.CausesValidation = value; }
		}

		[DefaultValue(DataGridViewCellBorderStyle.None)]
		public new DataGridViewCellBorderStyle CellBorderStyle
		{
			get { return base.CellBorderStyle; }
			set { base.CellBorderStyle = value; }
		}

		[AmbientValue(null)]
		public new DataGridViewCellStyle ColumnHeadersDefaultCellStyle
		{
			get { return base.ColumnHeadersDefaultCellStyle; }
			set { base.ColumnHeadersDefaultCellStyle = value; }
		}

		/// <summary>
		/// Compared against the header style the constructor leaves: system control colors, the
		/// control's font, middle-left alignment and no wrapping.
		/// </summary>
		private bool ShouldSerializeColumnHeadersDefaultCellStyle()
		{
			return !DataGridViewCellStyleEquals(DefaultColumnHeadersDefaultCellStyle,
				ColumnHeadersDefaultCellStyle);
		}

		private void ResetColumnHeadersDefaultCellStyle()
		{
			ColumnHeadersDefaultCellStyle = null;
			ColumnHeadersDefaultCellStyle.WrapMode = DataGridViewTriState.False;
		}

		/// <summary>
		/// Built fresh on each read, so a comparison never alters a stored instance. The style
		/// follows the control's current Font.
		/// </summary>
		private DataGridViewCellStyle DefaultColumnHeadersDefaultCellStyle
		{
			get {
				var style = new DataGridViewCellStyle();
				style.BackColor = SystemColors.Control;
				style.ForeColor = SystemColors.WindowText;
				style.SelectionBackColor = SystemColors.Highlight;
				style.SelectionForeColor = SystemColors.HighlightText;
				style.Font = Font;
				style.Alignment = DataGridViewContentAlignment.MiddleLeft;
				style.WrapMode = DataGridViewTriState.False;
				return style;
			}
		}

		public new int ColumnHeadersHeight
		{
			get { return base.ColumnHeadersHeight; }
			set { base.ColumnHeadersHeight = value; }
		}

		/// <summary>
		/// The height is serialized only when it is fixed (not AutoSize) and differs from the
		/// constructor's 22.
		/// </summary>
		private bool ShouldSerializeColumnHeadersHeight()
		{
			return ((ColumnHeadersHeightSizeMode !=
				DataGridViewColumnHeadersHeightSizeMode.AutoSize) &&
				(ColumnHeadersHeight != 22));
		}

		[DefaultValue(DataGridViewColumnHeadersHeightSizeMode.DisableResizing)]
		public new DataGridViewColumnHeadersHeightSizeMode ColumnHeadersHeightSizeMode
		{
			get { return base.ColumnHeadersHeightSizeMode; }
			set { base.ColumnHeadersHeightSizeMode = value; }
		}

		[DefaultValue(null)]
		[Browsable(false)]
		public new object DataSource
		{
			get { return base.DataSource; }
			set { base.DataSource = value; }
		}

		[AmbientValue(null)]
		public new DataGridViewCellStyle DefaultCellStyle
		{
			get { return base.DefaultCellStyle; }
			set { base.DefaultCellStyle = value; }
		}

		private bool ShouldSerializeDefaultCellStyle()
		{
			return !DataGridViewCellStyleEquals(DefaultDefaultCellStyle, DefaultCellStyle);
		}

		private void ResetDefaultCellStyle()
		{
			DefaultCellStyle = null;
			DefaultCellStyle.SelectionBackColor = DefaultSelectionBackColor;
			DefaultCellStyle.SelectionForeColor = DefaultSelectionForeColor;
		}

		/// <summary>
		/// Reference default cell style: window background, the control's fore color and font, the
		/// class selection colors, middle-left alignment and no wrapping.
		/// </summary>
		private DataGridViewCellStyle DefaultDefaultCellStyle
		{
			get {
				var style = new DataGridViewCellStyle();
				style.BackColor = SystemColors.Window;
				style.ForeColor = ForeColor;
				style.SelectionBackColor = DefaultSelectionBackColor;
				style.SelectionForeColor = DefaultSelectionForeColor;
				style.Font = Font;
				style.Alignment = DataGridViewContentAlignment.MiddleLeft;
				style.WrapMode = DataGridViewTriState.False;
				return style;
			}
		}

		[DefaultValue(DataGridViewEditMode.EditProgrammatically)]
		[Browsable(false)]
		public new DataGridViewEditMode EditMode
		{
			get { return base.EditMode; }
			set { base.EditMode = value; }
		}

		[DefaultValue(false)]
		public new bool MultiSelect
		{
			get { return base.MultiSelect; }
			set { base.MultiSelect = value; }
		}

		[DefaultValue(true)]
		[Browsable(false)]
		public new bool ReadOnly
		{
			get { return base.ReadOnly; }
			set { base.ReadOnly = value; }
		}

		[DefaultValue(false)]
		public new bool RowHeadersVisible
		{
			get { return base.RowHeadersVisible; }
			set { base.RowHeadersVisible = value; }
		}

		[DefaultValue(DataGridViewSelectionMode.FullRowSelect)]
		public new DataGridViewSelectionMode SelectionMode
		{
			get { return base.SelectionMode; }
			set { base.SelectionMode = value; }
		}

		[DefaultValue(true)]
		public new bool StandardTab
		{
			get { return base.StandardTab; }
			set { base.StandardTab = value; }
		}

		#endregion Properties

		#region Other Methods

		/// <summary>
		/// Fill setup runs after the base has bound the new source, so it sees the columns from the
		/// binding. InitFillMode does its work only the first time.
		/// </summary>
		protected override void OnDataSourceChanged(EventArgs e)
		{
			base.OnDataSourceChanged(e);
			InitFillMode();
		}

		/// <summary>
		/// One-time setup, skipped once save is set or when the grid is not in Fill mode. If at
		/// least one column fills, either explicitly or by inheriting Fill through NotSet, each
		/// resizable column set to None is switched to Fill and marked in save. With no fill
		/// column, save becomes an empty array, which ends later calls.
		/// </summary>
		private void InitFillMode()
		{
			if (save != null || AutoSizeColumnsMode != DataGridViewAutoSizeColumnsMode.Fill)
				return;

			DataGridViewAutoSizeColumnsMode mode = AutoSizeColumnsMode;

			foreach (DataGridViewColumn col in Columns)
				if (col.AutoSizeMode == DataGridViewAutoSizeColumnMode.Fill ||
						(col.AutoSizeMode == DataGridViewAutoSizeColumnMode.NotSet &&
						 mode == DataGridViewAutoSizeColumnsMode.Fill)) {
					save = new BitArray(Columns.Count);
					break;
				}

			if (save == null) {
				save = new BitArray(0);
				return;
			}
	
			foreach (DataGridViewColumn col in Columns)
				if (col.Index < save.Length && col.Resizable != DataGridViewTriState.False) {
					if (col.AutoSizeMode == DataGridViewAutoSizeColumnMode.None ||
							(col.AutoSizeMode == DataGridViewAutoSizeColumnMode.NotSet &&
							 mode == DataGridViewAutoSizeColumnsMode.None)) {
						col.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
						save[col.Index] = true;
					}
				}
		}

		/// <summary>
		/// After setup, marked columns are pinned to None during the base resize so their widths
		/// are not recalculated. Then every column covered by save gets its current width as
		/// FillWeight, and marked columns return to Fill, so extra space is shared in proportion to
		/// width. For example, widths 100 and 300 become weights 100 and 300 and split extra space
		/// 1:3. Exceptions in the restore step are swallowed.
		/// </summary>
		protected override void OnResize(EventArgs e)
		{
			if (save == null) {
				base.OnResize(e);
				return;
			}

			try {
				foreach (DataGridViewColumn col in Columns)
					if (col.Index < save.Length && save[col.Index])
						col.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;

				base.OnResize(e);
			} finally {
				try {
					foreach (DataGridViewColumn col in Columns)
						if (col.Index < save.Length)
							col.FillWeight = col.Width;

					foreach (DataGridViewColumn col in Columns)
						if (col.Index < save.Length && save[col.Index])
							col.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
				} catch {
				}
			}
		}

		#endregion Other Methods

		#region Events

		/// <summary>
		/// Raised by BeginEdit only after the base has started editing; a failed BeginEdit raises
		/// nothing.
		/// </summary>
		[Description("Occurs when edit mode started for the selected cell.")]
		public event DataGridViewCellEventHandler CellEdit;

		protected virtual void OnCellEdit(DataGridViewCellEventArgs e)
		{
			if (CellEdit != null)
				CellEdit(this, e);
		}

		public override bool BeginEdit(bool selectAll)
		{
			if (!base.BeginEdit(selectAll))
				return false;

			// CurrentCellAddress gives X as the column and Y as the row, matching the event args'
			// order.
			OnCellEdit(new DataGridViewCellEventArgs(
				CurrentCellAddress.X, CurrentCellAddress.Y));
			return true;
		}

		/// <summary>
		/// Set on the first tooltip request made while the delay differs from 5000, before the
		/// attempt. The reflection step therefore runs at most once, even if it fails or finds
		/// nothing.
		/// </summary>
		private bool toolTipHacked;

		/// <summary>
		/// Takes effect only if changed from 5000 before the first tooltip request; changes made
		/// after toolTipHacked is set are not applied.
		/// </summary>
		[Description("Determines the length of time the ToolTip window remains visible if the pointer is stationary inside a cell region.")]
		[Browsable(true)]
		[DefaultValue(5000)]
		public int CellToolTipAutoPopDelay { get; set; }

		/// <summary>
		/// After the base handles the request, reflection reads the grid's non-public
		/// toolTipControl field and then its toolTip field. Only if that ToolTip has not yet been
		/// created is a new one installed, with the custom AutoPopDelay, no initial delay, no
		/// fading or animation, and ShowAlways. An existing ToolTip is left as is, and a missing
		/// field, a type mismatch or an exception ends the attempt silently.
		/// </summary>
		protected override void OnCellToolTipTextNeeded(
				DataGridViewCellToolTipTextNeededEventArgs e)
		{
			base.OnCellToolTipTextNeeded(e);

			if (!toolTipHacked && CellToolTipAutoPopDelay != 5000) {
				toolTipHacked = true;

				try {
					var toolTipControlField = typeof(DataGridView).GetField(
						"toolTipControl", BindingFlags.Instance | BindingFlags.NonPublic);

					if (toolTipControlField == null)
						return;

					var toolTipControl = toolTipControlField.GetValue(this);

					if (toolTipControl == null)
						return;

					var toolTipField = toolTipControl.GetType().GetField(
						"toolTip", BindingFlags.Instance | BindingFlags.NonPublic);

					if (toolTipField == null || toolTipField.FieldType !=
							typeof(System.Windows.Forms.ToolTip))
						return;

					var toolTip = (System.Windows.Forms.ToolTip)
						toolTipField.GetValue(toolTipControl);

					if (toolTip != null)
						return;

					toolTip = new System.Windows.Forms.ToolTip();
					toolTip.ShowAlways = true;
					toolTip.InitialDelay = 0;
					toolTip.UseFading = false;
					toolTip.UseAnimation = false;
					toolTip.AutoPopDelay = CellToolTipAutoPopDelay;
					toolTipField.SetValue(toolTipControl, toolTip);
				} catch {
				}
			}
		}

		#endregion Events

	}
}
