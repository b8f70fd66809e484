/*
 * Extends the certificate grid with container, key specification and provider columns, which the
 * constructor appends to the base DataTable and DataGridView after the base setup has run. Rows
 * must be added through the four-argument AddCertificate, because both inherited AddCertificate
 * overloads throw. That four-argument method fills a full twelve-value row and returns its table
 * index.
 */
using System;
using System.Data;
using System.Drawing;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using System.ComponentModel;


namespace TORDALOR.UI.WinForms.CertificateStore
{
	/// <summary>
	/// Table for displaying certificates, certificate status, private key container name, key specification, provider name.
	/// </summary>
	public class CertificatesGridWithContainer : CertificatesGrid
	{
		private DataGridViewTextBoxColumn Column_Container;
		private DataGridViewTextBoxColumn Column_KeySpec;
		private DataGridViewTextBoxColumn Column_Provider;

		private IContainer components;


		#region Constructor &deinitializer

		/// <summary>
		/// Creates and initializes a new instance of the <see cref="CertificatesGridWithContainer"/> class.
		/// </summary>
		public CertificatesGridWithContainer()
			: base()
		{
			// The base constructor has already built dataTable and dataGridView, so the code below
			// can extend them directly.
			this.InitializeComponent();

			// These table columns follow the nine base columns, so AddCertificate must pass
			// Container, KeySpec and Provider as the tenth to twelfth values, in this order.
			this.dataTable.Columns.Add("Column_Container", typeof(string));
			this.dataTable.Columns.Add("Column_KeySpec", typeof(uint));
			this.dataTable.Columns.Add("Column_Provider", typeof(string));

			// Subject, Issuer, Container and Provider size in Fill mode and share spare width by
			// weight 25:25:30:20. For example, 1000 spare pixels become 250, 250, 300 and 200.
			this.Column_Subject.FillWeight = 25;
			this.Column_Issuer.FillWeight = 25;
			this.Column_SerialNumber.FillWeight = 20;

			this.Column_Container = new DataGridViewTextBoxColumn();
			this.Column_Container.DataPropertyName = "Column_Container";
			this.Column_Container.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
			this.Column_Container.FillWeight = 30;
			this.Column_Container.HeaderText = UIStrings.CertificatesGridWithContainer_Column_Container_Text;
			this.Column_Container.Name = "Column_Container";
			this.Column_Container.ReadOnly = true;
			this.Column_Container.SortMode = DataGridViewColumnSortMode.Automatic;
			this.Column_Container.ToolTipText = UIStrings.CertificatesGridWithContainer_Column_Container_Text;

			this.Column_KeySpec = new DataGridViewTextBoxColumn();
			this.Column_KeySpec.DataPropertyName = "Column_KeySpec";
			this.Column_KeySpec.Name = "Column_KeySpec";
			this.Column_KeySpec.ReadOnly = true;
			// KeySpec is hidden from view, but its value can still be read from the row's cells,
			// like the base's hidden certificate column.
			this.Column_KeySpec.Visible = false;

			this.Column_Provider = new DataGridViewTextBoxColumn();
			this.Column_Provider.DataPropertyName = "Column_Provider";
			this.Column_Provider.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
			this.Column_Provider.FillWeight = 20;
			this.Column_Provider.HeaderText = UIStrings.CertificatesGridWithContainer_Column_Provider_Text;
			this.Column_Provider.Name = "Column_Provider";
			this.Column_Provider.ReadOnly = true;
			this.Column_Provider.SortMode = DataGridViewColumnSortMode.Automatic;
			this.Column_Provider.ToolTipText = UIStrings.CertificatesGridWithContainer_Column_Provider_Text;

			// The base grid has AutoGenerateColumns set to false, so the new table columns only
			// appear through these explicit adds. They show after the Valid To column.
			this.dataGridView.Columns.Add(this.Column_Container);
			this.dataGridView.Columns.Add(this.Column_KeySpec);
			this.dataGridView.Columns.Add(this.Column_Provider);
		}

		#endregion


		/// <summary>
		/// Not supported.
		/// </summary>
		/// <param name="Certificate"></param>
		/// <returns></returns>
		/// <exception cref="NotSupportedException"></exception>
		public override int AddCertificate(X509Certificate2 Certificate)
		{
			// This forces every row to carry the three extra fields. The base Certificates setter
			// calls this override, so assigning a non-empty collection to it also throws.
			throw new NotSupportedException();
		}

		/// <summary>
		/// Not supported.
		/// </summary>
		/// <param name="Certificate"></param>
		/// <param name="AddToCertificates"></param>
		/// <returns></returns>
		/// <exception cref="NotSupportedException"></exception>
		protected override int AddCertificate(X509Certificate2 Certificate, bool AddToCertificates)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Adds certificate at the end of list.
		/// </summary>
		/// <param name="Certificate"></param>
		/// <param name="KeySpec"></param>
		/// <param name="Container"></param>
		/// <param name="Provider"></param>
		/// <returns></returns>
		public int AddCertificate(X509Certificate2 Certificate, uint KeySpec, string Container, string Provider)
		{
			DataRowCollection Rows = this.dataTable.Rows;

			// The values must match the DataTable column order. A mismatch would put data in the
			// wrong columns or fail conversion, for example a string going into the uint column.
			DataRow NewRow = Rows.Add
			(
				Certificate,
				Certificate.HasPrivateKey,
				Certificate.HasPrivateKey ? UIImages.PrivateKey : UIImages.EmptyIcon,
				TORDALOR.Crypto.Helper.GetFioFromNameComponent(Certificate.Subject),
				TORDALOR.Crypto.Helper.GetFioFromNameComponent(Certificate.Issuer),
				Certificate.SerialNumber,
				Certificate.Thumbprint,
				Certificate.NotBefore,
				Certificate.NotAfter,
				Container,
				KeySpec,
				Provider
			);

			// This is the position in the DataTable, which follows insertion order rather than the
			// grid's sorted or filtered order.
			return this.dataTable.Rows.IndexOf(NewRow);
		}


		/// <summary>
		/// Releases all resources used by the <see cref="CertificatesGridWithContainer"/> class.
		/// </summary>
		/// <param name="disposing">true for release managed and unmanaged resources; false for release unmanaged resources only.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (this.components != null))
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}


		#region Component Designer generated code

		/// <summary>
		/// This only sets the name, size and scaling. The column changes happen afterwards in the
		/// constructor.
		/// </summary>
		private void InitializeComponent()
		{
			((ISupportInitialize)this.dataSet).BeginInit();
			((ISupportInitialize)this.dataTable).BeginInit();
			((ISupportInitialize)this.bindingSource).BeginInit();
			this.SuspendLayout();
			//
			// CertificatesGridWithContainer
			//
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Name = "CertificatesGridWithContainer";
			this.Size = new Size(603, 400);
			((ISupportInitialize)this.dataSet).EndInit();
			((ISupportInitialize)this.dataTable).EndInit();
			((ISupportInitialize)this.bindingSource).EndInit();
			this.ResumeLayout(false);
		}

		#endregion
	}
}
