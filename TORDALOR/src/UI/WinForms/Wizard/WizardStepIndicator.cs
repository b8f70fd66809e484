/*
 * A user control that shows wizard step captions as labels stacked top to bottom in the designer's
 * flow panel and colors one of them to mark the current step. Add appends a label, Highligth moves
 * the mark to a matching caption, and Clear removes every label. The marked label is remembered in
 * _highlighted between calls.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

namespace TORDALOR.UI.WinForms.Wizard
{
    public partial class WizardStepIndicator: UserControl
    {
        private List<Label> _labels = new List<Label>();
        /// <summary>
        /// Label last recolored by Highligth, kept so the next call can restore its color.
        /// </summary>
        private Label _highlighted;

        /// <summary>
        /// The DefaultValue attribute only informs the designer; the default Black is set here.
        /// </summary>
        public WizardStepIndicator()
        {
            InitializeComponent();
            HighlightColor = Color.Black;
        }

        [System.ComponentModel.Description("Highlighted item color")]
        [System.ComponentModel.DefaultValue(typeof(Color), "Black")]
        [System.ComponentModel.Category("Appearance")]
        [System.ComponentModel.Browsable(true)]
        public Color HighlightColor
        {
            get;
            set;
        }

        /// <summary>
        /// Добавляет label в список
        /// </summary>
        /// <param name="caption"></param>
        public void Add(string caption)
        {
            Label lbl = new Label();
            lbl.AutoSize = true;
            lbl.Text = caption;
            // Copies the control's colors and font at the time of the call; Highligth later
            // restores this same ForeColor.
            lbl.ForeColor = this.ForeColor;
            lbl.Font = this.Font;
            lbl.Margin = new Padding(0, 0, 0, 5);
            
            this.cntlMainLayout.Controls.Add(lbl);
            _labels.Add(lbl);            
            
            // Stretches the label to the control's Width as it is at this moment.
            lbl.SetBounds(lbl.Left, lbl.Top, this.Width, lbl.Height);
            lbl.Visible = true;
        }

        /// <summary>
        /// Выделяет из всего списка необходимый шаг установки
        /// </summary>
        /// <param name="caption"></param>
        public void Highligth(string caption)
        {
            // The previous mark is reset first, so when no caption matches, no label stays
            // colored.
            if (_highlighted != null)
            {
                _highlighted.ForeColor = this.ForeColor;
            }

            // Equals compares exactly and case-sensitively, and break stops at the first hit, so
            // with duplicate captions only the earliest label is marked.
            foreach(Label lbl in _labels)
            {
                if (lbl.Text.Equals(caption))
                {
                    _highlighted = lbl;
                    _highlighted.ForeColor = HighlightColor;
                    break;
                }
            }
        }

        /// <summary>
        /// Удаляет все остановки
        /// </summary>
        public void Clear()
        {
            cntlMainLayout.Controls.Clear();
            _labels.Clear();
        }
    }
}
