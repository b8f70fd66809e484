/*
 * Recursively walks a control and all its descendants, giving each Button colors that suit whether
 * the user has visual styles enabled.
 */
using System.Windows.Forms;

namespace TORDALOR.UI.WinForms.Wizard
{
   public class VisualStylesRoutines
   {
      public static void SetButtonsStyle(Control Control)
      {
         Button CurrentButton = Control as Button;
         if(CurrentButton != null)
         {
            // With styles on, default colors plus UseVisualStyleBackColor let the theme paint the
            // button; otherwise the classic system colors are set explicitly.
            if(System.Windows.Forms.VisualStyles.VisualStyleInformation.IsEnabledByUser)
            {
               CurrentButton.BackColor = System.Windows.Forms.Control.DefaultBackColor;
               CurrentButton.ForeColor = System.Windows.Forms.Control.DefaultForeColor;
               CurrentButton.UseVisualStyleBackColor = true;
            }
            else
            {
               CurrentButton.BackColor = System.Drawing.SystemColors.Control;
               CurrentButton.ForeColor = System.Drawing.SystemColors.ControlText;
               CurrentButton.UseVisualStyleBackColor = false;
            }
         }

         // Children of non-button controls are visited too, so buttons nested inside panels or
         // group boxes are reached.
         foreach(Control CurrentControl in Control.Controls)
         {
            SetButtonsStyle(CurrentControl);
         }
      }
   }
}
