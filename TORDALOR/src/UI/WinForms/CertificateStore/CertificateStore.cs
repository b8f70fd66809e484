/*
 * Shows a modal picker over the current user's personal (My) and AddressBook certificate stores,
 * one tab and grid per store, and hands the chosen certificates back through SelectedCertificates.
 * The constructor stores the StoreType flags, the issuer-serial list and the exclusion list, then
 * fills each requested grid through the static LoadFromStore; a tab whose flag is absent is
 * removed. Every later reload goes through the instance LoadFromStore, which applies the
 * issuer-serial list only while the "show valid" box is checked. Importing from a file or a
 * carrier writes to a store, reloads the grids and selects the new row. The OK button and a
 * double-click both check the issuer serials and call UseCertificateIfNotActive before filling
 * SelectedCertificates and closing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Windows.Forms;
using TORDALOR.Crypto;

namespace TORDALOR.UI.WinForms.CertificateStore
{
    public partial class CertificateStore : Form
    {
        /// <summary>
        /// Flag values tested with bitwise AND throughout, so All (0x03 = Private | Public) passes
        /// both tests and keeps both tabs.
        /// </summary>
        public enum StoreType { Private = 0x01, Public = 0x02, All = 0x03 }

        public static Oid GOST_PublicKeyOid = new Oid(UIStrings.OidValue, UIStrings.OidFriendlyName);

        /// <summary>
        /// Kept so that reloads and file import know which stores this dialog may show; a
        /// certificate is routed to a store only if its flag is set here.
        /// </summary>
        private StoreType m_StoreType;
        private bool m_Multiselect;
        /// <summary>
        /// Passed to CryptoRoutines.CertificateSuitsIssuerSerials on the first load, in the OK and
        /// double-click checks, and in visibility checks; reloads with the "show valid" box
        /// unchecked pass null instead of this list.
        /// </summary>
        private List<X509IssuerSerial> m_UsingIssuerSerials;
        /// <summary>
        /// Certificates listed here are left out of every load and count as not visible; null means
        /// nothing is excluded.
        /// </summary>
        private X509Certificate2Collection m_ExceptCertificates;

        /// <summary>
        /// Assigned only by the constructor; later reloads give the grid a fresh collection without
        /// updating this field.
        /// </summary>
        private X509Certificate2Collection m_Certificates_My = new X509Certificate2Collection();
        private X509Certificate2Collection m_Certificates_AddressBook = new X509Certificate2Collection();
        /// <summary>
        /// The same instance lives for the whole dialog and is only cleared and refilled, never
        /// replaced.
        /// </summary>
        private X509Certificate2Collection m_SelectedCertificates = new X509Certificate2Collection();
        /// <summary>
        /// Hidden from the designer; filled by button_OK_Click and dataGridView_CellDoubleClick and
        /// read by the caller after the dialog returns OK.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public X509Certificate2Collection SelectedCertificates { get { return m_SelectedCertificates; } }

        /// <summary>
        /// The setter writes both grids so they stay in step; the getter reads the My grid only,
        /// and that grid exists even when its tab has been removed.
        /// </summary>
        [Browsable(true)]
        [EditorBrowsable(EditorBrowsableState.Always)]
        public bool ShowSerialNumber
        {
            get
            {
                return (certificatesGrid_My.ShowSerialNumber);
            }
            set
            {
                this.certificatesGrid_My.ShowSerialNumber = this.certificatesGrid_AddressBook.ShowSerialNumber = value;
            }
        }

        /// <summary>
        /// Same pattern as ShowSerialNumber: both grids written, the My grid read.
        /// </summary>
        [Browsable(true)]
        [EditorBrowsable(EditorBrowsableState.Always)]
        public bool ShowThumbprint
        {
            get
            {
                return (certificatesGrid_My.ShowThumbprint);
            }
            set
            {
                this.certificatesGrid_My.ShowThumbprint = this.certificatesGrid_AddressBook.ShowThumbprint = value;
            }
        }

        /// <summary>
        /// Delegates with Filter set to false, so dialogs built this way have no filter row.
        /// </summary>
        public CertificateStore(
            StoreType StoreType,
            bool Multiselect,
            List<X509IssuerSerial> UsingIssuerSerials,
            X509Certificate2Collection ExceptCertificates)
            : this(StoreType, Multiselect, false, UsingIssuerSerials, ExceptCertificates)
        { 
        }

        /// <summary>
        /// Filter decides whether the filter row is shown; UsingIssuerSerials and
        /// ExceptCertificates are kept for every later load and check.
        /// </summary>
        public CertificateStore(
            StoreType StoreType,
            bool Multiselect,
            bool Filter,
            List<X509IssuerSerial> UsingIssuerSerials,
            X509Certificate2Collection ExceptCertificates)
        {
            this.m_StoreType = StoreType;
            this.m_Multiselect = Multiselect;
            this.m_UsingIssuerSerials = UsingIssuerSerials;
            this.m_ExceptCertificates = ExceptCertificates;

            // Creates the grids, tabs and buttons, so it must run before any code below touches
            // them.
            InitializeComponent();
            
            // Without the filter row, the tab control moves up over the free space and grows by
            // the same amount, keeping its bottom edge; with a text box height of 20, Top 60
            // becomes 35 and Height 235 becomes 260.
            if (!Filter)
            {
                this.label_Filter.Visible = false;
                this.textBox_Filter.Visible = false;
                this.button_Filter.Visible = false;
                this.button_Filter_Clear.Visible = false;

                this.tabControl_Certificates.Top -= (this.textBox_Filter.Height + 5);
                this.tabControl_Certificates.Height += (this.textBox_Filter.Height + 5);
            }

            // Private requested: the My store is loaded with a private key required, and the
            // issuer-serial list is always applied here, matching the checkbox being checked at
            // start.
            if ((StoreType & StoreType.Private) == StoreType.Private)
            {
                this.certificatesGrid_My.MultiSelect = this.m_Multiselect;
                this.certificatesGrid_My.Certificates = this.m_Certificates_My = LoadFromStore(StoreName.My, true, m_UsingIssuerSerials, m_ExceptCertificates, null);
                this.certificatesGrid_My.Sort("Column_Subject", System.ComponentModel.ListSortDirection.Ascending);

                // The handlers are attached only to grids whose store was loaded; both grids share
                // the same handlers, which pick the grid from the selected tab.
                this.certificatesGrid_My.dataGridView.CellDoubleClick += new DataGridViewCellEventHandler(this.dataGridView_CellDoubleClick);
                this.certificatesGrid_My.dataGridView.SelectionChanged += new EventHandler(this.dataGridView_SelectionChanged);
            }
            else
            {
                // The grid stays alive after its tab page is removed; other methods detect this by
                // checking whether the grid's parent is still in the tab control.
                this.tabControl_Certificates.Controls.Remove(this.tabPage_My);
            }

            if ((StoreType & StoreType.Public) == StoreType.Public)
            {
                this.certificatesGrid_AddressBook.MultiSelect = this.m_Multiselect;
                this.certificatesGrid_AddressBook.Certificates = this.m_Certificates_AddressBook = LoadFromStore(StoreName.AddressBook, false, m_UsingIssuerSerials, m_ExceptCertificates, null);
                this.certificatesGrid_AddressBook.Sort("Column_Subject", System.ComponentModel.ListSortDirection.Ascending);

                this.certificatesGrid_AddressBook.dataGridView.CellDoubleClick += new DataGridViewCellEventHandler(this.dataGridView_CellDoubleClick);
                this.certificatesGrid_AddressBook.dataGridView.SelectionChanged += new EventHandler(this.dataGridView_SelectionChanged);
            }
            else
            {
                this.tabControl_Certificates.Controls.Remove(this.tabPage_AddressBook);
            }

            // The Selected event only fires on a change, so the button layout for the first
            // visible tab is set up by calling the handler directly.
            this.tabControl_Certificates_Selected(this, new TabControlEventArgs(this.tabControl_Certificates.SelectedTab, this.tabControl_Certificates.SelectedIndex, TabControlAction.Selecting));
       }

        /// <summary>
        /// Opens the CurrentUser store read-only and keeps a certificate only when it passes, in
        /// this order, the private-key test, the issuer-serial test, the exclusion list and the
        /// optional public-key OID test. Any exception is shown in a message box and whatever was
        /// collected before it is returned, so the result may be partial or empty but is never
        /// null.
        /// </summary>
        public static X509Certificate2Collection LoadFromStore(
            StoreName storeName, 
            bool PrivateKeyRequired, 
            List<X509IssuerSerial> UsingIssuerSerials,
            X509Certificate2Collection ExceptCertificates, 
            Oid PublicKeyOid)
        {
            X509Certificate2Collection x509Certificate2Collection = new X509Certificate2Collection();
            X509Store x509Store = null;
            try
            {
                x509Store = new X509Store(storeName, StoreLocation.CurrentUser);
                x509Store.Open(OpenFlags.ReadOnly);
                foreach (X509Certificate2 x509Certificate in x509Store.Certificates)
                {
                    // With PrivateKeyRequired false every certificate passes this test.
                    if (!PrivateKeyRequired || x509Certificate.HasPrivateKey)
                    {
                        if (CryptoRoutines.CertificateSuitsIssuerSerials(x509Certificate, UsingIssuerSerials))
                        {
                            if (ExceptCertificates == null || !ExceptCertificates.Contains(x509Certificate))
                            {
                                // A null PublicKeyOid skips the OID comparison, so every
                                // certificate that got this far is kept.
                                if (PublicKeyOid == null || CryptoRoutines.CompareOids(x509Certificate.PublicKey.Oid, PublicKeyOid))
                                {
                                    x509Certificate2Collection.Add(x509Certificate);
                                }
                            }
                        }
                    }
                }
                x509Store.Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    string.Format(UIStrings.CertificateStore_LoadFromStoreError, ex.Message),
                    UIStrings.Text_Error,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Hand
                );
            }
            // Covers the path where an exception left the store open; on success the store was
            // already closed inside the try.
            if (x509Store != null)
            {
                x509Store.Close();
            }
            return (x509Certificate2Collection);
        }

        /// <summary>
        /// ValidCertificates true applies the dialog's issuer-serial list and false passes null for
        /// it; the exclusion list is always applied and no OID filter is ever used.
        /// </summary>
        private X509Certificate2Collection LoadFromStore(StoreName storeName, bool PrivateKeyRequired, bool ValidCertificates)
        {
            if (ValidCertificates)
            {
                return LoadFromStore(storeName, PrivateKeyRequired, this.m_UsingIssuerSerials, this.m_ExceptCertificates, null);
            }
            else
            {
                return LoadFromStore(storeName, PrivateKeyRequired, null, this.m_ExceptCertificates, null);
            }
        }

        /// <summary>
        /// Only the grid on the visible tab counts, and the list holds only the rows chosen now.
        /// The first row that fails the issuer-serial check stops the loop without setting
        /// DialogResult, so the dialog stays open. Rows refused by UseCertificateIfNotActive are
        /// left out, and the dialog still closes with OK.
        /// </summary>
        private void button_OK_Click(object sender, EventArgs e)
        {
            // Any tab other than My, including when only the AddressBook tab exists, maps to the
            // AddressBook grid.
            CertificatesGrid Grid = (this.tabControl_Certificates.SelectedTab == this.tabPage_My) ? this.certificatesGrid_My : this.certificatesGrid_AddressBook;
            SelectedCertificates.Clear();

            foreach (DataGridViewRow row in Grid.SelectedRows)
            {
                X509Certificate2 Certificate = Grid.GetCertificate(row);
                if (!CryptoRoutines.CertificateSuitsIssuerSerials(Certificate, this.m_UsingIssuerSerials))
                {
                    MessageBox.Show(
                        string.Format(UIStrings.CertificateStore_CertificateInvalid, TORDALOR.Crypto.Helper.GetFioFromNameComponent(Certificate.Subject)),
                        UIStrings.Text_Error,
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Hand
                    );
                    // Certificates added before the failing row stay in SelectedCertificates.
                    return;
                }
                else if (CryptoRoutines.UseCertificateIfNotActive(Certificate))
                    SelectedCertificates.Add(Certificate);
            }

            // Setting DialogResult on a modal form closes it, and the caller then reads
            // SelectedCertificates.
            this.DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Routes the certificate by HasPrivateKey: with a key it goes to My, without one to
        /// AddressBook, and it is refused with a message if the dialog was not opened with the
        /// matching StoreType flag. After UseCertificateIfNotActive agrees, the target tab is
        /// selected, the certificate is written to the store, the requested grids are reloaded and
        /// the new row is selected when it is visible. Errors end in a message box and are not
        /// passed to the caller.
        /// </summary>
        private void AddCertificateToStoreFromFile(X509Certificate2 Certificate, string FileName) {
            X509Store x509Store = null;
            try {
                if (Certificate.HasPrivateKey && (this.m_StoreType & StoreType.Private) != StoreType.Private) {
                    MessageBox.Show(
                        string.Format(UIStrings.CertificateStore_CertificateFromFileNoStore, TORDALOR.Crypto.Helper.GetFioFromNameComponent(Certificate.Subject), FileName),
                        UIStrings.Text_Error,
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Hand
                    );
                    return;
                } else if (!Certificate.HasPrivateKey && (this.m_StoreType & StoreType.Public) != StoreType.Public) {
                    MessageBox.Show(
                        string.Format(UIStrings.CertificateStore_CertificateFromFileNoStore, TORDALOR.Crypto.Helper.GetFioFromNameComponent(Certificate.Subject), FileName),
                        UIStrings.Text_Error,
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Hand
                    );
                    return;
                }
                // Returns silently, with no store opened, when CryptoRoutines declines the
                // certificate.
                if (!CryptoRoutines.UseCertificateIfNotActive(Certificate))
                    return;

                CertificatesGrid TargetGrid = null;
                if (Certificate.HasPrivateKey) {
                    x509Store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
                    TargetGrid = this.certificatesGrid_My;
                } else {
                    x509Store = new X509Store(StoreName.AddressBook, StoreLocation.CurrentUser);
                    TargetGrid = this.certificatesGrid_AddressBook;
                }

                // The exception is caught by the general handler below and shown with the file
                // name, before the store is opened.
                if (!this.tabControl_Certificates.Controls.Contains(TargetGrid.Parent))
                    throw new Exception(UIStrings.CertificateStore_AddCertificateToStoreFromFile_TabPage_Error);
                this.tabControl_Certificates.SelectedTab = (TabPage)TargetGrid.Parent;

                x509Store.Open(OpenFlags.ReadWrite);
                x509Store.Add(Certificate);
                x509Store.Close();

                // Both requested grids are reloaded with the current checkbox state, not only the
                // target grid.
                if ((this.m_StoreType & StoreType.Private) == StoreType.Private) {
                    this.certificatesGrid_My.Certificates = this.LoadFromStore(StoreName.My, true, this.checkBox_ShowValidCertificates.Checked);
                    this.certificatesGrid_My.Sort();
                }
                if ((this.m_StoreType & StoreType.Public) == StoreType.Public) {
                    this.certificatesGrid_AddressBook.Certificates = this.LoadFromStore(StoreName.AddressBook, false, this.checkBox_ShowValidCertificates.Checked);
                    this.certificatesGrid_AddressBook.Sort();
                }

                // IsCertificateVisible repeats the reload filters, so a visible certificate with
                // no matching row means the grid and the store disagree.
                if (this.IsCertificateVisible(Certificate)) {
                    DataGridViewRow Row = TargetGrid.GetRowByCertificate(Certificate);
                    if (Row == null) {
                        MessageBox.Show(
                            string.Format(UIStrings.CertificateStore_StoreSynchronizationError),
                            UIStrings.Text_Error,
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Hand
                        );
                    } else {
                        TargetGrid.SelectRow(Row);
                        MessageBox.Show(
                            string.Format(UIStrings.CertificateStore_CertificateAdded, TORDALOR.Crypto.Helper.GetFioFromNameComponent(Certificate.Subject)),
                            UIStrings.Text_Success,
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Asterisk
                        );
                    }
                } else {
                    MessageBox.Show(
                        string.Format(UIStrings.CertificateStore_CertificateAddedButInvisible, TORDALOR.Crypto.Helper.GetFioFromNameComponent(Certificate.Subject)),
                        UIStrings.Text_Success,
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Asterisk
                    );
                }
            } catch (CryptographicException) {
                MessageBox.Show(
                    string.Format(UIStrings.CertificateStore_CertificateFromFileCryptographicError, FileName),
                    UIStrings.Text_Error,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Hand
                );
            } catch (Exception ex) {
                MessageBox.Show(
                    string.Format(UIStrings.CertificateStore_CertificateFromFileError, FileName, ex.Message),
                    UIStrings.Text_Error,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Hand
                );
            }
            // Only matters when an exception skipped the Close inside the try; on success the
            // store is already closed.
            if (x509Store != null)
                x509Store.Close();
        }

        /// <summary>
        /// Tries the chosen file first as a single certificate; if the X509Certificate2 constructor
        /// throws CryptographicException, the bytes are decoded as CMS signed data and each
        /// certificate carried in it is imported. AddCertificateToStoreFromFile catches its own
        /// errors, so the outer handlers mostly see failures of the CMS decode or the file read.
        /// </summary>
        private void button_LoadFromFile_Click(object sender, EventArgs e) {
            OpenFileDialog OpenFileDialog = new OpenFileDialog();
            OpenFileDialog.Title = UIStrings.OpenFileDialog_AddCertificate;
            OpenFileDialog.CheckFileExists = true;
            OpenFileDialog.CheckPathExists = true;
            OpenFileDialog.Multiselect = false;
            OpenFileDialog.Filter = UIStrings.CertificateStore_OpenFileDialog_Filter;
            if (OpenFileDialog.ShowDialog() == DialogResult.OK) {
                X509Certificate2 Certificate = null;
                try {
                    try {
                        Certificate = new X509Certificate2(OpenFileDialog.FileName);
                        this.AddCertificateToStoreFromFile(Certificate, OpenFileDialog.FileName);
                    } catch (CryptographicException) {
                        // может быть, не сертификат, а набор сертификатов?
                        byte[] Bytes = File.ReadAllBytes(OpenFileDialog.FileName);
                        // Decode replaces the content given to the constructor with what it parses
                        // from the same bytes.
                        ContentInfo ContentInfo = new ContentInfo(Bytes);
                        SignedCms SignedCms = new SignedCms(ContentInfo);
                        SignedCms.Decode(Bytes);

                        // Each certificate goes through the full routing and messages on its own,
                        // so a bundle of three gives three separate results.
                        foreach (X509Certificate2 _certificate in SignedCms.Certificates) {
                            this.AddCertificateToStoreFromFile(_certificate, OpenFileDialog.FileName);
                        }
                    }
                } catch (CryptographicException) {
                    MessageBox.Show(
                        string.Format(UIStrings.CertificateStore_CertificateFromFileCryptographicError, OpenFileDialog.FileName),
                        UIStrings.Text_Error,
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Hand
                    );
                } catch (Exception ex) {
                    MessageBox.Show(
                        string.Format(UIStrings.CertificateStore_CertificateFromFileError, OpenFileDialog.FileName, ex.Message),
                        UIStrings.Text_Error,
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Hand
                    );
                }
            }
        }

        /// <summary>
        /// Does nothing without a selected row; otherwise shows the last entry of SelectedRows in
        /// the Windows certificate dialog, owned by this form's window handle.
        /// </summary>
        private void button_Properties_Click(object sender, EventArgs e) {
            CertificatesGrid Grid = (this.tabControl_Certificates.SelectedTab == this.tabPage_My) ? this.certificatesGrid_My : this.certificatesGrid_AddressBook;
            if (Grid.SelectedRows.Count < 1) return;

            X509Certificate2 Certificate = Grid.GetCertificate(Grid.SelectedRows[Grid.SelectedRows.Count - 1]);
            X509Certificate2UI.DisplayCertificate(Certificate, this.Handle);
        }

        /// <summary>
        /// Runs the KeysCarrier dialog and, on OK, reloads the My grid and selects
        /// keysCarrier.AddedCertificate the same way file import does. A missing My tab raises an
        /// exception that this method does not catch.
        /// </summary>
        private void button_LoadFromCarrier_Click(object sender, EventArgs e) {
            KeysCarrier keysCarrier = new KeysCarrier();
            if (keysCarrier.ShowDialog() == DialogResult.OK)
            {
                if (!this.tabControl_Certificates.Controls.Contains(this.certificatesGrid_My.Parent))
                    throw new Exception(UIStrings.CertificateStore_button_LoadFromCarrier_Click_TabPage_Error);

                this.tabControl_Certificates.SelectedTab = (TabPage)this.certificatesGrid_My.Parent;

                // The reload is skipped when Private was not requested, but the visibility check
                // and the messages below still run.
                if ((this.m_StoreType & StoreType.Private) == StoreType.Private)
                {
                    this.certificatesGrid_My.Certificates = this.LoadFromStore(StoreName.My, true, this.checkBox_ShowValidCertificates.Checked);
                    this.certificatesGrid_My.Sort();
                }

                if (this.IsCertificateVisible(keysCarrier.AddedCertificate))
                {
                    DataGridViewRow Row = this.certificatesGrid_My.GetRowByCertificate(keysCarrier.AddedCertificate);
                    if (Row == null)
                    {
                        MessageBox.Show(
                            string.Format(UIStrings.CertificateStore_StoreSynchronizationError),
                            UIStrings.Text_Error,
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Hand
                        );
                    }
                    else
                    {
                        this.certificatesGrid_My.SelectRow(Row);
                        MessageBox.Show(
                            string.Format(UIStrings.CertificateStore_CertificateAdded, TORDALOR.Crypto.Helper.GetFioFromNameComponent(keysCarrier.AddedCertificate.Subject)),
                            UIStrings.Text_Success,
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Asterisk
                        );
                    }
                }
                else
                {
                    MessageBox.Show(
                        string.Format(UIStrings.CertificateStore_CertificateAddedButInvisible, TORDALOR.Crypto.Helper.GetFioFromNameComponent(keysCarrier.AddedCertificate.Subject)),
                        UIStrings.Text_Success,
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Asterisk
                    );
                }
            }
        }

        /// <summary>
        /// Moves the buttons along the bottom row to suit the tab: from designer values, the My tab
        /// puts the carrier button at Left 5 and Properties at 5 + 220 + 5 = 230, the AddressBook
        /// tab puts Properties at 5 + 150 + 5 = 160, and any other tab hides both import buttons
        /// and moves Properties to Left 5.
        /// </summary>
        private void tabControl_Certificates_Selected(object sender, TabControlEventArgs e) {
            if (e.TabPage == this.tabPage_My) {
                this.button_LoadFromFile.Visible = false;

                this.button_LoadFromCarrier.Left = this.button_LoadFromFile.Left;
                this.button_LoadFromCarrier.Visible = true;

                this.button_Properties.Left = this.button_LoadFromCarrier.Left + this.button_LoadFromCarrier.Width + 5;
            } else if(e.TabPage == this.tabPage_AddressBook) {
                this.button_LoadFromFile.Visible = true;

                this.button_LoadFromCarrier.Visible = false;

                this.button_Properties.Left = this.button_LoadFromFile.Left + this.button_LoadFromFile.Width + 5;
            } else {
                this.button_LoadFromFile.Visible = false;

                this.button_LoadFromCarrier.Visible = false;

                this.button_Properties.Left = this.button_LoadFromFile.Left;
            }
            // The selection handler ignores its arguments, which is why it is called with nulls to
            // refresh the Properties button for the new tab.
            dataGridView_SelectionChanged(null, null);
        }

        /// <summary>
        /// Row index -1 is the column header, which is ignored. The clicked row is read from the
        /// sender grid, while the CertificatesGrid wrapper comes from the selected tab. After the
        /// same two checks as OK, SelectedCertificates holds only this one certificate, whatever
        /// the Multiselect setting, and the dialog closes.
        /// </summary>
        private void dataGridView_CellDoubleClick(object sender, DataGridViewCellEventArgs e) {
            if (e.RowIndex < 0) return;

            DataGridView Grid = sender as DataGridView;
            if (Grid == null)
                throw new Exception(UIStrings.CertificateStore_dataGridView_CellDoubleClick_Sender_Error);

            CertificatesGrid CertificatesGrid = (this.tabControl_Certificates.SelectedTab == this.tabPage_My) ? this.certificatesGrid_My : this.certificatesGrid_AddressBook;

            X509Certificate2 Certificate = CertificatesGrid.GetCertificate(Grid.Rows[e.RowIndex]);
            if (!CryptoRoutines.CertificateSuitsIssuerSerials(Certificate, this.m_UsingIssuerSerials)) {
                MessageBox.Show(
                    string.Format(UIStrings.CertificateStore_CertificateInvalid, TORDALOR.Crypto.Helper.GetFioFromNameComponent(Certificate.Subject)),
                    UIStrings.Text_Error,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Hand
                );
                return;
            }
            if (!CryptoRoutines.UseCertificateIfNotActive(Certificate))
                return;

            this.SelectedCertificates.Clear();
            this.SelectedCertificates.Add(Certificate);
            this.DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Reloads each requested grid; checked applies the issuer-serial list and unchecked drops
        /// it, while the exclusion list stays in force either way.
        /// </summary>
        private void checkBox_ShowValidCertificates_CheckedChanged(object sender, EventArgs e) {
            if ((this.m_StoreType & StoreType.Private) == StoreType.Private) {
                this.certificatesGrid_My.Certificates = this.LoadFromStore(StoreName.My, true, this.checkBox_ShowValidCertificates.Checked);
                this.certificatesGrid_My.Sort();
            }
            if ((this.m_StoreType & StoreType.Public) == StoreType.Public) {
                this.certificatesGrid_AddressBook.Certificates = this.LoadFromStore(StoreName.AddressBook, false, this.checkBox_ShowValidCertificates.Checked);
                this.certificatesGrid_AddressBook.Sort();
            }
        }

        /// <summary>
        /// Repeats the filters of the instance LoadFromStore for a single certificate: excluded
        /// certificates are never visible, and while the box is checked the certificate must also
        /// pass the issuer-serial test. The private-key test is not repeated here.
        /// </summary>
        private bool IsCertificateVisible(X509Certificate2 Certificate) {
            if (this.m_ExceptCertificates == null || !this.m_ExceptCertificates.Contains(Certificate)) {
                if (this.checkBox_ShowValidCertificates.Checked) {
                    if (CryptoRoutines.CertificateSuitsIssuerSerials(Certificate, this.m_UsingIssuerSerials)) {
                        return true;
                    }
                } else {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Properties is enabled only while the grid on the selected tab has at least one selected
        /// row.
        /// </summary>
        private void dataGridView_SelectionChanged(object sender, EventArgs e) {
            CertificatesGrid Grid = (this.tabControl_Certificates.SelectedTab == this.tabPage_My) ? this.certificatesGrid_My : this.certificatesGrid_AddressBook;
            if (Grid.SelectedRows.Count > 0) {
                this.button_Properties.Enabled = true;
            } else {
                this.button_Properties.Enabled = false;
            }
        }

        /// <summary>
        /// While the filter box has focus, the accept button is button_Filter, so pressing Enter is
        /// no longer routed to button_OK.
        /// </summary>
        private void textBox_Filter_Enter(object sender, EventArgs e) {
            this.AcceptButton = this.button_Filter;
        }

        private void textBox_Filter_Leave(object sender, EventArgs e) {
            this.AcceptButton = this.button_OK;
        }

        /// <summary>
        /// Both grids get the filter on every keystroke, so switching tabs shows the same filter.
        /// </summary>
        private void textBox_Filter_TextChanged(object sender, EventArgs e) {
            this.certificatesGrid_My.Filter = this.textBox_Filter.Text;
            this.certificatesGrid_AddressBook.Filter = this.textBox_Filter.Text;
        }

        /// <summary>
        /// Applies the current text again, returns focus to the box and selects its text for the
        /// next entry.
        /// </summary>
        private void button_Filter_Click(object sender, EventArgs e) {
            this.textBox_Filter_TextChanged(null, null);
            this.textBox_Filter.Focus();
            this.textBox_Filter.SelectAll();
        }

        /// <summary>
        /// Setting Text raises TextChanged only when the text actually changes; the call after it
        /// applies the empty filter either way and puts focus back in the box.
        /// </summary>
        private void button_Filter_Clear_Click(object sender, EventArgs e) {
            this.textBox_Filter.Text = "";
            this.button_Filter_Click(null, null);
        }
    }
}
