/*
 * Tool strip that can act on the first click while its form is inactive, by changing the
 * mouse-activation reply after normal processing.
 */
using System;
using System.Windows.Forms;
using System.Security.Permissions;
using System.ComponentModel;

namespace TORDALOR.UI.WinForms
{
    public class ToolStripEx : ToolStrip
    {
        [Description("Specifies whether to use more intuitive mouse click behavior \"Click Through\".")]
        [DefaultValue(false)]
        [Browsable(true)]
        public bool ClickThrough
        {
            get;
            set;
        }
        
        private const int WM_MOUSEACTIVATE = 0x0021;
        private const int MA_ACTIVATE = 1;
        private const int MA_ACTIVATEANDEAT = 2;

        protected override void WndProc(ref Message m)
        {
            // Base processing runs first, so its reply is already in m.Result before it is
            // changed.
            base.WndProc(ref m);

            if (!ClickThrough)
                return;

            if (m.Msg == WM_MOUSEACTIVATE)
            {
                // Activate-and-eat is turned into plain activate, so the click also reaches the
                // strip's items.
                if (m.Result == (IntPtr)MA_ACTIVATEANDEAT) //remove eat!
                    m.Result = (IntPtr)MA_ACTIVATE;
            }
        }
    }
}
