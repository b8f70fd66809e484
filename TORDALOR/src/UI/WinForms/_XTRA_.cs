/*
 * Extends three WinForms controls. A DataGridView check box cell can be turned off as a whole or
 * per value. Paint then chooses between the stock drawing and a private routine that draws border,
 * background, focus, glyph and error icon greyed out, using a visual-style renderer, ControlPaint
 * or a recolored Win32 menu checkmark depending on visual styles and FlatStyle. Clicks and
 * double-clicks on the cell end the grid's edit so a toggle is committed at once. A radio button
 * raises double-click through its own event, and a menu strip can let the click that activates its
 * window also reach the menu.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using System.Runtime.InteropServices;
using System.ComponentModel;

namespace TORDALOR.UI.WinForms {
    #region DataGridViewCheckBoxCellEx
    /// <summary>
    /// Check box cell that paints itself disabled when Enabled is false or when its value or
    /// formatted value is a disabled CheckBoxState, and otherwise defers to the base painting.
    /// Rendering helpers and caches are static, so every instance shares one visual-style renderer
    /// and one checkmark bitmap.
    /// </summary>
    public class DataGridViewCheckBoxCellEx : DataGridViewCheckBoxCell
    {
        /// <summary>
        /// The attribute only informs the designer and serializer; the constructor is what sets the
        /// starting value to true.
        /// </summary>
        [DefaultValue(true)]
        public bool Enabled
        {
            get;
            set;
        }

        public DataGridViewCheckBoxCellEx()
            : base()
        {
            Enabled = true;
        }

        /// <summary>
        /// Lazily created caches shared by all cells: the style element and renderer are built on
        /// the first themed disabled paint, and checkImage holds the last rendered menu checkmark,
        /// rebuilt only when the needed size changes.
        /// </summary>
        private static System.Windows.Forms.VisualStyles.VisualStyleElement checkBoxElement = null;
        private static System.Windows.Forms.VisualStyles.VisualStyleRenderer checkBoxRenderer = null;
        private static System.Drawing.Bitmap checkImage = null;

        /// <summary>
        /// Win32 call that draws a standard frame-control glyph into a device context; here it
        /// renders the menu checkmark into an off-screen bitmap.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto, ExactSpelling = true)]
        private static extern bool DrawFrameControl(HandleRef hDC, ref RECT rect, int type, int state);

        /// <summary>
        /// Mirrors the Win32 RECT layout, four ints in left, top, right, bottom order, so it can be
        /// passed by reference to DrawFrameControl.
        /// </summary>
        private struct RECT
        {
            public int left;
            public int top;
            public int right;
            public int bottom;

            /// <summary>
            /// Initializes a new instance of the <see cref="RECT" /> struct.
            /// </summary>
            /// <param name="left">The left.</param>
            /// <param name="top">The top.</param>
            /// <param name="right">The right.</param>
            /// <param name="bottom">The bottom.</param>
            public RECT(int left, int top, int right, int bottom)
            {
                this.left = left;
                this.top = top;
                this.right = right;
                this.bottom = bottom;
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="RECT" /> struct.
            /// </summary>
            /// <param name="r">The r.</param>
            public RECT(Rectangle r)
            {
                left = r.Left;
                top = r.Top;
                right = r.Right;
                bottom = r.Bottom;
            }

            /// <summary>
            /// Froms the XYWH.
            /// </summary>
            /// <param name="x">The x.</param>
            /// <param name="y">The y.</param>
            /// <param name="width">The width.</param>
            /// <param name="height">The height.</param>
            /// <returns>RECT.</returns>
            public static RECT FromXYWH(int x, int y, int width, int height)
            {
                // Turns width and height into exclusive right and bottom edges, e.g. (0, 0, 14,
                // 14) gives left 0, top 0, right 14, bottom 14.
                return new RECT(x, y, x + width, y + height);
            }

            /// <summary>
            /// Gets the size.
            /// </summary>
            /// <value>The size.</value>
            public Size Size
            {
                get
                {
                    // The inverse of FromXYWH, e.g. right 14 and left 0 give a width of 14.
                    return new Size(right - left, bottom - top);
                }
            }
        };


        #region DataGridViewCell_*
        /// <summary>
        /// Each of these helpers tests one flag of the paint-parts mask, letting the disabled
        /// painter skip any part the grid did not ask for; a mask of Background | Border makes the
        /// border and background tests true and the rest false.
        /// </summary>
        private static bool DataGridViewCell_PaintBorder(System.Windows.Forms.DataGridViewPaintParts paintParts)
        {
            return ((paintParts & DataGridViewPaintParts.Border) != 0);
        }

        private static bool DataGridViewCell_PaintSelectionBackground(System.Windows.Forms.DataGridViewPaintParts paintParts)
        {
            return ((paintParts & DataGridViewPaintParts.SelectionBackground) != 0);
        }

        private static bool DataGridViewCell_PaintBackground(System.Windows.Forms.DataGridViewPaintParts paintParts)
        {
            return ((paintParts & DataGridViewPaintParts.Background) != 0);
        }

        private static bool DataGridViewCell_PaintFocus(System.Windows.Forms.DataGridViewPaintParts paintParts)
        {
            return ((paintParts & DataGridViewPaintParts.Focus) != 0);
        }

        private static bool DataGridViewCell_PaintContentForeground(System.Windows.Forms.DataGridViewPaintParts paintParts)
        {
            return ((paintParts & DataGridViewPaintParts.ContentForeground) != 0);
        }

        private static bool DataGridViewCell_PaintErrorIcon(System.Windows.Forms.DataGridViewPaintParts paintParts)
        {
            return ((paintParts & DataGridViewPaintParts.ErrorIcon) != 0);
        }
        #endregion DataGridViewCell_*

        #region DataGridView_*
        /// <summary>
        /// Focus cues are shown for any grid that is not a DataGridViewEx; for that type the answer
        /// is its ShowFocusCuesInternal value.
        /// </summary>
        private static bool DataGridView_ShowFocusCues(System.Windows.Forms.DataGridView grid)
        {
            var d = grid as DataGridViewEx;
            return (d == null) || d.ShowFocusCuesInternal;
        }
        #endregion DataGridView_*

        #region ButtonBaseAdapter_*

        /// <summary>
        /// Maps a ButtonState mask to the visual-style CheckBoxState. Pushed wins over Inactive,
        /// and isMixed picks the Mixed family regardless of the Checked flag. The only caller in
        /// this class always adds Inactive and never Pushed, so it gets UncheckedDisabled,
        /// CheckedDisabled or MixedDisabled; for example, Checked | Inactive with isMixed false
        /// yields CheckedDisabled.
        /// </summary>
        private static CheckBoxState ConvertFromButtonState(ButtonState state, bool isMixed)
        {
            if (isMixed)
            {
                //	three state checkbox, mixed state
                if ((state & ButtonState.Pushed) == ButtonState.Pushed)
                {
                    return CheckBoxState.MixedPressed;
                }
                else if ((state & ButtonState.Inactive) == ButtonState.Inactive)
                {
                    return CheckBoxState.MixedDisabled;
                }
                else
                {
                    return CheckBoxState.MixedNormal;
                }
            }
            else
            {
                if ((state & ButtonState.Checked) == ButtonState.Checked)
                {
                    if ((state & ButtonState.Pushed) == ButtonState.Pushed)
                    {
                        return CheckBoxState.CheckedPressed;
                    }
                    else if ((state & ButtonState.Inactive) == ButtonState.Inactive)
                    {
                        return CheckBoxState.CheckedDisabled;
                    }
                    else
                    {
                        return CheckBoxState.CheckedNormal;
                    }
                }
                else
                {
                    if ((state & ButtonState.Pushed) == ButtonState.Pushed)
                    {
                        return CheckBoxState.UncheckedPressed;
                    }
                    else if ((state & ButtonState.Inactive) == ButtonState.Inactive)
                    {
                        return CheckBoxState.UncheckedDisabled;
                    }
                    else
                    {
                        return CheckBoxState.UncheckedNormal;
                    }
                }
            }
        }

        #endregion ButtonBaseAdapter_*

        #region DataGridViewCheckBoxCellRenderer_*

        /// <summary>
        /// Button check box element used only for its class name and part; the state handed to the
        /// renderer on each draw replaces the UncheckedNormal state it was created with.
        /// </summary>
        private static VisualStyleElement CheckBoxElement
        {
            get
            {
                if (checkBoxElement == null)
                {
                    checkBoxElement = VisualStyleElement.Button.CheckBox.UncheckedNormal;
                }
                return checkBoxElement;
            }
        }

        /// <summary>
        /// Built once from CheckBoxElement and then reused, so all themed drawing goes through one
        /// renderer whose parameters are reset on every draw.
        /// </summary>
        private static VisualStyleRenderer CheckBoxCurrentRenderer
        {
            get
            {
                if (checkBoxRenderer == null)
                {
                    checkBoxRenderer = new VisualStyleRenderer(CheckBoxElement);
                }

                return checkBoxRenderer;
            }
        }

        /// <summary>
        /// SetParameters must run before each draw because the shared renderer keeps the state from
        /// its last call; state is a CheckBoxState cast to int. Drawing is limited to the graphics'
        /// current clip, truncated to whole pixels.
        /// </summary>
        private static void DataGridViewCheckBoxCellRenderer_DrawCheckBox(Graphics g, Rectangle bounds, int state)
        {
            CheckBoxCurrentRenderer.SetParameters(CheckBoxElement.ClassName, CheckBoxElement.Part, state);
            CheckBoxCurrentRenderer.DrawBackground(g, bounds, Rectangle.Truncate(g.ClipBounds));
        }

        #endregion DataGridViewCheckBoxCellRenderer_*

        #region ControlPaint_*

        /// <summary>
        /// Builds a 2x2 checkerboard with color1 on one diagonal and color2 on the other, tiled by
        /// a TextureBrush; the caller owns and must dispose the returned brush.
        /// </summary>
        private static Brush ButtonBaseAdapter_CreateDitherBrush(Color color1, Color color2)
        {
            using (Bitmap bmp = new Bitmap(2, 2))
            {
                bmp.SetPixel(0, 0, color1);
                bmp.SetPixel(0, 1, color2);
                bmp.SetPixel(1, 1, color1);
                bmp.SetPixel(1, 0, color2);
                return new TextureBrush(bmp);
            }
        }

        /// <summary>
        /// Fills bounds with the checkerboard and disposes the brush afterwards.
        /// </summary>
        private static void ButtonBaseAdapter_DrawDitheredFill(Graphics g, Color color1, Color color2, Rectangle bounds)
        {
            using (Brush brush = ButtonBaseAdapter_CreateDitherBrush(color1, color2))
            {
                g.FillRectangle(brush, bounds);
            }
        }

        /// <summary>
        /// Builds a color matrix that recolors a monochrome glyph. GDI+ multiplies the row vector
        /// (R, G, B, A, 1) by the matrix, so the fifth row is a constant added to each output. A
        /// black pixel therefore becomes replaceBlack's RGB, and alpha passes through because only
        /// Matrix33 feeds it. The matrix starts as identity, so only the entries set below differ
        /// from it.
        /// </summary>
        private static System.Drawing.Imaging.ColorMatrix RemapBlackAndWhitePreserveTransparentMatrix(Color replaceBlack, Color replaceWhite)
        {
            // Channels are scaled to 0..1 because color matrix entries work on normalized
            // components, e.g. an R of 128 becomes about 0.502.
            var blackR = replaceBlack.R / 255.0F;
            var blackG = replaceBlack.G / 255.0F;
            var blackB = replaceBlack.B / 255.0F;
            var blackA = replaceBlack.A / 255.0F; // for future use.

            var whiteR = replaceWhite.R / 255.0F;
            var whiteG = replaceWhite.G / 255.0F;
            var whiteB = replaceWhite.B / 255.0F;
            var whiteA = replaceWhite.A / 255.0F; // for future use.

            var matrix = new System.Drawing.Imaging.ColorMatrix();

            // R'   R   0   0   0
            // G' = 0   G   0   0 
            // B'   0   0   B   0
            // A'   0   0   0   A

            // R' = -R + Blr
            // G' = -G + Blg
            // B' = -B + Blb
            // A' = Alpha

            matrix.Matrix00 = -blackR;
            matrix.Matrix01 = -blackG;
            matrix.Matrix02 = -blackB;

            //      Blr Blg Blb
            matrix.Matrix10 = whiteR;
            matrix.Matrix11 = whiteG;
            matrix.Matrix12 = whiteB;

            // Keeps the source alpha, so transparent pixels around the checkmark stay transparent
            // after recoloring.
            matrix.Matrix33 = 1.0F;

            //      Blr Blg Blb
            matrix.Matrix40 = blackR;
            matrix.Matrix41 = blackG;
            matrix.Matrix42 = blackB;

            // The last diagonal entry that lets the fifth row act as a constant offset.
            matrix.Matrix44 = 1.0F;

            return matrix;
        }

        /// <summary>
        /// Recolors the image so its black pixels take replaceBlack, with white as the target for
        /// white pixels.
        /// </summary>
        private static void ControlPaint_DrawImageColorized(System.Drawing.Graphics graphics, System.Drawing.Image image, System.Drawing.Rectangle destination, System.Drawing.Color replaceBlack)
        {
            DrawImageColorized(graphics, image, destination, RemapBlackAndWhitePreserveTransparentMatrix(replaceBlack, Color.White));
        }

        /// <summary>
        /// Draws the whole source image, measured in pixels, scaled into destination with the
        /// matrix applied.
        /// </summary>
        private static void DrawImageColorized(Graphics graphics, Image image, System.Drawing.Rectangle destination, System.Drawing.Imaging.ColorMatrix matrix)
        {
            if (graphics == null)
            {
                throw new ArgumentNullException("graphics");
            }

            using (var imageAttributes = new System.Drawing.Imaging.ImageAttributes())
            {
                imageAttributes.SetColorMatrix(matrix);

                graphics.DrawImage(image, destination, 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, imageAttributes);
            }
        }

        #endregion


        /// <summary>
        /// Disabled counterpart of the base cell painting. It draws each requested part in order:
        /// border, background, padding, focus rectangle, glyph and error icon. The glyph state
        /// always includes Inactive, so every branch draws a greyed box, and the drawing method
        /// depends on visual styles and FlatStyle.
        /// </summary>
        private void PaintDisabledPrivate(Graphics g, System.Drawing.Rectangle clipBounds, System.Drawing.Rectangle cellBounds, int rowIndex, System.Windows.Forms.DataGridViewElementStates elementState, object formattedValue, string errorText, DataGridViewCellStyle cellStyle, System.Windows.Forms.DataGridViewAdvancedBorderStyle advancedBorderStyle, System.Windows.Forms.DataGridViewPaintParts paintParts)
        {

            if (DataGridViewCell_PaintBorder(paintParts))
            {
                PaintBorder(g, clipBounds, cellBounds, cellStyle, advancedBorderStyle);
            }

            // Shrinks the cell to the area inside its borders, e.g. a 100x22 cell with 1-pixel
            // right and bottom borders and none on the left and top gives a 99x21 area at the same
            // origin.
            System.Drawing.Rectangle bounds = cellBounds;
            System.Drawing.Rectangle borderWidths = BorderWidths(advancedBorderStyle);
            bounds.Offset(borderWidths.X, borderWidths.Y);
            bounds.Width -= borderWidths.Right;
            bounds.Height -= borderWidths.Bottom;
            bool drawSelected = ((elementState & System.Windows.Forms.DataGridViewElementStates.Selected) != 0);
            CheckState checkState = CheckState.Unchecked;
            ButtonState state = 0;
            bool threeState = false;
            bool paintMouseData = true;

            // no checks from base class
            Point cellAddress = DataGridView.CurrentCellAddress;
            // Mouse-related data, here the error icon, is suppressed while this cell is the
            // current one and in edit mode.
            if (cellAddress.X == ColumnIndex
                              && cellAddress.Y == rowIndex
                              && DataGridView.IsCurrentCellInEditMode)
            {
                paintMouseData = false;
            }



            // A CheckState value keeps three states: Checked and Indeterminate both set
            // ButtonState.Checked, and Indeterminate also turns on three-state drawing. Bools give
            // checked or unchecked, and anything else, including null, paints unchecked.
            if ((formattedValue != null) && (formattedValue is System.Windows.Forms.CheckState))
            {
                checkState = (System.Windows.Forms.CheckState)formattedValue;

                state = (checkState == System.Windows.Forms.CheckState.Unchecked) ? ButtonState.Normal : ButtonState.Checked;

                threeState = (checkState == System.Windows.Forms.CheckState.Indeterminate);
            }
            else if ((formattedValue != null) && (formattedValue is bool))
            {
                if (((bool)formattedValue) == true)
                {
                    checkState = CheckState.Checked;
                    state = ButtonState.Checked;
                }
                else
                {
                    checkState = CheckState.Unchecked;
                    state = ButtonState.Normal;
                }
            }
            else
            {
                state = ButtonState.Normal;
                checkState = System.Windows.Forms.CheckState.Unchecked;
            }

            // Marks the glyph inactive in all cases, which is what makes every glyph here draw as
            // disabled.
            state |= ButtonState.Inactive;

            bool rightToLeft = (DataGridView.RightToLeft == System.Windows.Forms.RightToLeft.Yes);
            bool visualStylesEnabled = Application.RenderWithVisualStyles;

            // The selection color is used only when the cell is selected and the grid asked for
            // selection background; the same brush color later serves as the focus rectangle's
            // background.
            using (SolidBrush br = new SolidBrush((DataGridViewCell_PaintSelectionBackground(paintParts) && drawSelected) ? cellStyle.SelectionBackColor : cellStyle.BackColor))
            {
                if (DataGridViewCell_PaintBackground(paintParts))
                {
                    // Only a fully opaque color is filled; a translucent back color leaves the
                    // cell background unpainted.
                    if (br.Color.A == 255)
                    {
                        g.FillRectangle(br, bounds);
                    }
                }

                // Padding is removed from the glyph area; in right-to-left layout the right
                // padding becomes the leading offset, moving the glyph away from the right edge.
                if (cellStyle.Padding != Padding.Empty)
                {
                    if (rightToLeft)
                    {
                        bounds.Offset(cellStyle.Padding.Right, cellStyle.Padding.Top);
                    }
                    else
                    {
                        bounds.Offset(cellStyle.Padding.Left, cellStyle.Padding.Top);
                    }
                    bounds.Width -= cellStyle.Padding.Horizontal;
                    bounds.Height -= cellStyle.Padding.Vertical;
                }

                // The focus rectangle is drawn only for the current cell of a focused grid that
                // shows focus cues, and it sits inside the padded area.
                if (DataGridViewCell_PaintFocus(paintParts) && DataGridView_ShowFocusCues(DataGridView)
                    && DataGridView.Focused
                    && cellAddress.X == ColumnIndex
                    && cellAddress.Y == rowIndex)
                {
                    ControlPaint.DrawFocusRectangle(g, bounds, Color.Empty, br.Color);
                }
            }

            // Saved before the 2-pixel inset so the error icon is placed against the padded
            // content area rather than the glyph area.
            System.Drawing.Rectangle finalBounds = bounds;

            // Continuing the example, a 99x21 area with no padding becomes 95x17, starting 2
            // pixels in from the left and top.
            bounds.Inflate(-2, -2);

            CheckBoxState checkBoxState = CheckBoxState.UncheckedDisabled;

            Size glyphSize;

            // With visual styles, the glyph size comes from the themed renderer for the actual
            // disabled state, reduced by 3 for Flat and by 2 for Popup.
            if (visualStylesEnabled)
            {
                // threeState, not the Checked flag, selects the mixed family, so an indeterminate
                // value gives MixedDisabled.
                checkBoxState = ConvertFromButtonState(state, threeState);
                glyphSize = CheckBoxRenderer.GetGlyphSize(g, checkBoxState);

                switch (FlatStyle)
                {
                    case FlatStyle.Standard:
                    case FlatStyle.System:
                        break;
                    case FlatStyle.Flat:
                        glyphSize.Width -= 3;
                        glyphSize.Height -= 3;
                        break;
                    case FlatStyle.Popup:
                        glyphSize.Width -= 2;
                        glyphSize.Height -= 2;
                        break;
                    default:
                        break;
                }

            }
            else
            {


                // Without visual styles, Flat and Popup still measure the themed unchecked glyph
                // and shrink it, while the other styles size the classic box from the 3D border
                // width; a border width of 2 gives 2*2+9 = 13 pixels square.
                switch (FlatStyle)
                {
                    case FlatStyle.Flat:
                        glyphSize = CheckBoxRenderer.GetGlyphSize(g, CheckBoxState.UncheckedNormal);
                        glyphSize.Width -= 3;
                        glyphSize.Height -= 3;
                        break;
                    case FlatStyle.Popup:
                        glyphSize = CheckBoxRenderer.GetGlyphSize(g, CheckBoxState.UncheckedNormal);
                        glyphSize.Width -= 2;
                        glyphSize.Height -= 2;
                        break;
                    default:
                        glyphSize = new Size(SystemInformation.Border3DSize.Width * 2 + 9, SystemInformation.Border3DSize.Width * 2 + 9);
                        break;
                }
            }

            // The glyph is drawn only when it fits inside the inset area; otherwise only
            // background, focus and error icon can appear.
            if (bounds.Width >= glyphSize.Width && bounds.Height >= glyphSize.Height)
            {
                int x = 0, y = 0;

                const DataGridViewContentAlignment anyRight = DataGridViewContentAlignment.TopRight | DataGridViewContentAlignment.MiddleRight | DataGridViewContentAlignment.BottomRight;
                const DataGridViewContentAlignment anyLeft = DataGridViewContentAlignment.TopLeft | DataGridViewContentAlignment.MiddleLeft | DataGridViewContentAlignment.BottomLeft;
                const DataGridViewContentAlignment anyCenter = DataGridViewContentAlignment.TopCenter | DataGridViewContentAlignment.MiddleCenter | DataGridViewContentAlignment.BottomCenter;
                const DataGridViewContentAlignment anyBottom = DataGridViewContentAlignment.BottomLeft | DataGridViewContentAlignment.BottomCenter | DataGridViewContentAlignment.BottomRight;
                const DataGridViewContentAlignment anyMiddle = DataGridViewContentAlignment.MiddleLeft | DataGridViewContentAlignment.MiddleCenter | DataGridViewContentAlignment.MiddleRight;

                // Horizontal alignment is mirrored in right-to-left layout, so a left alignment
                // puts the glyph at the right edge and the reverse. Centering example: left 2,
                // width 95 and glyph 13 give x = 2 + (95 - 13) / 2 = 43. An unset alignment
                // matches no mask and keeps the glyph at the left.
                if (!rightToLeft && ((cellStyle.Alignment & anyRight) != 0) ||
                    rightToLeft && ((cellStyle.Alignment & anyLeft) != 0))
                {
                    x = bounds.Right - glyphSize.Width;
                }
                else if ((cellStyle.Alignment & anyCenter) != 0)
                {
                    x = bounds.Left + (bounds.Width - glyphSize.Width) / 2;
                }
                else
                {
                    x = bounds.Left;
                }

                // allign vertical
                if ((cellStyle.Alignment & anyBottom) != 0)
                {
                    // Vertically, top and unset alignments keep the glyph at the top. Middle
                    // example: top 2, height 17 and glyph 13 give y = 2 + (17 - 13) / 2 = 4.
                    y = (bounds.Bottom - glyphSize.Height);
                }
                else if ((cellStyle.Alignment & anyMiddle) != 0)
                {
                    y = (bounds.Top + (bounds.Height - glyphSize.Height) / 2);
                }
                else
                {
                    y = bounds.Top;
                }

                // Themed drawing is used only for Standard and System styles when visual styles
                // are on; the cast passes the disabled CheckBoxState to the shared renderer.
                if (visualStylesEnabled
                    && FlatStyle != FlatStyle.Flat
                    && FlatStyle != FlatStyle.Popup)
                {
                    if (DataGridViewCell_PaintContentForeground(paintParts))
                    {
                        DataGridViewCheckBoxCellRenderer_DrawCheckBox(g, new System.Drawing.Rectangle(x, y, glyphSize.Width, glyphSize.Height), (int)checkBoxState);
                    }
                }
                else if (FlatStyle == FlatStyle.System
                  || FlatStyle == FlatStyle.Standard)
                {
                    // Classic ControlPaint box when visual styles are off; the Inactive flag greys
                    // it, and the mixed variant is used for indeterminate values.
                    if (DataGridViewCell_PaintContentForeground(paintParts))
                    {
                        if (threeState)
                        {
                            ControlPaint.DrawMixedCheckBox(g, x, y, glyphSize.Width, glyphSize.Height, state);
                        }
                        else
                        {
                            ControlPaint.DrawCheckBox(g, x, y, glyphSize.Width, glyphSize.Height, state);
                        }
                    }
                }
                else if (FlatStyle == FlatStyle.Flat
                  || FlatStyle == FlatStyle.Popup)
                {
                    // Flat and Popup draw by hand: a ControlDark outline, a Control-colored
                    // interior and, for checked or indeterminate values, the recolored menu
                    // checkmark. Both brushes are created only when content foreground is
                    // requested and are disposed in the finally block.
                    var rect = new System.Drawing.Rectangle(x, y, glyphSize.Width, glyphSize.Height);

                    SolidBrush borderBrush = null;
                    SolidBrush secondaryBrush = null;

                    try
                    {
                        if (DataGridViewCell_PaintContentForeground(paintParts))
                        {
                            //update color to current colors scheme:
                            borderBrush = new SolidBrush(g.GetNearestColor(SystemColors.ControlDark));
                            secondaryBrush = new SolidBrush(g.GetNearestColor(SystemColors.Control));

                            using (var borderPen = new Pen(borderBrush.Color))
                            {
                                g.DrawRectangle(borderPen, rect);
                            }
                        }


                        // Moves to the interior of the outline: inset by 1 on every side, then
                        // grown by 1 so the fill reaches up to the outline's far edges. For
                        // example, a 10x10 outline at (x, y) gives a 9x9 interior at (x+1, y+1).
                        rect.Inflate(-1, -1);
                        rect.Width += 1;
                        rect.Height += 1;
                        if (DataGridViewCell_PaintContentForeground(paintParts))
                        {
                            // Draw background of checkbox.
                            if (checkState == CheckState.Indeterminate)
                            {
                                ButtonBaseAdapter_DrawDitheredFill(g, secondaryBrush.Color, secondaryBrush.Color, rect);
                            }
                            else
                            {
                                g.FillRectangle(secondaryBrush, rect);
                            }

                            // Draw check.
                            if (checkState != CheckState.Unchecked)
                            {
                                // Use stock bitmap and recolor.
                                System.Drawing.Rectangle checkRectangle = new System.Drawing.Rectangle(x - 1, y - 1, glyphSize.Width + 3, glyphSize.Height + 3);
                                // The check is drawn larger than the glyph and one pixel up and
                                // left: a 10x10 glyph at (x, y) gives a 13x13 rectangle at (x-1,
                                // y-1), which these two lines widen to 14x14.
                                checkRectangle.Width += 1;
                                checkRectangle.Height += 1;

                                // We have to use the MonochromeFlag to get a bitmap that is guaranteed to have exactly one color
                                // in the image. We then use this to recolor to any color.
                                if (checkImage == null || (checkImage.Width != checkRectangle.Width || checkImage.Height != checkRectangle.Height))
                                {
                                    // The shared bitmap is rebuilt only when missing or of a
                                    // different size, and the previous one is disposed first so
                                    // only one such bitmap is held at a time.
                                    if (checkImage != null)
                                    {
                                        checkImage.Dispose();
                                        checkImage = null;
                                    }
                                    // The frame covers the full bitmap, starting at its origin.
                                    RECT r = RECT.FromXYWH(0, 0, checkRectangle.Width, checkRectangle.Height);
                                    checkImage = new Bitmap(checkRectangle.Width, checkRectangle.Height);
                                    Graphics tmpg = Graphics.FromImage(checkImage);
                                    try
                                    {
                                        // Clearing to transparent first gives the Win32 drawing a
                                        // known background.
                                        tmpg.Clear(Color.Transparent);
                                        // The device context must be released before the Graphics
                                        // is disposed; the inner finally releases it even if the
                                        // drawing call throws.
                                        IntPtr hDC = tmpg.GetHdc();
                                        try
                                        {
                                            // DrawFrameControl appears to want to add a 1px border around the checkmark.
                                            // By offsetting the frame 1px up and left the net result is an off center
                                            // image with a 1px border to the top and left. Caller must fix this up.
                                            DrawFrameControl(new HandleRef(tmpg, hDC), ref r, /* DFC_MENU */ 2, /* DFCS_MENUCHECK */ 0x0001);
                                        }
                                        finally
                                        {
                                            tmpg.ReleaseHdcInternal(hDC);
                                        }
                                    }
                                    finally
                                    {
                                        tmpg.Dispose();
                                    }
                                    // Makes the bitmap's default transparent color fully
                                    // transparent, so only the checkmark itself is left to be
                                    // recolored and drawn.
                                    checkImage.MakeTransparent();
                                }
                                // Shifts the check up one pixel to offset the placement
                                // DrawFrameControl leaves, then draws it with black remapped to
                                // the border color.
                                checkRectangle.Y -= 1;
                                ControlPaint_DrawImageColorized(g, checkImage, checkRectangle, borderBrush.Color);
                            }
                        }
                    }
                    finally
                    {
                        if (borderBrush != null)
                        {
                            borderBrush.Dispose();
                        }
                        if (secondaryBrush != null)
                        {
                            secondaryBrush.Dispose();
                        }
                    }
                }


            }

            // The error icon is placed against the full cell and the padded content area, and only
            // when the grid shows cell errors and the cell is not being edited.
            if (DataGridViewCell_PaintErrorIcon(paintParts))
            {
                if (paintMouseData && DataGridView.ShowCellErrors)
                {
                    PaintErrorIcon(g, cellBounds, finalBounds, errorText);
                }
            }
        }

        /// <summary>
        /// Chooses between base and disabled painting. Enabled is read from the cell the grid holds
        /// at this row and column, falling back to this instance if that cell is another type. A
        /// value or formatted value that is a CheckBoxState is turned into the matching CheckState,
        /// and any of its disabled variants forces disabled painting even when Enabled is true.
        /// </summary>
        protected override void Paint(System.Drawing.Graphics graphics, System.Drawing.Rectangle clipBounds, System.Drawing.Rectangle cellBounds, int rowIndex, System.Windows.Forms.DataGridViewElementStates elementState, object value, object formattedValue, string errorText, DataGridViewCellStyle cellStyle, System.Windows.Forms.DataGridViewAdvancedBorderStyle advancedBorderStyle, System.Windows.Forms.DataGridViewPaintParts paintParts)
        {
            var row = DataGridView.Rows[rowIndex];
            var baseCell = row.Cells[OwningColumn.Index] as DataGridViewCheckBoxCellEx;
            if (baseCell == null)
            {
                baseCell = this;
            }

            var enabled = baseCell.Enabled;
            // Converting value also replaces formattedValue: a value of CheckedDisabled sets
            // formattedValue to Checked and enabled to false, and the next block then sees a
            // CheckState and leaves it alone.
            if ((value != null) && (value is CheckBoxState))
            {
                CheckBoxState checkBoxState = (CheckBoxState)value;
                if (checkBoxState == CheckBoxState.UncheckedDisabled
                  || checkBoxState == CheckBoxState.CheckedDisabled
                  || checkBoxState == CheckBoxState.MixedDisabled)
                {
                    enabled = false;
                }

                switch ((CheckBoxState)value)
                {
                    case CheckBoxState.UncheckedNormal:
                    case CheckBoxState.UncheckedHot:
                    case CheckBoxState.UncheckedPressed:
                    case CheckBoxState.UncheckedDisabled:
                        formattedValue = System.Windows.Forms.CheckState.Unchecked;
                        break;
                    case CheckBoxState.CheckedNormal:
                    case CheckBoxState.CheckedHot:
                    case CheckBoxState.CheckedPressed:
                    case CheckBoxState.CheckedDisabled:
                        formattedValue = System.Windows.Forms.CheckState.Checked;
                        break;
                    case CheckBoxState.MixedNormal:
                    case CheckBoxState.MixedHot:
                    case CheckBoxState.MixedPressed:
                    case CheckBoxState.MixedDisabled:
                        formattedValue = System.Windows.Forms.CheckState.Indeterminate;
                        break;
                }
            }
            // Convert formatted value to System.Windows.Forms.CheckState.
            if ((formattedValue != null) && (formattedValue is CheckBoxState))
            {
                // Handles a formatter that hands back a CheckBoxState directly; its disabled
                // variants again force disabled painting.
                CheckBoxState checkBoxState = (CheckBoxState)formattedValue;
                if (checkBoxState == CheckBoxState.UncheckedDisabled
                  || checkBoxState == CheckBoxState.CheckedDisabled
                  || checkBoxState == CheckBoxState.MixedDisabled)
                {
                    enabled = false;
                }

                switch ((CheckBoxState)formattedValue)
                {
                    case CheckBoxState.UncheckedNormal:
                    case CheckBoxState.UncheckedHot:
                    case CheckBoxState.UncheckedPressed:
                    case CheckBoxState.UncheckedDisabled:
                        formattedValue = System.Windows.Forms.CheckState.Unchecked;
                        break;
                    case CheckBoxState.CheckedNormal:
                    case CheckBoxState.CheckedHot:
                    case CheckBoxState.CheckedPressed:
                    case CheckBoxState.CheckedDisabled:
                        formattedValue = System.Windows.Forms.CheckState.Checked;
                        break;
                    case CheckBoxState.MixedNormal:
                    case CheckBoxState.MixedHot:
                    case CheckBoxState.MixedPressed:
                    case CheckBoxState.MixedDisabled:
                        formattedValue = System.Windows.Forms.CheckState.Indeterminate;
                        break;
                }
            }


            // Both paths receive the converted formattedValue, so they see a CheckState rather
            // than a CheckBoxState whenever one was supplied.
            if (enabled)
            {
                base.Paint(graphics, clipBounds, cellBounds, rowIndex, elementState, value, formattedValue, errorText, cellStyle, advancedBorderStyle, paintParts);
            }
            else
            {
                PaintDisabledPrivate(graphics, clipBounds, cellBounds, rowIndex, elementState, formattedValue, errorText, cellStyle, advancedBorderStyle, paintParts);
            }
        }




        /// <summary>
        /// Ends the grid's edit when the clicked cell is being edited, so a toggled value is
        /// committed at once instead of when the user leaves the cell. Negative indices, as for
        /// header cells, are ignored. The cell is looked up at the event's coordinates, falling
        /// back to this instance when it is another type.
        /// </summary>
        private void Commit(int rowIndex, int columnIndex)
        {
            if (rowIndex >= 0)
            {
                if (columnIndex >= 0)
                {
                    var row = DataGridView.Rows[rowIndex];
                    var baseCell = row.Cells[columnIndex] as DataGridViewCheckBoxCellEx;
                    if (baseCell == null)
                    {
                        baseCell = this;
                    }

                    if (baseCell.IsInEditMode)
                    {
                        baseCell.DataGridView.EndEdit();
                    }
                }
            }
        }

        /// <summary>
        /// Clicking the glyph and double-clicking the cell both call Commit after the base
        /// handling, so the edit is ended only once the base class has processed the click.
        /// </summary>
        protected override void OnContentClick(System.Windows.Forms.DataGridViewCellEventArgs e)
        {
            base.OnContentClick(e);
            Commit(e.RowIndex, e.ColumnIndex);
        }

        protected override void OnDoubleClick(System.Windows.Forms.DataGridViewCellEventArgs e)
        {
            base.OnDoubleClick(e);
            Commit(e.RowIndex, e.ColumnIndex);
        }

    }
    #endregion DataGridViewCheckBoxCellEx

    #region DoubClickRadioButton
    /// <summary>
    /// Radio button that exposes double-click. Its constructor turns on the standard click and
    /// double-click styles so the base control calls OnMouseDoubleClick, which relays the call to
    /// this type's own event.
    /// </summary>
    public class DoubClickRButton : System.Windows.Forms.RadioButton
    {
        /// <summary>
        /// Container created by InitializeComponent and disposed with the control; nothing is added
        /// to it here.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Declares a MouseDoubleClick that hides the inherited event and is shown in the designer
        /// and editor; handlers added through a RadioButton or Control reference attach to the
        /// inherited event instead.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Always)]
        [Browsable(true)]
        public event System.Windows.Forms.MouseEventHandler MouseDoubleClick;

        public DoubClickRButton()
            : base()
        {
            InitializeComponent();
            this.SetStyle(System.Windows.Forms.ControlStyles.StandardDoubleClick
                 | System.Windows.Forms.ControlStyles.StandardClick, true);
        }

        protected override void OnMouseDoubleClick(System.Windows.Forms.MouseEventArgs e)
        {
            // The base call raises the inherited event first; the local event follows, and only
            // when it has subscribers.
            base.OnMouseDoubleClick(e);
            if (MouseDoubleClick != null)
            {
                MouseDoubleClick(this, e);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
        }

    }
    #endregion DoubClickRadioButton

    #region MenuStripEx
    /// <summary>
    /// Menu strip whose ClickThrough option lets the click that activates an inactive window also
    /// act on the menu.
    /// </summary>
    public class MenuStripEx : System.Windows.Forms.MenuStrip
    {
        /// <summary>
        /// Replies to the Win32 mouse-activation message: activate-and-eat activates the window and
        /// discards the click, while activate activates it and lets the click through.
        /// </summary>
        private const int MA_ACTIVATEANDEAT = 2;
        private const int MA_ACTIVATE = 1;

        private const int WM_MOUSEACTIVATE = 0x0021;


        [DefaultValue(false)]
        [Description("Specifies whether to use more intuitive mouse click behavior \"Click Through\".")]
        [Browsable(true)]
        public bool ClickThrough
        {
            get;
            set;
        }

        /// <summary>
        /// Runs the base handling first so the reply it chose is known, then swaps only an
        /// activate-and-eat reply for activate when ClickThrough is on; other messages and replies
        /// are left untouched.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);

            if (ClickThrough
                && m.Msg == WM_MOUSEACTIVATE
                && m.Result == (IntPtr)MA_ACTIVATEANDEAT)
            {
                m.Result = (IntPtr)MA_ACTIVATE;
            }
        }
    }
    #endregion MenuStripEx
}
