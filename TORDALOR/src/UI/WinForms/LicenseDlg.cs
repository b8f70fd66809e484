/*
 * Shows a read-only text summary of one licence, plus a button that opens serial number entry for
 * the dialog's product and then refreshes the summary. FillData calls FillLicense up to three
 * times. Each call creates a new License, loads its state, and writes a status line into
 * tbLicenseInfo, and for most states an expiry line as well. Its boolean result decides whether
 * the next fallback is tried.
 */
namespace TORDALOR.UI.WinForms
{
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;
	using System.Security.Cryptography;
	using System.Text;
	using System.Security.Cryptography.X509Certificates;
	using TORDALOR.UI.License;

	/// <summary>
	/// Summary description for LicenseDlg.
	/// </summary>
	public class LicenseDlg : System.Windows.Forms.Form
	{
		private TORDALOR.UI.License.Product _product;

		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox tbLicenseInfo;
		private System.Windows.Forms.Button cancelButton;
		private System.Windows.Forms.Button bEnterNewLicense;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		public LicenseDlg(TORDALOR.UI.License.Product product)
		{
			_product = product;
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// FillData must run after InitializeComponent, because it writes into tbLicenseInfo,
			// which InitializeComponent creates.
			FillData();
		}

		/// <summary>
		/// Shows the first licence that exists. The order is the dialog's product, then
		/// TORDALORClientTax, then the dialog's product again, forced, so the text box is never left
		/// blank.
		/// </summary>
		private void FillData()
		{
			tbLicenseInfo.Text = "";
			if (!FillLicense(_product, false))
			{
				if (!FillLicense(Product.TORDALORClientTax, false))
					FillLicense(_product, true);
			}
		}

		private bool FillLicense(Product product, bool force)
		{
			TORDALOR.UI.License.License lic = new TORDALOR.UI.License.License();
			LicenseState status = lic.LoadAndVerifyLicense(product);
			
			// Without force, a missing licence writes nothing and returns false, so FillData can
			// try the next product while the text box keeps its current text.
			if (LicenseState.NoLicense == status && !force)
			{
				return false;
			}
			
			StringBuilder sb = new StringBuilder("Состояние: ");

			bool result = false;

			switch(status)
			{
				case LicenseState.NoLicense:
					sb.Append(UIStrings.LicenseStatusDisabled);
					break;
				case LicenseState.ExpiredLicense:
					sb.Append(UIStrings.LicenseStatusExpired);
					result = true;
					break;
				case LicenseState.ActiveLicense:
					sb.Append(UIStrings.LicenseStatusValid);
					result = true;
					break;
				// Any other state writes its text but returns false, so FillData moves on and a
				// later call replaces this text.
				default:
					sb.Append(UIStrings.LicenseStatusError);
					break;
			}

			if (LicenseState.NoLicense != status)
			{
				// The expiry line is skipped only for an active Evaluation or Special licence. For
				// example, an expired Evaluation licence still shows its date.
				if (status != LicenseState.ActiveLicense || (TORDALOR.UI.License.LicenseType.Evaluation != lic.LicenseType && TORDALOR.UI.License.LicenseType.Special != lic.LicenseType))
				{
					// An expiry date equal to DateTime.MinValue is shown as not limited instead of
					// a date.
					if (DateTime.MinValue == lic.ExpireDate)
					{
						sb.Append("\r\nСрок действия: " + UIStrings.NotLimited);
					}
					else
					{
						sb.Append("\r\nСрок действия: " + lic.ExpireDate.ToShortDateString());
					}
				}
			}

			tbLicenseInfo.Text = sb.ToString();
			return result;
		}

		private void bEnterNewLicense_Click(object sender, System.EventArgs e)
		{
			TORDALOR.UI.License.License lic = new TORDALOR.UI.License.License();
			lic.LoadAndVerifyLicense(_product);
			// The licence is loaded only to read its MSI product code; a null code is treated as
			// empty and leads to the error message.
			string msi = lic.MSIProductCode ?? string.Empty;
			if (!string.IsNullOrEmpty(msi) && TORDALOR.UI.License.License.IsProductInstalled(msi))
			{
				TORDALOR.UI.License.License.EnterSerialNumber(msi, this.Handle);
				// After serial number entry the whole summary is rebuilt, so the new licence state
				// replaces the old text.
				FillData();
			}
			else
			{
				TORDALOR.Utility.WinForms.MessageBox.Error(this, "Ошибка инициализации диалога ввода серийного номера лицензии.");
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.tbLicenseInfo = new System.Windows.Forms.TextBox();
			this.cancelButton = new System.Windows.Forms.Button();
			this.bEnterNewLicense = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(12, 9);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(155, 13);
			this.label1.TabIndex = 0;
			this.label1.Text = "Лицензия на рабочем месте:";
			// 
			// tbLicenseInfo
			// 
			this.tbLicenseInfo.Location = new System.Drawing.Point(12, 25);
			this.tbLicenseInfo.Multiline = true;
			this.tbLicenseInfo.Name = "tbLicenseInfo";
			this.tbLicenseInfo.ReadOnly = true;
			this.tbLicenseInfo.Size = new System.Drawing.Size(463, 78);
			this.tbLicenseInfo.TabIndex = 3;
			// 
			// cancelButton
			// 
			this.cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point(400, 110);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(75, 23);
			this.cancelButton.TabIndex = 1;
			this.cancelButton.Text = "Закрыть";
			this.cancelButton.UseVisualStyleBackColor = true;
			// 
			// bEnterNewLicense
			// 
			this.bEnterNewLicense.Location = new System.Drawing.Point(246, 110);
			this.bEnterNewLicense.Name = "bEnterNewLicense";
			this.bEnterNewLicense.Size = new System.Drawing.Size(148, 23);
			this.bEnterNewLicense.TabIndex = 2;
			this.bEnterNewLicense.Text = "Ввести новую лицензию...";
			this.bEnterNewLicense.UseVisualStyleBackColor = true;
			this.bEnterNewLicense.Click += new System.EventHandler(this.bEnterNewLicense_Click);
			// 
			// LicenseDlg
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(487, 145);
			this.Controls.Add(this.bEnterNewLicense);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.tbLicenseInfo);
			this.Controls.Add(this.label1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "LicenseDlg";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Лицензия";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
	}
}
