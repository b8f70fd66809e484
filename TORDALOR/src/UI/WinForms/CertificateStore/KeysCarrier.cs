/*
 * Implements a dialog that finds certificates stored on the CSP's key containers and installs one
 * into the current user's personal store. The constructor enumerates container names through a
 * verify context. It then opens each container and adds a grid row for every key that has a
 * certificate. The Add button writes the row's container, provider and key spec onto the
 * certificate, so the stored copy keeps its link to the private key.
 */
using System;
using System.Drawing;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using TORDALOR.Crypto;

namespace TORDALOR.UI.WinForms.CertificateStore
{
    /// <summary>
    /// Lists the certificates held in the key containers of the CSP and adds the chosen one, linked
    /// to its container, to the current user's personal store.
    /// </summary>
    public class KeysCarrier : Form
    {
        /// <summary>
        /// CryptGetProvParam values: CRYPT_FIRST restarts the enumeration and CRYPT_NEXT continues
        /// it.
        /// </summary>
        private const uint PP_ENUMCONTAINERS = 2;
        private const uint CRYPT_FIRST = 1;
        private const uint CRYPT_NEXT = 2;

        /// <summary>
        /// The certificate as found in the store after a successful add; null otherwise.
        /// </summary>
        public X509Certificate2 AddedCertificate { get; private set; }

        public KeysCarrier()
        {
            InitializeComponent();
            // Load errors are shown instead of thrown, so the form still opens with whatever rows
            // were added before the failure.
            try
            {
                LoadFromContainers();
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format(UIStrings.KeysCarrier_LoadError, ex.Message), UIStrings.Text_Error, MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        private void LoadFromContainers()
        {
            using (CCryptProv Provider = new CCryptProv())
            {
                // A verify context needs no container and is enough to enumerate container names.
                // The provider name is read so each container is later opened in this same
                // provider.
                Crypto.Utility.ThrowIfFailed(Provider.InitVerifyContext(WinCryptEx.PROV_GOST_2001_DH, null, 0));
                string ProviderName, Container;
                Crypto.Utility.ThrowIfFailed(Provider.GetName(out ProviderName));
                // A nonzero result means no containers or an error. Either way the grid stays
                // empty. The do-while then handles the first name before asking for the next one.
                if (Provider.GetParamLPSTR(PP_ENUMCONTAINERS, out Container, CRYPT_FIRST) != 0) return;
                do
                {
                    AddContainerCertificates(Container, ProviderName);
                }
                while (Provider.GetParamLPSTR(PP_ENUMCONTAINERS, out Container, CRYPT_NEXT) == 0);
            }
        }

        /// <summary>
        /// Opens the container once; a missing key, or a key without a certificate, adds no row.
        /// </summary>
        private void AddContainerCertificates(string Container, string ProviderName)
        {
            using (CCryptProv Provider = new CCryptProv())
            {
                // A container that cannot be opened is skipped, and the enumeration continues.
                if (WinError.FAILED(Provider.Initialize(WinCryptEx.PROV_GOST_2001_DH, Container, ProviderName, 0)))
                    return;
                // Both key pairs are tried, so one container can give up to two rows.
                foreach (uint KeySpec in new[] { WinCrypt.AT_KEYEXCHANGE, WinCrypt.AT_SIGNATURE })
                {
                    using (CCryptUserKey UserKey = new CCryptUserKey())
                    {
                        byte[] RawData;
                        // GetCertificate runs only after the key opened, and failing either step
                        // skips this key spec only.
                        if (WinError.FAILED(UserKey.Initialize(Provider, KeySpec)) || WinError.FAILED(UserKey.GetCertificate(out RawData)))
                            continue;
                        this.certificatesGrid.AddCertificate(new X509Certificate2(RawData), KeySpec, Container, ProviderName);
                    }
                }
            }
        }

        /// <summary>
        /// The container link is set on the certificate before it goes to the store, which keeps
        /// the link.
        /// </summary>
        private void button_Add_Click(object sender, EventArgs e)
        {
            // The grid has MultiSelect off, so only the first selected row matters.
            if (this.certificatesGrid.SelectedRows.Count < 1) return;
            DataGridViewRow Row = this.certificatesGrid.SelectedRows[0];
            X509Certificate2 Certificate = this.certificatesGrid.GetCertificate(Row);
            string Name = Helper.GetFioFromNameComponent(Certificate.Subject);
            if (MessageBox.Show(string.Format(UIStrings.KeysCarrier_ConfirmAdd, Name), this.Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                return;

            try
            {
                CRYPT_KEY_PROV_INFO KeyProvInfo = new CRYPT_KEY_PROV_INFO();
                // The cell values were written by AddCertificate. The key spec cell must hold a
                // boxed uint, or the cast throws.
                KeyProvInfo.pwszContainerName = (string)Row.Cells["Column_Container"].Value;
                KeyProvInfo.pwszProvName = (string)Row.Cells["Column_Provider"].Value;
                KeyProvInfo.dwProvType = WinCryptEx.PROV_GOST_2001_DH;
                KeyProvInfo.dwKeySpec = (uint)Row.Cells["Column_KeySpec"].Value;
                // Sets the provider-info property on the certificate before the store copy is
                // made, so the copy carries the private key link.
                Key.SetCRYPT_KEY_PROV_INFO(Certificate, KeyProvInfo);

                X509Store Store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
                Store.Open(OpenFlags.ReadWrite);
                Store.Add(Certificate);
                Store.Close();
                // Re-reads the certificate by thumbprint so AddedCertificate is the store's copy
                // and not the in-memory object.
                this.AddedCertificate = CertificateHelper.FindInStore(Certificate.Thumbprint, "My", StoreLocation.CurrentUser, OpenFlags.ReadOnly);
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format(UIStrings.KeysCarrier_AddError, Name, ex.Message), UIStrings.Text_Error, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                // Returning here leaves DialogResult unset, so the dialog stays open for another
                // try.
                return;
            }
            MessageBox.Show(string.Format(UIStrings.KeysCarrier_AddOK, Name), UIStrings.Text_Success, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            // Setting DialogResult closes the modal dialog with OK.
            this.DialogResult = DialogResult.OK;
        }

        private void InitializeComponent()
        {
            this.certificatesGrid = new CertificatesGridWithContainer();
            this.button_Add = new Button();
            this.button_Close = new Button();
            this.SuspendLayout();
            // 
            // certificatesGrid
            // 
            this.certificatesGrid.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.certificatesGrid.Location = new Point(5, 5);
            this.certificatesGrid.MultiSelect = false;
            this.certificatesGrid.Name = "certificatesGrid";
            this.certificatesGrid.Size = new Size(700, 290);
            this.certificatesGrid.TabIndex = 0;
            // 
            // button_Add
            // 
            this.button_Add.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.button_Add.Location = new Point(500, 305);
            this.button_Add.Name = "button_Add";
            this.button_Add.Size = new Size(100, 23);
            this.button_Add.TabIndex = 1;
            this.button_Add.Text = UIStrings.Text_Install;
            this.button_Add.Click += new EventHandler(this.button_Add_Click);
            // 
            // button_Close
            // 
            this.button_Close.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.button_Close.DialogResult = DialogResult.Cancel;
            this.button_Close.Location = new Point(605, 305);
            this.button_Close.Name = "button_Close";
            this.button_Close.Size = new Size(100, 23);
            this.button_Close.TabIndex = 2;
            this.button_Close.Text = UIStrings.Close;
            // 
            // KeysCarrier
            // 
            this.AcceptButton = this.button_Add;
            this.CancelButton = this.button_Close;
            this.ClientSize = new Size(712, 336);
            this.Controls.Add(this.certificatesGrid);
            this.Controls.Add(this.button_Add);
            this.Controls.Add(this.button_Close);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "KeysCarrier";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = UIStrings.KeysCarrier_Text;
            this.ResumeLayout(false);
        }

        private CertificatesGridWithContainer certificatesGrid;
        private Button button_Add;
        private Button button_Close;
    }
}
