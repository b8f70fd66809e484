/*
 * Lists licence states in a grid, one row per product, and lets the user open serial number entry
 * from a row's link cell or from a button. ShowBox creates the form, fills the grid, optionally
 * switches to button mode, shows it modally and disposes it. AddProduct builds each row and stores
 * the product's MSI code in the row's Tag. The click handlers read that code back, run serial
 * number entry and call FillGridView again to rebuild every row.
 */
namespace TORDALOR.UI.WinForms
{
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;
	using System.Security.Cryptography;
	using System.Security.Cryptography.X509Certificates;
	using TORDALOR.Utility.Reflection;
	using TORDALOR.UI.License;

	/// <summary>
	/// Summary description for LicensesBox.
	/// </summary>
	public class LicensesBox : Form
	{
		private TORDALOR.UI.License.Product _product;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button cancelButton;
		private System.Windows.Forms.DataGridView licenseDataGridView;
		private System.Windows.Forms.DataGridViewImageColumn dataGridViewImageColumn1;
		private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn1;
		private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn2;
		private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn3;
		private System.Windows.Forms.DataGridViewLinkColumn dataGridViewLinkColumn1;
		private System.Windows.Forms.DataGridViewImageColumn IconStatus;
		private System.Windows.Forms.DataGridViewTextBoxColumn ProductDisplayName;
		private System.Windows.Forms.DataGridViewTextBoxColumn ExpireDate;
		private System.Windows.Forms.DataGridViewTextBoxColumn Status;
		private System.Windows.Forms.DataGridViewLinkColumn EnterSerialNumber;
		private System.Windows.Forms.Button addNewLicenseButton;

		/// <summary>
		/// Gets or sets whether the new license button is shown instead of the link column.
		/// </summary>		
		public bool NewLicenseButtonMode
		{
			get
			{
				return addNewLicenseButton.Visible;
			}
			set
			{
				// The setter acts only when the requested mode differs from the button's current
				// Visible value, and each change swaps the link column and the button.
				if (value && !addNewLicenseButton.Visible)
				{
					this.EnterSerialNumber.Visible = false;
					this.addNewLicenseButton.Visible = true;
				}
				else if (!value && addNewLicenseButton.Visible)
				{
					this.EnterSerialNumber.Visible = true;
					this.addNewLicenseButton.Visible = false;
				}
			}
		}

		/// <summary>
		/// The constructor is private, so the form is created only through ShowBox, which fills the
		/// grid before showing it.
		/// </summary>
		private LicensesBox(TORDALOR.UI.License.Product product)
		{
			_product = product;
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		private void FillGridView()
		{
			// Clearing first lets FillGridView run again after serial number entry without
			// duplicating rows.
			this.licenseDataGridView.Rows.Clear();
			// Для клиента 3 случай особый - он поддерживает несколько лицензий разных продуктов.
			// Будем считать, что если лицензия на клиент не установлена или недействительна, то
			// возможна устновка сразу двух других, о наличии которых тоже следует информировать.
			if(Product.TORDALORClient3 == _product)
			{
				// проверим наличие нужной лицензии
				if (!AddProduct(_product, false))
				{
					// если нет - добавим таланты если они есть
					bool tal = AddProduct(Product.TORDALORClientTax, false);  
					// The |= operator calls AddProduct even when the Tax row was already added, so
					// both products get a row when both have licences; tal is true if either does.
					tal |= AddProduct(Product.TORDALORClientPFR, false);  
					// если нет ни того не другого, то что-то нужно показать.
					if (!tal)
					{
						// покажем то, что нужно, даже если его нет - пусть пользователь сам ввдит.
						AddProduct(_product, true);
					}
				}
			}
			else
			{
				// покажем то, что нужно, даже если его нет - пусть пользователь сам ввдит.
				AddProduct(_product, true);
			}
		}

		/// <summary>
		/// Cells are added in the same order as the designer's columns (icon, product, expiry,
		/// status, link), so reordering either side misaligns them. Returns true only for an
		/// expired or active licence.
		/// </summary>
		private bool AddProduct(Product product, bool force)
		{
			TORDALOR.UI.License.License lic = new TORDALOR.UI.License.License();
			LicenseState status = lic.LoadAndVerifyLicense(product);
			
			if (LicenseState.NoLicense == status && !force)
			{
				return false;
			}

			DataGridViewRow row = new DataGridViewRow();
			// Добавляем иконку
			DataGridViewImageCell icon = new DataGridViewImageCell();
			row.Cells.Add(icon);
			// Every state except active, including expired, gets the error icon.
			if (LicenseState.ActiveLicense != status)
			{
				icon.Value = UIImages.ErrorImage;
			}
			else
			{
				icon.Value = UIImages.AcceptedImage;
			}

			// Добавляем описание продукта
			DataGridViewTextBoxCell productName = new DataGridViewTextBoxCell();
			// The display name is the friendly name attribute on the Product enum member, looked
			// up by its integer value.
			productName.Value = FriendlyNameAttribute.EnumFriendlyName(typeof(Product), (int)product);
			row.Cells.Add(productName);

			// Добавляем дату окончания срока лицензии
			productName = new DataGridViewTextBoxCell();
			if (LicenseState.NoLicense == status)
			{
				productName.Value = "-";
			}
			else
			{
				// Active Evaluation or Special licences show ExpireDateInBlank instead of a date.
				// Other states that have a licence show the date, or NotLimited when it equals
				// DateTime.MinValue.
				if (LicenseState.ActiveLicense == status && (TORDALOR.UI.License.LicenseType.Evaluation == lic.LicenseType || TORDALOR.UI.License.LicenseType.Special == lic.LicenseType))
				{
					productName.Value = UIStrings.ExpireDateInBlank;
				}
				else
				{
					if (DateTime.MinValue == lic.ExpireDate)
					{
						productName.Value = UIStrings.NotLimited;
					}
					else
					{
						productName.Value = lic.ExpireDate.ToShortDateString();
					}
				}
			}
			row.Cells.Add(productName);

			bool result = false;

			// Добавляем состояние лицензии
			productName = new DataGridViewTextBoxCell();
			switch(status)
			{
				case LicenseState.NoLicense:
					productName.Value = UIStrings.NoSerialNumber;
					break;
				case LicenseState.ExpiredLicense:
					productName.Value = UIStrings.LicenseStatusExpired;
					result = true;
					break;
				case LicenseState.ActiveLicense:
					productName.Value = UIStrings.LicenseStatusValid;
					result = true;
					break;
				default:
					productName.Value = UIStrings.LicenseStatusError;
					break;
			}
			row.Cells.Add(productName);

			// Добавляем ссылку на диалог ввода лицензии
			DataGridViewLinkCell link = new DataGridViewLinkCell();
			row.Cells.Add(link);
			link.Value = UIStrings.EnterSerialNumber;
			// The Tag carries the MSI product code that licenseDataGridView_CellContentClick later
			// passes to EnterSerialNumber; it may be null.
			row.Tag = lic.MSIProductCode;
			this.licenseDataGridView.Rows.Add(row);
			return result;
		}		

		public static void ShowBox(IWin32Window owner, Product product)
		{
			using (LicensesBox lb = new LicensesBox(product))
			{
				lb.FillGridView();
				lb.ShowDialog(owner);
			}
		}

		public static void ShowBox(IWin32Window owner, Product product, bool AddNewLicenseButton)
		{
			using (LicensesBox lb = new LicensesBox(product))
			{
				lb.FillGridView();
				// The mode is set after the grid is filled. Without this call the link column is
				// used, because the designer creates the button hidden.
				lb.NewLicenseButtonMode = AddNewLicenseButton;
				lb.ShowDialog(owner);
			}
		}

		private void licenseDataGridView_CellContentClick(object sender, DataGridViewCellEventArgs e)
		{
			// RowIndex -1 is the header row, which has no Tag to read.
			if (-1 != e.RowIndex)
			{
				// Only clicks in a link column act; other cells are ignored.
				if (licenseDataGridView.Columns[e.ColumnIndex] as DataGridViewLinkColumn != null)
				{
					// Запустим диалог установки серийного номера для выбранного нам продукта
					object tagData = licenseDataGridView.Rows[e.RowIndex].Tag;
					string msi = null == tagData ? string.Empty : tagData.ToString();
					// Unlike addNewLicenseButton_Click, an empty or uninstalled product code here
					// does nothing and shows no message.
					if (!string.IsNullOrEmpty(msi) && TORDALOR.UI.License.License.IsProductInstalled(msi))
					{
						TORDALOR.UI.License.License.EnterSerialNumber(msi, this.Handle);
						FillGridView();
					}
				}
			}
		}

		private void addNewLicenseButton_Click(object sender, EventArgs e)
		{
			TORDALOR.UI.License.License lic = new TORDALOR.UI.License.License();
			// The MSI code comes from the form's own product, not from a selected row.
			lic.LoadAndVerifyLicense(_product);
			string msi = lic.MSIProductCode ?? string.Empty;
			if (!string.IsNullOrEmpty(msi) && TORDALOR.UI.License.License.IsProductInstalled(msi))
			{
				TORDALOR.UI.License.License.EnterSerialNumber(msi, this.Handle);
				FillGridView();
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
			System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
			this.label1 = new System.Windows.Forms.Label();
			this.cancelButton = new System.Windows.Forms.Button();
			this.licenseDataGridView = new System.Windows.Forms.DataGridView();
			this.IconStatus = new System.Windows.Forms.DataGridViewImageColumn();
			this.ProductDisplayName = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.ExpireDate = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.Status = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.EnterSerialNumber = new System.Windows.Forms.DataGridViewLinkColumn();
			this.dataGridViewImageColumn1 = new System.Windows.Forms.DataGridViewImageColumn();
			this.dataGridViewTextBoxColumn1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.dataGridViewTextBoxColumn2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.dataGridViewTextBoxColumn3 = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.dataGridViewLinkColumn1 = new System.Windows.Forms.DataGridViewLinkColumn();
			this.addNewLicenseButton = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.licenseDataGridView)).BeginInit();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(12, 9);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(155, 13);
			this.label1.TabIndex = 0;
			this.label1.Text = "Лицензии на рабочем месте:";
			// 
			// cancelButton
			// 
			this.cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point(530, 202);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(75, 23);
			this.cancelButton.TabIndex = 3;
			this.cancelButton.Text = "Закрыть";
			this.cancelButton.UseVisualStyleBackColor = true;
			// 
			// licenseDataGridView
			// 
			this.licenseDataGridView.AllowUserToAddRows = false;
			this.licenseDataGridView.AllowUserToDeleteRows = false;
			this.licenseDataGridView.AllowUserToResizeRows = false;
			this.licenseDataGridView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
			| System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.licenseDataGridView.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
			this.licenseDataGridView.BackgroundColor = System.Drawing.SystemColors.Window;
			this.licenseDataGridView.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.licenseDataGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.licenseDataGridView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
			this.IconStatus,
			this.ProductDisplayName,
			this.ExpireDate,
			this.Status,
			this.EnterSerialNumber});
			dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
			dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.Window;
			dataGridViewCellStyle1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.ControlText;
			dataGridViewCellStyle1.SelectionBackColor = System.Drawing.Color.LightGray;
			dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.ControlText;
			dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
			this.licenseDataGridView.DefaultCellStyle = dataGridViewCellStyle1;
			this.licenseDataGridView.Location = new System.Drawing.Point(15, 25);
			this.licenseDataGridView.MultiSelect = false;
			this.licenseDataGridView.Name = "licenseDataGridView";
			this.licenseDataGridView.ReadOnly = true;
			this.licenseDataGridView.RowHeadersVisible = false;
			this.licenseDataGridView.RowTemplate.DefaultCellStyle.SelectionBackColor = System.Drawing.SystemColors.GrayText;
			this.licenseDataGridView.RowTemplate.Height = 16;
			this.licenseDataGridView.RowTemplate.Resizable = System.Windows.Forms.DataGridViewTriState.True;
			this.licenseDataGridView.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
			this.licenseDataGridView.Size = new System.Drawing.Size(590, 171);
			this.licenseDataGridView.TabIndex = 1;
			this.licenseDataGridView.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.licenseDataGridView_CellContentClick);
			// 
			// IconStatus
			// 
			this.IconStatus.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
			this.IconStatus.HeaderText = "";
			this.IconStatus.Name = "IconStatus";
			this.IconStatus.ReadOnly = true;
			this.IconStatus.Resizable = System.Windows.Forms.DataGridViewTriState.False;
			this.IconStatus.Width = 20;
			// 
			// ProductDisplayName
			// 
			this.ProductDisplayName.FillWeight = 120F;
			this.ProductDisplayName.HeaderText = "Продукт";
			this.ProductDisplayName.Name = "ProductDisplayName";
			this.ProductDisplayName.ReadOnly = true;
			// 
			// ExpireDate
			// 
			this.ExpireDate.FillWeight = 120F;
			this.ExpireDate.HeaderText = "Срок действия";
			this.ExpireDate.Name = "ExpireDate";
			this.ExpireDate.ReadOnly = true;
			// 
			// Status
			// 
			this.Status.FillWeight = 80F;
			this.Status.HeaderText = "Состояние";
			this.Status.Name = "Status";
			this.Status.ReadOnly = true;
			// 
			// EnterSerialNumber
			// 
			this.EnterSerialNumber.FillWeight = 120F;
			this.EnterSerialNumber.HeaderText = "";
			this.EnterSerialNumber.Name = "EnterSerialNumber";
			this.EnterSerialNumber.ReadOnly = true;
			// 
			// dataGridViewImageColumn1
			// 
			this.dataGridViewImageColumn1.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
			this.dataGridViewImageColumn1.HeaderText = "";
			this.dataGridViewImageColumn1.Name = "dataGridViewImageColumn1";
			this.dataGridViewImageColumn1.Resizable = System.Windows.Forms.DataGridViewTriState.False;
			this.dataGridViewImageColumn1.Width = 20;
			// 
			// dataGridViewTextBoxColumn1
			// 
			this.dataGridViewTextBoxColumn1.FillWeight = 120F;
			this.dataGridViewTextBoxColumn1.HeaderText = "Продукт";
			this.dataGridViewTextBoxColumn1.Name = "dataGridViewTextBoxColumn1";
			this.dataGridViewTextBoxColumn1.Width = 155;
			// 
			// dataGridViewTextBoxColumn2
			// 
			this.dataGridViewTextBoxColumn2.FillWeight = 120F;
			this.dataGridViewTextBoxColumn2.HeaderText = "Срок действия";
			this.dataGridViewTextBoxColumn2.Name = "dataGridViewTextBoxColumn2";
			this.dataGridViewTextBoxColumn2.Width = 154;
			// 
			// dataGridViewTextBoxColumn3
			// 
			this.dataGridViewTextBoxColumn3.FillWeight = 80F;
			this.dataGridViewTextBoxColumn3.HeaderText = "Состояние";
			this.dataGridViewTextBoxColumn3.Name = "dataGridViewTextBoxColumn3";
			this.dataGridViewTextBoxColumn3.Width = 103;
			// 
			// dataGridViewLinkColumn1
			// 
			this.dataGridViewLinkColumn1.FillWeight = 120F;
			this.dataGridViewLinkColumn1.HeaderText = "";
			this.dataGridViewLinkColumn1.Name = "dataGridViewLinkColumn1";
			this.dataGridViewLinkColumn1.Width = 155;
			// 
			// addNewLicenseButton
			// 
			this.addNewLicenseButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.addNewLicenseButton.Location = new System.Drawing.Point(15, 202);
			this.addNewLicenseButton.Name = "addNewLicenseButton";
			this.addNewLicenseButton.Size = new System.Drawing.Size(180, 23);
			this.addNewLicenseButton.TabIndex = 2;
			this.addNewLicenseButton.Text = "Ввести новую лицензию...";
			this.addNewLicenseButton.UseVisualStyleBackColor = true;
			this.addNewLicenseButton.Visible = false;
			this.addNewLicenseButton.Click += new System.EventHandler(this.addNewLicenseButton_Click);
			// 
			// LicensesBox
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(625, 236);
			this.Controls.Add(this.addNewLicenseButton);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.licenseDataGridView);
			this.Controls.Add(this.label1);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(633, 200);
			this.Name = "LicensesBox";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Лицензии";
			((System.ComponentModel.ISupportInitialize)(this.licenseDataGridView)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
	}
}
