using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Windows.Forms;
using System.ComponentModel;

using TORDALOR.UI.WinForms.Controls;


namespace TORDALOR.UI.WinForms.CertificateStore
{
	/// <summary>
	/// Table for displaying certificates.
	/// </summary>
	public class CertificatesGrid : UserControl
	{

		#region Public properties

		/// <summary>
		/// Gets or sets certificates in row order.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
		public X509Certificate2Collection Certificates
		{
			// Rows come out in current view order, after Sort and Filter are applied, so rows
			// hidden by the filter are left out. Any list item that is not a data row with a
			// certificate in the hidden column throws.
			get
			{
				X509Certificate2Collection Certificates = new X509Certificate2Collection();
	
				foreach (object List in this.bindingSource.List)
				{
					DataRowView Row = List as DataRowView;
					if (Row == null || Row.Row == null) { throw new Exception("Wrong bindingSource.List"); }
	
					X509Certificate2 Certificate = Row.Row[Column_Certificate.DataPropertyName] as X509Certificate2;
					if (Certificate == null) { throw new Exception("Wrong bindingSource.List"); }
	
					Certificates.Add(Certificate);
				}
	
				return Certificates;
			}
			// Rows are added through the virtual AddCertificate, so an override decides how each
			// certificate is stored. Null or empty input just clears the table.
			set
			{
				// Binding stays suspended while the table is rebuilt and resumes before the event,
				// so handlers see the new rows.
				this.bindingSource.SuspendBinding();
	
				this.dataTable.Clear();
				if (value != null)
				{
					X509Certificate2 Certificate;
					X509Certificate2Enumerator Enumerator = value.GetEnumerator();
					while (Enumerator.MoveNext())
					{
						Certificate = Enumerator.Current;
						this.AddCertificate(Certificate);
					}
				}
	
				this.bindingSource.ResumeBinding();

				// Raised even when the table was only cleared. Only this setter raises it;
				// AddCertificate, RemoveRow and RemoveAllRows do not.
				this.DoCertificatesChangedEvent();
			}
		}


		/// <summary>
		/// Gets selected rows.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
		public List<DataGridViewRow> SelectedRows
		{
			// Sorted ascending by grid row index, so callers get rows top to bottom whatever order
			// the grid reports them in.
			get
			{
				DataGridViewRow[] Rows = new DataGridViewRow[this.dataGridView.SelectedRows.Count];
				this.dataGridView.SelectedRows.CopyTo(Rows, 0);

				Array.Sort<DataGridViewRow>(Rows, new DataGridViewRowIndexComparer());

				return new List<DataGridViewRow>(Rows);
			}
			// Replaces the whole selection; null leaves nothing selected.
			set
			{
				this.dataGridView.ClearSelection();
				if (value != null)
				{
					foreach (DataGridViewRow Row in value) { Row.Selected = true; }
				}
			}
		}


		/// <summary>
		/// Gets or sets whether the user can select multiple cells, columns, or rows in the DataGridView control.
		/// </summary>
		[Browsable(true), EditorBrowsable(EditorBrowsableState.Always)]
		public bool MultiSelect
		{
			get
			{
				return this.dataGridView.MultiSelect;
			}
			set
			{
				this.dataGridView.MultiSelect = value;
			}
		}


		/// <summary>
		/// Gets or sets a value indicating whether scroll bars appear on a form.
		/// </summary>
		[Browsable(true), EditorBrowsable(EditorBrowsableState.Always)]
		public ScrollBars ScrollBars
		{
			get
			{
				return this.dataGridView.ScrollBars;
			}
			set
			{
				this.dataGridView.ScrollBars = value;
			}
		}


		/// <summary>
		/// Gets or sets the background color for the control.
		/// </summary>
		[Browsable(true), EditorBrowsable(EditorBrowsableState.Always)]
		public Color DataGridView_BackgroundColor
		{
			get
			{
				return this.dataGridView.BackgroundColor;
			}
			set
			{
				this.dataGridView.BackgroundColor = value;
			}
		}


		/// <summary>
		/// Gets or sets the background color of the cells.
		/// </summary>
		[Browsable(true), EditorBrowsable(EditorBrowsableState.Always)]
		public Color DataGridView_DefaultCellStyle_BackColor
		{
			get
			{
				return this.dataGridView.DefaultCellStyle.BackColor;
			}
			set
			{
				this.dataGridView.DefaultCellStyle.BackColor = value;
			}
		}


		/// <summary>
		/// Gets or sets whether serial number column is visible.
		/// </summary>
		[Browsable(true), EditorBrowsable(EditorBrowsableState.Always)]
		public bool ShowSerialNumber
		{
			get
			{
				return this.Column_SerialNumber.Visible;
			}
			set
			{
				this.Column_SerialNumber.Visible = value;
			}
		}


		/// <summary>
		/// Gets or sets whether thumbprint column is visible.
		/// </summary>
		[Browsable(true), EditorBrowsable(EditorBrowsableState.Always)]
		public bool ShowThumbprint
		{
			get
			{
				return this.Column_Thumbprint.Visible;
			}
			set
			{
				this.Column_Thumbprint.Visible = value;
			}
		}


		/// <summary>
		/// Gets or sets a value indicating whether and how to filter data.
		/// </summary>
		[Browsable(true), EditorBrowsable(EditorBrowsableState.Always)]
		public string Filter
		{
			get
			{
				return this.bindingSource.Filter;
			}
			// Null or empty clears the filter. Otherwise the text is matched as a substring of
			// subject, issuer, serial number or thumbprint. Serial number and thumbprint are also
			// tried with spaces removed, so "12 3F" also yields the clause LIKE '*123F*'. Any
			// exception from the expression is swallowed and never reaches the caller.
			set
			{
				try
				{
					this.bindingSource.Filter = string.IsNullOrEmpty(value) ? null :
						string.Format("{0} LIKE '*{1}*' OR {2} LIKE '*{1}*' OR {3} LIKE '*{1}*' OR {4} LIKE '*{1}*' OR {3} LIKE '*{5}*' OR {4} LIKE '*{5}*'",
							Column_Subject.DataPropertyName, EscapeLikeValue(value), Column_Issuer.DataPropertyName,
							Column_SerialNumber.DataPropertyName, Column_Thumbprint.DataPropertyName, EscapeLikeValue(value.Replace(" ", "")));
				}
				catch (Exception) { }
			}
		}


		/// <summary>
		/// Wraps the LIKE wildcards and brackets in [] so they match literally, and doubles quotes
		/// because the value sits inside a quoted literal. For example, a*b'c becomes a[*]b''c.
		/// Value must not be null.
		/// </summary>
		private static string EscapeLikeValue(string Value)
		{
			StringBuilder Builder = new StringBuilder(Value.Length);
			foreach (char Char in Value)
			{
				if (Char == '*' || Char == '%' || Char == '[' || Char == ']') { Builder.Append('[').Append(Char).Append(']'); }
				else if (Char == '\'') { Builder.Append("''"); }
				else { Builder.Append(Char); }
			}
			return Builder.ToString();
		}

		#endregion


		#region Conrol's events

		/// <summary>
		/// Represents the method that handles a change of the certificate list.
		/// </summary>
		/// <param name="Sender">The grid whose certificates changed.</param>
		public delegate void CertificatesChangedDelegate(object Sender);


		/// <summary>
		/// See <see cref="CertificatesChangedDelegate"/> handler type for more information about this event.
		/// </summary>
		[Browsable(true), EditorBrowsable(EditorBrowsableState.Always)]
		public event CertificatesChangedDelegate CertificatesChangedEvent;


		/// <summary>
		/// The delegate is copied first, so an unsubscribe between the check and the call cannot
		/// leave a null to invoke.
		/// </summary>
		private void DoCertificatesChangedEvent()
		{
			CertificatesChangedDelegate Delegate = this.CertificatesChangedEvent;
			if (Delegate != null) { Delegate(this); }
		}

		#endregion


		/// <summary>
		/// For internal use only.
		/// </summary>
		protected DataSet dataSet;
		/// <summary>
		/// For internal use only.
		/// </summary>
		protected DataTable dataTable;
		/// <summary>
		/// For internal use only.
		/// </summary>
		protected BindingSource bindingSource;

		/// <summary>
		/// Grid that displays the certificates.
		/// </summary>
		public DataGridView dataGridView;
		/// <summary>
		/// Hidden column holding the certificate.
		/// </summary>
		public DataGridViewTextBoxColumn Column_Certificate;
		/// <summary>
		/// Hidden column holding whether the certificate has a private key.
		/// </summary>
		public DataGridViewTextBoxColumn Column_HasPrivateKey;
		/// <summary>
		/// For internal use only.
		/// </summary>
		protected DataGridViewImageColumn_WithHeaderImage Column_PrivateKey;
		/// <summary>
		/// Subject column.
		/// </summary>
		public DataGridViewTextBoxColumn Column_Subject;
		/// <summary>
		/// Issuer column.
		/// </summary>
		public DataGridViewTextBoxColumn Column_Issuer;
		/// <summary>
		/// Serial number column.
		/// </summary>
		public DataGridViewTextBoxColumn Column_SerialNumber;
		/// <summary>
		/// Thumbprint column.
		/// </summary>
		public DataGridViewTextBoxColumn Column_Thumbprint;
		private DataGridViewTextBoxColumn Column_ValidFrom;
		private DataGridViewTextBoxColumn Column_ValidTo;

		private IContainer components;


		#region Конструктор компонента

		/// <summary>
		/// Creates and initializes a new instance of the <see cref="CertificatesGrid"/> class.
		/// </summary>
		public CertificatesGrid()
			: base()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// Creates and initializes a new instance of the <see cref="CertificatesGrid"/> class.
		/// </summary>
		/// <param name="Certificates">The certificate collection.</param>
		public CertificatesGrid(X509Certificate2Collection Certificates)
			: this()
		{
			this.Certificates = Certificates;
		}


		/// <summary>
		/// Releases all resources used by the <see cref="CertificatesGrid"/> class.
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
		#endregion


		#region Component Designer generated code

		/// <summary>
		/// The data table column order here must match the argument order of Rows.Add in
		/// AddCertificate, and every grid column's Name and DataPropertyName equal its table column
		/// name. Sort() and GetCertificate rely on that.
		/// </summary>
		private void InitializeComponent()
		{
			DataGridViewCellStyle ColumnHeadersStyle = new DataGridViewCellStyle();
			DataGridViewCellStyle RowsStyle = new DataGridViewCellStyle();
			this.dataSet = new DataSet();
			this.dataTable = new DataTable();
			this.bindingSource = new BindingSource();
			this.dataGridView = new DataGridView();
			this.Column_Certificate = new DataGridViewTextBoxColumn();
			this.Column_HasPrivateKey = new DataGridViewTextBoxColumn();
			this.Column_PrivateKey = new DataGridViewImageColumn_WithHeaderImage();
			this.Column_Subject = new DataGridViewTextBoxColumn();
			this.Column_Issuer = new DataGridViewTextBoxColumn();
			this.Column_SerialNumber = new DataGridViewTextBoxColumn();
			this.Column_Thumbprint = new DataGridViewTextBoxColumn();
			this.Column_ValidFrom = new DataGridViewTextBoxColumn();
			this.Column_ValidTo = new DataGridViewTextBoxColumn();
			((ISupportInitialize)this.dataGridView).BeginInit();
			((ISupportInitialize)this.bindingSource).BeginInit();
			this.SuspendLayout();
			//
			// dataSet
			//
			this.dataSet.Tables.Add(this.dataTable);
			//
			// dataTable
			//
			this.dataTable.Columns.Add("Column_Certificate", typeof(X509Certificate2));
			this.dataTable.Columns.Add("Column_HasPrivateKey", typeof(bool));
			this.dataTable.Columns.Add("Column_PrivateKey", typeof(Bitmap));
			this.dataTable.Columns.Add("Column_Subject", typeof(string));
			this.dataTable.Columns.Add("Column_Issuer", typeof(string));
			this.dataTable.Columns.Add("Column_SerialNumber", typeof(string));
			this.dataTable.Columns.Add("Column_Thumbprint", typeof(string));
			this.dataTable.Columns.Add("Column_ValidFrom", typeof(DateTime));
			this.dataTable.Columns.Add("Column_ValidTo", typeof(DateTime));
			this.dataTable.TableName = "Certificates";
			//
			// bindingSource
			//
			this.bindingSource.DataSource = this.dataSet;
			this.bindingSource.DataMember = this.dataTable.TableName;
			//
			// dataGridView
			//
			this.dataGridView.AllowUserToAddRows = false;
			this.dataGridView.AllowUserToDeleteRows = false;
			this.dataGridView.AllowUserToResizeRows = false;
			this.dataGridView.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCells;
			this.dataGridView.AutoGenerateColumns = false;
			this.dataGridView.BackgroundColor = SystemColors.Window;
			this.dataGridView.BorderStyle = BorderStyle.Fixed3D;
			ColumnHeadersStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
			ColumnHeadersStyle.BackColor = SystemColors.Control;
			ColumnHeadersStyle.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 204);
			ColumnHeadersStyle.ForeColor = SystemColors.WindowText;
			ColumnHeadersStyle.SelectionBackColor = SystemColors.Highlight;
			ColumnHeadersStyle.SelectionForeColor = SystemColors.HighlightText;
			ColumnHeadersStyle.WrapMode = DataGridViewTriState.False;
			this.dataGridView.ColumnHeadersDefaultCellStyle = ColumnHeadersStyle;
			this.dataGridView.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.dataGridView.Columns.AddRange(new DataGridViewColumn[]
			{
				this.Column_Certificate,
				this.Column_HasPrivateKey,
				this.Column_PrivateKey,
				this.Column_Subject,
				this.Column_Issuer,
				this.Column_SerialNumber,
				this.Column_Thumbprint,
				this.Column_ValidFrom,
				this.Column_ValidTo
			});
			this.dataGridView.DataSource = this.bindingSource;
			this.dataGridView.Dock = DockStyle.Fill;
			this.dataGridView.EditMode = DataGridViewEditMode.EditProgrammatically;
			this.dataGridView.Location = new Point(0, 0);
			this.dataGridView.Name = "dataGridView";
			this.dataGridView.ReadOnly = true;
			this.dataGridView.RowHeadersVisible = false;
			RowsStyle.SelectionBackColor = Color.LightGray;
			RowsStyle.SelectionForeColor = SystemColors.ControlText;
			this.dataGridView.RowsDefaultCellStyle = RowsStyle;
			this.dataGridView.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
			this.dataGridView.ShowCellErrors = false;
			this.dataGridView.ShowEditingIcon = false;
			this.dataGridView.ShowRowErrors = false;
			this.dataGridView.Size = new Size(600, 400);
			this.dataGridView.StandardTab = true;
			this.dataGridView.TabIndex = 0;
			this.dataGridView.KeyDown += new KeyEventHandler(this.dataGridView_KeyDown);
			this.dataGridView.CellToolTipTextNeeded += new DataGridViewCellToolTipTextNeededEventHandler(this.dataGridView_CellToolTipTextNeeded);
			//
			// Column_Certificate
			//
			this.Column_Certificate.DataPropertyName = "Column_Certificate";
			this.Column_Certificate.Name = "Column_Certificate";
			this.Column_Certificate.Visible = false;
			//
			// Column_HasPrivateKey
			//
			this.Column_HasPrivateKey.DataPropertyName = "Column_HasPrivateKey";
			this.Column_HasPrivateKey.Name = "Column_HasPrivateKey";
			this.Column_HasPrivateKey.Visible = false;
			//
			// Column_PrivateKey
			//
			this.Column_PrivateKey.DataPropertyName = "Column_PrivateKey";
			this.Column_PrivateKey.DefaultHeaderCellType = typeof(DataGridViewColumnHeaderCell_WithImage);
			this.Column_PrivateKey.HeaderImage = UIImages.PrivateKey;
			this.Column_PrivateKey.HeaderText = "Column_PrivateKey";
			this.Column_PrivateKey.Image = UIImages.EmptyIcon;
			this.Column_PrivateKey.MinimumWidth = 25;
			this.Column_PrivateKey.Name = "Column_PrivateKey";
			this.Column_PrivateKey.ReadOnly = true;
			this.Column_PrivateKey.Resizable = DataGridViewTriState.False;
			this.Column_PrivateKey.SortMode = DataGridViewColumnSortMode.Automatic;
			this.Column_PrivateKey.ToolTipText = UIStrings.Text_PrivateKey;
			this.Column_PrivateKey.Width = 25;
			//
			// Column_Subject
			//
			this.Column_Subject.DataPropertyName = "Column_Subject";
			this.Column_Subject.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
			this.Column_Subject.FillWeight = 35F;
			this.Column_Subject.HeaderText = UIStrings.Text_Subject;
			this.Column_Subject.Name = "Column_Subject";
			this.Column_Subject.ReadOnly = true;
			this.Column_Subject.ToolTipText = UIStrings.Text_Subject;
			//
			// Column_Issuer
			//
			this.Column_Issuer.DataPropertyName = "Column_Issuer";
			this.Column_Issuer.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
			this.Column_Issuer.FillWeight = 35F;
			this.Column_Issuer.HeaderText = UIStrings.Text_Issuer;
			this.Column_Issuer.Name = "Column_Issuer";
			this.Column_Issuer.ReadOnly = true;
			this.Column_Issuer.ToolTipText = UIStrings.Text_Issuer;
			//
			// Column_SerialNumber
			//
			this.Column_SerialNumber.DataPropertyName = "Column_SerialNumber";
			this.Column_SerialNumber.HeaderText = UIStrings.Text_SerialNumber;
			this.Column_SerialNumber.Name = "Column_SerialNumber";
			this.Column_SerialNumber.ReadOnly = true;
			this.Column_SerialNumber.ToolTipText = UIStrings.Text_SerialNumber;
			//
			// Column_Thumbprint
			//
			this.Column_Thumbprint.DataPropertyName = "Column_Thumbprint";
			this.Column_Thumbprint.HeaderText = "Отпечаток";
			this.Column_Thumbprint.Name = "Column_Thumbprint";
			this.Column_Thumbprint.ReadOnly = true;
			this.Column_Thumbprint.ToolTipText = "Отпечаток";
			this.Column_Thumbprint.Visible = false;
			//
			// Column_ValidFrom
			//
			this.Column_ValidFrom.DataPropertyName = "Column_ValidFrom";
			this.Column_ValidFrom.HeaderText = UIStrings.Text_ValidFrom;
			this.Column_ValidFrom.Name = "Column_ValidFrom";
			this.Column_ValidFrom.ReadOnly = true;
			this.Column_ValidFrom.ToolTipText = UIStrings.Text_ValidFrom;
			this.Column_ValidFrom.Width = 115;
			//
			// Column_ValidTo
			//
			this.Column_ValidTo.DataPropertyName = "Column_ValidTo";
			this.Column_ValidTo.HeaderText = UIStrings.Text_ValidTo;
			this.Column_ValidTo.Name = "Column_ValidTo";
			this.Column_ValidTo.ReadOnly = true;
			this.Column_ValidTo.ToolTipText = UIStrings.Text_ValidTo;
			this.Column_ValidTo.Width = 115;
			//
			// CertificatesGrid
			//
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add(this.dataGridView);
			this.Name = "CertificatesGrid";
			this.Size = new Size(600, 400);
			((ISupportInitialize)this.dataGridView).EndInit();
			((ISupportInitialize)this.bindingSource).EndInit();
			this.ResumeLayout(false);
		}

		#endregion


		#region Certificate grid engine

		/// <summary>
		/// Adds certificate at the end of list.
		/// </summary>
		/// <param name="Certificate"></param>
		/// <returns></returns>
		public virtual int AddCertificate(X509Certificate2 Certificate)
		{
			// Certificate must not be null. The row is appended to the data table and no
			// CertificatesChangedEvent is raised.
			DataRowCollection Rows = this.dataTable.Rows;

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
				Certificate.NotAfter
			);

			// This is the position in the data table, not the grid row index. The two differ once
			// the view is sorted or filtered.
			return this.dataTable.Rows.IndexOf(NewRow);
		}


		/// <summary>
		/// Adds certificate at the end of list.
		/// </summary>
		/// <param name="Certificate"></param>
		/// <param name="AddToCertificates"></param>
		/// <returns></returns>
		protected virtual int AddCertificate(X509Certificate2 Certificate, bool AddToCertificates)
		{
			return this.AddCertificate(Certificate);
		}


		/// <summary>
		/// Gets the certificate associated with the specified data grid view row.
		/// </summary>
		/// <param name="Row"></param>
		/// <returns>Reference to an certificate.</returns>
		/// <exception cref="InvalidCastException">An error occurred while converting an <i>Certificate</i> field value to the expected type.</exception>
		public X509Certificate2 GetCertificate(DataGridViewRow Row)
		{
			// Reads the hidden certificate cell by column name. An empty or non-certificate cell
			// throws InvalidCastException.
			if (Row == null) { throw new ArgumentNullException("Row"); }

			X509Certificate2 Certificate = Row.Cells[Column_Certificate.Name].Value as X509Certificate2;
			if (Certificate == null) { throw new InvalidCastException("Certificate"); }

			return Certificate;
		}


		/// <summary>
		/// Gets row by the method to compare of the X509Certificate2 class.
		/// </summary>
		/// <param name="Certificate"></param>
		/// <returns></returns>
		public DataGridViewRow GetRowByCertificate(X509Certificate2 Certificate)
		{
			// Linear scan over grid rows, so only rows that pass the current filter are searched.
			// Returns the first row that CompareCertificates accepts, or null.
			X509Certificate2 CurrentCertificate;
			foreach (DataGridViewRow Row in this.dataGridView.Rows)
			{
				CurrentCertificate = this.GetCertificate(Row);

				if (CryptoRoutines.CompareCertificates(Certificate, CurrentCertificate)) { return Row; }
			}
			return null;
		}


		/// <summary>
		/// Change selected rows.
		/// </summary>
		/// <param name="Row"></param>
		public void SelectRow(DataGridViewRow Row)
		{
			this.dataGridView.ClearSelection();
			if (Row != null) { Row.Selected = true; }
		}

		/// <summary>
		/// Change selected rows. If <i>Index</i> is out of range deselect all rows.
		/// </summary>
		/// <param name="Index"></param>
		public void SelectRow(int Index)
		{
			// An out-of-range index clears the selection instead of throwing.
			if (Index < 0 || Index >= this.dataGridView.Rows.Count) { this.SelectRow(null); return; }
			this.SelectRow(this.dataGridView.Rows[Index]);
		}


		/// <summary>
		/// Removes specified row.
		/// </summary>
		/// <param name="Row"></param>
		/// <exception cref="InvalidCastException">An error occurred while converting an <i>Certificate</i> field value to the expected type.</exception>
		public void RemoveRow(DataGridViewRow Row)
		{
			// Validates the row before anything is removed: null throws ArgumentNullException, and
			// a row without a certificate throws InvalidCastException.
			X509Certificate2 Dummy = this.GetCertificate(Row);
			this.dataGridView.Rows.Remove(Row);
		}

		/// <summary>
		/// Removes specified row.
		/// </summary>
		/// <param name="Index"></param>
		/// <exception cref="InvalidCastException">An error occurred while converting an <i>Certificate</i> field value to the expected type.</exception>
		public void RemoveRow(int Index)
		{
			// Index is a grid row index in view order; an out-of-range value throws from the Rows
			// indexer.
			this.RemoveRow(this.dataGridView.Rows[Index]);
		}


		/// <summary>
		/// Removes row associated with the specified certificate.
		/// </summary>
		/// <param name="Certificate"></param>
		/// <exception cref="InvalidCastException">An error occurred while converting an <i>Certificate</i> field value to the expected type.</exception>
		public void RemoveRow(X509Certificate2 Certificate)
		{
			DataGridViewRow Row = this.GetRowByCertificate(Certificate);
			if (Row != null) { this.RemoveRow(Row); }
		}

		/// <summary>
		/// Removes selected rows.
		/// </summary>
		/// <exception cref="InvalidCastException">An error occurred while converting an <i>Certificate</i> field value to the expected type.</exception>
		public void RemoveSelectedRows()
		{
			foreach (DataGridViewRow Row in this.dataGridView.SelectedRows) { this.RemoveRow(Row); }
		}


		/// <summary>
		/// Removes all rows.
		/// </summary>
		public void RemoveAllRows()
		{
			// Clears the data but keeps Filter and Sort, and raises no event.
			this.dataTable.Clear();
		}


		private class DataGridViewRowIndexComparer : IComparer<DataGridViewRow>
		{
			/// <summary>
			/// Ascending by Index, which puts rows in top-to-bottom order.
			/// </summary>
			public int Compare(DataGridViewRow Row1, DataGridViewRow Row2) { return Row1.Index.CompareTo(Row2.Index); }
		}

		#endregion

		#region Repair standard keys responses

		/// <summary>
		/// Only plain Enter, with no modifiers, is taken from the grid. It is resent to the parent
		/// as WM_KEYDOWN with VK_RETURN (13) so the form handles the key. With no parent the key is
		/// just swallowed.
		/// </summary>
		private void dataGridView_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyData == Keys.Return)
			{
				e.Handled = true;
				if (this.Parent != null)
				{
					Message Msg = Message.Create(this.Parent.Handle, /*WM_KEYDOWN*/0x100, new IntPtr(13), IntPtr.Zero);
					this.Parent.PreProcessMessage(ref Msg);
				}
			}
		}

		#endregion

		#region Sorting

		/// <summary>
		/// Sorts the items of the list.
		/// </summary>
		public void Sort()
		{
			// Reapplies the grid's sort column and direction to the binding source; does nothing
			// when no column is sorted. The grid column Name doubles as the table column name.
			if (this.dataGridView.SortedColumn == null) { return; }

			DataGridViewColumn SortedColumn = this.dataGridView.SortedColumn;
			ListSortDirection ListSortDirection = DataGridViewsRoutines.ListSortDirectionFromSortOrder(this.dataGridView.SortOrder);

			this.Sort(SortedColumn.Name, ListSortDirection);
		}


		/// <summary>
		/// Sorts the items of the list.
		/// </summary>
		/// <param name="ColumnName">The <see cref="DataColumn.ColumnName"/> property value.</param>
		/// <param name="ListSortDirection">The <see cref="ListSortDirection"/> enumeration value.</param>
		public void Sort(string ColumnName, ListSortDirection ListSortDirection)
		{
			// ColumnName must be a data table column. For example, ("Column_ValidTo", Descending)
			// gives "Column_ValidTo DESC".
			this.bindingSource.Sort = ColumnName + ((ListSortDirection == ListSortDirection.Ascending) ? " ASC" : " DESC");
		}


		/// <summary>
		/// Populates output arguments of sort yielded order.
		/// </summary>
		/// <param name="SortedColumn">Grid view column indicated order.</param>
		/// <param name="ListSortDirection">Yielded order.</param>
		public void Sort(out DataGridViewColumn SortedColumn, out ListSortDirection ListSortDirection)
		{
			// SortedColumn is null when the grid is unsorted.
			SortedColumn = this.dataGridView.SortedColumn;
			ListSortDirection = DataGridViewsRoutines.ListSortDirectionFromSortOrder(this.dataGridView.SortOrder);
		}

		#endregion

		#region Event handlers

		private void dataGridView_CellToolTipTextNeeded(object sender, DataGridViewCellToolTipTextNeededEventArgs e)
		{
			// Header cells (RowIndex -1) and other columns keep their default tooltip. So does a
			// row whose hidden flag is not a bool.
			if (e.RowIndex >= 0 && e.ColumnIndex == Column_PrivateKey.Index &&
				this.dataGridView.Rows[e.RowIndex].Cells[Column_HasPrivateKey.Name].Value is bool)
			{
				e.ToolTipText = (bool)this.dataGridView.Rows[e.RowIndex].Cells[Column_HasPrivateKey.Name].Value ?
					UIStrings.DataGridViewCell_PrivateKey_HasPrivateKey : UIStrings.DataGridViewCell_PrivateKey_HasNotPrivateKey;
			}
		}

		#endregion
	}
}
