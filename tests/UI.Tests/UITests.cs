/*
 * Drives the UI library's WinForms dialogs, grids, licence checks and name lookups on real forms
 * and real user stores. The Certs fixture is made once for the test class and disposed after it.
 * It issues four RSA certificates under one throwaway CA that no store holds. It stores A, C and E
 * in My and B in AddressBook, and persists private keys for the three in My. Modal windows are
 * handled by WhenOpen and Answer, which start a WinForms timer before the blocking call and act
 * once the form or button appears. Parallel runs are disabled because the tests share stores,
 * registry values and open forms.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Windows.Forms;
using Microsoft.Win32;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using TORDALOR.Crypto;
using TORDALOR.UI.License;
using TORDALOR.UI.WinForms;
using TORDALOR.UI.WinForms.CertificateStore;
using TORDALOR.UI.WinForms.Controls;
using TORDALOR.UI.WinForms.Wizard;
using TORDALOR.Utility.Reflection;
using Xunit;
using UIStrings = TORDALOR.UI.WinForms.UIStrings;
using Picker = TORDALOR.UI.WinForms.CertificateStore.CertificateStore;
using X509Certificate2 = System.Security.Cryptography.X509Certificates.X509Certificate2;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace UI.Tests
{
    /// <summary>
    /// Certificates made for the tests and put in the current user's stores: A, C, E in My, B in AddressBook.
    /// Mono finds the key of a stored certificate in the key pair named by the hash of its tbsCertificate.
    /// </summary>
    public sealed class Certs : IDisposable
    {
        /// <summary>
        /// Random per run and put into every subject, so tests can filter the shared stores down to
        /// this run's certificates.
        /// </summary>
        public readonly string Token = Guid.NewGuid().ToString("N");
        public readonly X509Certificate2 A, B, C, E;
        /// <summary>
        /// Persisted key containers, kept so Dispose can delete them.
        /// </summary>
        readonly List<RSACryptoServiceProvider> keys = new List<RSACryptoServiceProvider>();
        static readonly SecureRandom Random = new SecureRandom();

        public Certs()
        {
            AsymmetricCipherKeyPair ca = NewKey();
            // All four share the CA key; B gets no stored key, while A, C and E do.
            A = Make("a", ca, true); B = Make("b", ca, false); C = Make("c", ca, true); E = Make("e", ca, true);
            Put(StoreName.My, true, A, C, E);
            Put(StoreName.AddressBook, true, B);
        }

        public void Dispose()
        {
            Put(StoreName.My, false, A, C, E);
            Put(StoreName.AddressBook, false, B);
            // PersistKeyInCsp is cleared before Clear, so the key containers are deleted rather
            // than left in the user's key store.
            foreach (var key in keys) { key.PersistKeyInCsp = false; key.Clear(); }
        }

        public string Name(string n) => "uitest-" + n + "-" + Token;

        static AsymmetricCipherKeyPair NewKey()
        {
            var g = new RsaKeyPairGenerator();
            g.Init(new KeyGenerationParameters(Random, 1024));
            return g.GenerateKeyPair();
        }

        X509Certificate2 Make(string n, AsymmetricCipherKeyPair ca, bool withKey)
        {
            AsymmetricCipherKeyPair key = NewKey();
            // Mono does not find the stored key of a certificate when a private part of that key
            // begins with a zero byte, so such a key is drawn again.
            while (withKey && LeadingZero(DotNetUtilities.ToRSAParameters((RsaPrivateCrtKeyParameters)key.Private)))
                key = NewKey();
            var gen = new X509V3CertificateGenerator();
            // A 62-bit random value plus one, so the serial lies in 1 to 2^62 and is always
            // positive and non-zero.
            gen.SetSerialNumber(new BigInteger(62, Random).Add(BigInteger.One));
            gen.SetIssuerDN(new X509Name("CN=uitest-ca-" + Token));
            gen.SetSubjectDN(new X509Name("CN=" + Name(n)));
            gen.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            // Current for 30 days, but the issuing CA certificate is never stored, so building a
            // chain for these certificates cannot succeed.
            gen.SetNotAfter(DateTime.UtcNow.AddDays(30));
            gen.SetPublicKey(key.Public);
            var cert = gen.Generate(new Asn1SignatureFactory("SHA256WITHRSA", ca.Private, Random));
            if (withKey)
            {
                // The container name is the SHA-256 of the TBS bytes as 64 upper-case hex digits
                // with the dashes removed.
                string name = BitConverter.ToString(SHA256.Create().ComputeHash(cert.GetTbsCertificate())).Replace("-", "");
                var csp = new RSACryptoServiceProvider(new CspParameters { KeyContainerName = name });
                csp.ImportParameters(DotNetUtilities.ToRSAParameters((RsaPrivateCrtKeyParameters)key.Private));
                // Set after the import, so the imported key stays in the named container and
                // outlives this object.
                csp.PersistKeyInCsp = true;
                keys.Add(csp);
            }
            return new X509Certificate2(cert.GetEncoded());
        }

        /// <summary>
        /// Checks the first byte of each private CRT component; any zero makes Make draw a new key.
        /// </summary>
        static bool LeadingZero(RSAParameters p) => new[] { p.D, p.P, p.Q, p.DP, p.DQ, p.InverseQ }.Any(x => x[0] == 0);

        static void Put(StoreName name, bool add, params X509Certificate2[] certs)
        {
            using (var store = new X509Store(name, StoreLocation.CurrentUser))
            {
                store.Open(OpenFlags.ReadWrite);
                foreach (var c in certs) { if (add) store.Add(c); else store.Remove(c); }
            }
        }
    }

    public class UITests : IClassFixture<Certs>
    {
        /// <summary>
        /// Registry key the licence code reads serials from, with one value per product.
        /// </summary>
        const string Licenses = @"HKEY_CURRENT_USER\SOFTWARE\LorviTec\Licenses";
        /// <summary>
        /// Has the shape of a five-group serial; the tests expect it to be reported as BadLicense.
        /// </summary>
        const string Malformed = "AAAAA-AAAAA-AAAAA-AAAAA-AAAAA";
        readonly Certs c;

        public UITests(Certs certs) { c = certs; }

        /// <summary>
        /// Searches all descendants and demands exactly one match, so a renamed or duplicated
        /// control fails the test.
        /// </summary>
        static T Find<T>(Control parent, string name) where T : Control => (T)parent.Controls.Find(name, true).Single();

        /// <summary>
        /// X509Certificate2.SerialNumber is upper-case hex, so the serial is lowered here for the
        /// picker's valid list.
        /// </summary>
        static X509IssuerSerial IssuerSerial(X509Certificate2 cert) =>
            new X509IssuerSerial { IssuerName = cert.Issuer, SerialNumber = cert.SerialNumber.ToLowerInvariant() };

        /// <summary>
        /// Keeps only this run's certificates and sorts their thumbprints, so other certificates in
        /// the user's stores and the grid's row order do not affect the asserts.
        /// </summary>
        string[] Mine(CertificatesGrid grid) => grid.Certificates.Cast<X509Certificate2>()
            .Where(x => x.Subject.Contains(c.Token)).Select(x => x.Thumbprint).OrderBy(x => x).ToArray();

        static string[] Thumbs(params X509Certificate2[] certs) => certs.Select(x => x.Thumbprint).OrderBy(x => x).ToArray();

        /// <summary>Sets the serial that LoadAndVerifyLicense reads for the product, runs the action, then removes it.</summary>
        static void WithSerial(Product product, string serial, Action action)
        {
            // The value name is the product's enum value as decimal text.
            string name = ((int)product).ToString();
            // With null nothing is written, so the action sees the product with no serial. The
            // finally block still deletes the value, and DeleteValue with false ignores a missing
            // one.
            if (serial != null) Registry.SetValue(Licenses, name, serial);
            try { action(); }
            finally
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\LorviTec\Licenses", true))
                    key?.DeleteValue(name, false);
            }
        }

        /// <summary>Runs inspect on the first open form of type T once a modal loop runs, then closes it.</summary>
        static void WhenOpen<T>(Action<T> inspect) where T : Form
        {
            // A WinForms timer ticks on the UI thread, inside the modal loop that ShowDialog runs,
            // so it has to be started before the blocking call. It polls every 50 ms and disposes
            // itself once the form is found.
            var timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                T form = Application.OpenForms.OfType<T>().FirstOrDefault();
                if (form == null) return;
                timer.Dispose();
                // Closing in finally ends the modal loop even when an assert in inspect throws, so
                // the test does not hang.
                try { inspect(form); } finally { form.Close(); }
            };
            timer.Start();
        }

        /// <summary>Clicks the button of the next message box that is captioned with this result.</summary>
        static void Answer(DialogResult result)
        {
            var timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                // Compares button text with the mnemonic ampersand removed, so "&Yes" matches
                // DialogResult.Yes. Only direct child buttons of open forms are searched, and the
                // first match is clicked.
                Button button = Application.OpenForms.Cast<Form>().SelectMany(f => f.Controls.OfType<Button>())
                    .FirstOrDefault(b => b.Text.Replace("&", "") == result.ToString());
                if (button == null) return;
                timer.Dispose();
                button.PerformClick();
            };
            timer.Start();
        }

        [Fact]
        public void LicenceCheckReadsTheSerialFromTheRegistry()
        {
            string code = MSIProductCodeAttribute.MSIProductCode(Product.TORDALORClient3);
            // The product's installer code is read from an attribute on its enum value.
            Assert.Equal("{4DF2EBC7-78FF-4537-AA76-B55605A63535}", code);
            // With the product not installed and no serial stored, the check gives NoLicense; with
            // the malformed serial it gives BadLicense.
            Assert.False(License.IsProductInstalled(code));
            Assert.Equal(LicenseState.NoLicense, new License().LoadAndVerifyLicense(Product.TORDALORClient3));
            WithSerial(Product.TORDALORClient3, Malformed, () =>
                Assert.Equal(LicenseState.BadLicense, new License().LoadAndVerifyLicense(Product.TORDALORClient3)));
        }

        [Theory]
        [InlineData(null, "LicenseStatusDisabled")]
        [InlineData(Malformed, "LicenseStatusError")]
        public void LicenceDialogShowsTheState(string serial, string state)
        {
            WithSerial(Product.TORDALORClientPFR, serial, () =>
            {
                using (var dlg = new LicenseDlg(Product.TORDALORClientPFR))
                {
                    // Closing on Shown lets ShowDialog return once the dialog has loaded, so its
                    // licence text can be read afterwards.
                    dlg.Shown += (s, e) => dlg.Close();
                    dlg.ShowDialog();
                    string text = Find<TextBox>(dlg, "tbLicenseInfo").Text;
                    // The expected state text is fetched from UIStrings by resource name, so the
                    // test does not hard-code the wording. The not-limited text appears only when
                    // a serial is stored.
                    Assert.StartsWith("Состояние: " + UIStrings.ResourceManager.GetString(state), text);
                    Assert.Equal(serial != null, text.Contains(UIStrings.NotLimited));
                }
            });
        }

        [Fact]
        public void LicenceListShowsEachProductsState()
        {
            string[][] rows = null;
            WithSerial(Product.TORDALORClientPFR, Malformed, () =>
            {
                // ShowBox blocks, so WhenOpen is armed first. It copies the product, limit and
                // state cells (columns 1 to 3) of every row before the box closes.
                WhenOpen<LicensesBox>(box => rows = Find<DataGridView>(box, "licenseDataGridView").Rows.Cast<DataGridViewRow>()
                    .Select(r => new[] { (string)r.Cells[1].Value, (string)r.Cells[2].Value, (string)r.Cells[3].Value }).ToArray());
                LicensesBox.ShowBox(null, Product.TORDALORClient3);
            });
            // Only the PFR product has the malformed serial; Client 3 has none and shows a dash
            // for its limit.
            Assert.Equal(new[]
            {
                new[] { "TORDALOR Клиент ПФР", UIStrings.NotLimited, UIStrings.LicenseStatusError },
                new[] { "TORDALOR Клиент 3", "-", UIStrings.NoSerialNumber },
            }, rows);
        }

        [Fact]
        public void AddNewLicenceButtonKeepsTheListOpen()
        {
            bool open = false;
            WhenOpen<LicensesBox>(box =>
            {
                // Armed inside the callback, the timer answers OK to the next window with such a
                // button that the add button brings up; afterwards the list must still be visible
                // with no dialog result.
                Answer(DialogResult.OK);
                Find<Button>(box, "addNewLicenseButton").PerformClick();
                open = box.Visible && box.DialogResult == DialogResult.None;
            });
            LicensesBox.ShowBox(null, Product.TORDALORClient3, true);
            Assert.True(open);
        }

        [Fact]
        public void PickerListsNarrowsAndSelects()
        {
            // Only A and B are listed as valid. C is passed as the last argument and must show in
            // neither grid, even once the valid-only filter is off.
            var valid = new List<X509IssuerSerial> { IssuerSerial(c.A), IssuerSerial(c.B) };
            using (var dlg = new Picker(Picker.StoreType.All, true, true, valid, new X509Certificate2Collection(c.C)))
            {
                dlg.Show();
                var my = Find<CertificatesGrid>(dlg, "certificatesGrid_My");
                Assert.Equal(Thumbs(c.A), Mine(my));
                Assert.Equal(Thumbs(c.B), Mine(Find<CertificatesGrid>(dlg, "certificatesGrid_AddressBook")));

                // Turning off the valid-only filter adds E, which is in My but not in the valid
                // list.
                Find<CheckBox>(dlg, "checkBox_ShowValidCertificates").Checked = false;
                Assert.Equal(Thumbs(c.A, c.E), Mine(my));

                // E is refused: a message, and the dialog stays open
                my.SelectRow(my.GetRowByCertificate(c.A));
                // Selecting E as well puts two rows in the selection when OK is pressed, and E is
                // the one refused.
                my.GetRowByCertificate(c.E).Selected = true;
                Answer(DialogResult.OK);
                Find<Button>(dlg, "button_OK").PerformClick();
                Assert.Equal(DialogResult.None, dlg.DialogResult);

                // Filtering by A's name leaves one certificate. The row count must equal the
                // certificate count, so filtering removes rows rather than hiding them.
                Find<TextBox>(dlg, "textBox_Filter").Text = c.Name("a");
                Assert.Equal(Thumbs(c.A), Mine(my));
                Assert.Equal(my.Certificates.Count, my.dataGridView.Rows.Count);

                my.SelectRow(my.GetRowByCertificate(c.A));
                Find<Button>(dlg, "button_OK").PerformClick();
                Assert.Equal(DialogResult.OK, dlg.DialogResult);
                // Once A alone is selected, OK closes the dialog and returns exactly A.
                Assert.Equal(Thumbs(c.A), Thumbs(dlg.SelectedCertificates.Cast<X509Certificate2>().ToArray()));
            }
        }

        [Fact]
        public void KeysCarrierListsTheCertificateAContainerHolds()
        {
            // Containers go to a per-run temp directory named by the token, which is set through
            // the environment variable before any container is made.
            string dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "uitest-csp-" + c.Token), name = c.Name("cont");
            Environment.SetEnvironmentVariable("CSP_CONTAINERS_DIR", dir);
            using (var prov = new CCryptProv())
            using (var key = new CCryptUserSigKey())
            {
                // Each call returns 0 on success. This builds a container holding a signature key
                // with A's certificate attached.
                Assert.Equal(0, prov.InitCreateKeySet(WinCryptEx.PROV_GOST_2001_DH, name, null, 0));
                Assert.Equal(0, key.Create(prov));
                Assert.Equal(0, key.SetCertificate(c.A.RawData));
            }
            try
            {
                using (var dlg = new KeysCarrier())
                {
                    dlg.Show();
                    var grid = Find<CertificatesGridWithContainer>(dlg, "certificatesGrid");
                    // The directory is fresh, so the dialog must list exactly one row: the
                    // container just made, with its certificate, subject name, container name and
                    // key type.
                    DataGridViewRow row = grid.dataGridView.Rows.Cast<DataGridViewRow>().Single();
                    Assert.Equal(c.A.Thumbprint, grid.GetCertificate(row).Thumbprint);
                    Assert.Equal(Helper.GetFioFromNameComponent(c.A.Subject), row.Cells["Column_Subject"].Value);
                    Assert.Equal(name, row.Cells["Column_Container"].Value);
                    Assert.Equal(WinCrypt.AT_SIGNATURE, row.Cells["Column_KeySpec"].Value);
                }
            }
            finally
            {
                // Runs even when the dialog asserts fail, deleting the container and then the temp
                // directory.
                Assert.Equal(0, CCryptProv.DeleteKeySet(WinCryptEx.PROV_GOST_2001_DH, name, null, 0));
                System.IO.Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void CertificateBoxFindsByThumbprint()
        {
            using (var form = new Form())
            {
                var box = new X509CertificateBox();
                form.Controls.Add(box);
                form.Show();
                // A is found in My, but its CA is in no store, so the status shows a chain-build
                // fault while the certificate and name are still filled in.
                box.Thumbprint = c.A.Thumbprint;
                Assert.Equal(c.A.Thumbprint, box.Certificate.Thumbprint);
                Assert.Equal(Helper.GetFioFromNameComponent(c.A.Subject), Find<TextBox>(box, "briefLegendTextBox").Text);
                Assert.Contains(string.Format(UIStrings.X509CertificateBox_Status, UIStrings.X509CertificateBox_StatusChainBuildFault), Find<Label>(box, "legendLabel").Text);

                // "00" matches no thumbprint, so the certificate is cleared and the status names
                // My as the store searched.
                box.Thumbprint = "00";
                Assert.Null(box.Certificate);
                Assert.Contains(string.Format(UIStrings.X509CertificateBox_StatusNotFound, "My"), Find<Label>(box, "legendLabel").Text);
            }
        }

        [Fact]
        public void GridWithContainerKeepsContainerColumns()
        {
            using (var form = new Form())
            {
                var grid = new CertificatesGridWithContainer();
                form.Controls.Add(grid);
                form.Show();
                // Each row carries its key type, container and provider. Sorting descending by
                // container puts cont-e first and moves A to row 1.
                grid.AddCertificate(c.A, WinCrypt.AT_SIGNATURE, "cont-a", "prov");
                grid.AddCertificate(c.E, WinCrypt.AT_KEYEXCHANGE, "cont-e", "prov");
                grid.Sort("Column_Container", System.ComponentModel.ListSortDirection.Descending);

                DataGridViewRow first = grid.dataGridView.Rows[0];
                Assert.Equal("cont-e", first.Cells["Column_Container"].Value);
                Assert.Equal(WinCrypt.AT_KEYEXCHANGE, first.Cells["Column_KeySpec"].Value);
                Assert.Equal(Helper.GetFioFromNameComponent(c.E.Subject), first.Cells["Column_Subject"].Value);
                Assert.Equal(1, grid.GetRowByCertificate(c.A).Index);
                // This grid refuses a whole collection set through Certificates; rows come only
                // from AddCertificate.
                Assert.Throws<NotSupportedException>(() => grid.Certificates = new X509Certificate2Collection(c.A));
            }
        }

        [Fact]
        public void StepIndicatorHighlightsOneStep()
        {
            // The step labels live in the indicator's first child. Highlighting step 2 and then
            // step 1 must leave only step 1 black and turn step 2 back to the gray ForeColor.
            var indicator = new WizardStepIndicator { ForeColor = Color.Gray };
            indicator.Add("Шаг 1");
            indicator.Add("Шаг 2");
            Label[] labels = indicator.Controls[0].Controls.OfType<Label>().ToArray();
            indicator.Highligth("Шаг 2");
            indicator.Highligth("Шаг 1");
            Assert.Equal(new[] { Color.Black, Color.Gray }, labels.Select(l => l.ForeColor));

            var panel = new Panel();
            var button = new Button();
            panel.Controls.Add(new Panel());
            panel.Controls[0].Controls.Add(button);
            // The button sits two levels down, so SetButtonsStyle has to reach nested containers.
            // UseVisualStyleBackColor then follows whether the user has visual styles on.
            VisualStylesRoutines.SetButtonsStyle(panel);
            Assert.Equal(System.Windows.Forms.VisualStyles.VisualStyleInformation.IsEnabledByUser, button.UseVisualStyleBackColor);
        }

        [Fact]
        public void GridDrawsHeaderImageDisabledCheckBoxAndLink()
        {
            using (var form = new Form { ClientSize = new Size(400, 120) })
            using (var red = new Bitmap(8, 8))
            {
                using (Graphics g = Graphics.FromImage(red)) g.Clear(Color.Red);
                var grid = new DataGridViewEx { Dock = DockStyle.Fill };
                // A solid red 8×8 header image, so the pixel at the centre of the header cell must
                // be pure red.
                var image = new DataGridViewImageColumn_WithHeaderImage { HeaderImage = red, HeaderText = "", Width = 40 };
                var check = new DataGridViewCheckBoxColumn { FlatStyle = FlatStyle.Flat, CellTemplate = new DataGridViewCheckBoxCellEx() };
                var plainLinks = new DataGridViewLinkColumnEx();
                grid.Columns.AddRange(image, check, new DataGridViewLinkColumn_ColorFix(), plainLinks);
                plainLinks.LinkColor = Color.Green;
                form.Controls.Add(grid);
                form.Show();
                // Row values: no image, a checked box, an empty link cell, and "off" in the plain
                // link column.
                grid.Rows.Add(null, true, null, "off");
                ((DataGridViewCheckBoxCellEx)grid.Rows[0].Cells[1]).Enabled = false;
                // a link cell painted before its value arrives is a link once it has one
                var link = (DataGridViewLinkCellEx)grid.Rows[0].Cells[2];
                // a link painted while disabled is drawn as a link again once enabled
                var disabled = (DataGridViewLinkCellEx)grid.Rows[0].Cells[3];
                disabled.LinkEnabled = false;
                using (var before = new Bitmap(grid.Width, grid.Height))
                    grid.DrawToBitmap(before, grid.ClientRectangle);
                // After the link is disabled and the grid painted once, the cell reports
                // NeverUnderline.
                Assert.Equal(LinkBehavior.NeverUnderline, disabled.LinkBehavior);
                link.Value = "link";
                // Giving the empty cell a value and enabling the other one again must restore the
                // link state: enabled, the column's green color and the column's behaviour.
                disabled.LinkEnabled = true;
                Assert.True(link.LinkEnabled);

                using (var shot = new Bitmap(grid.Width, grid.Height))
                {
                    grid.DrawToBitmap(shot, new Rectangle(Point.Empty, shot.Size));
                    // Row index -1 addresses the header row.
                    Rectangle header = grid.GetCellDisplayRectangle(0, -1, false);
                    Assert.Equal(Color.Red.ToArgb(), shot.GetPixel(header.X + header.Width / 2, header.Y + header.Height / 2).ToArgb());
                }
                Assert.Equal(Color.Green, disabled.LinkColor);
                Assert.Equal(plainLinks.LinkBehavior, disabled.LinkBehavior);
                grid.SetColumnVisible(0, false);
                // Once column 0 is hidden, column 1 is the first visible one.
                Assert.Equal(1, grid.GetFirstVisibleColumnIndex());
            }
        }

        [Fact]
        public void MessageBoxesAndResourceNames()
        {
            // Each Answer timer clicks inside the message box's modal loop: YesNo gives true for
            // Yes and OkCancel gives false for Cancel.
            Answer(DialogResult.Yes);
            Assert.True(TORDALOR.Utility.WinForms.MessageBox.YesNo(null, "?"));
            Answer(DialogResult.Cancel);
            Assert.False(TORDALOR.Utility.WinForms.MessageBox.OkCancel(null, "?"));

            // Products with resource strings get localised names, while NoProductCheck comes back
            // as its own field name.
            var names = FriendlyNameAttribute.EnumFriendlyNames<Product>().ToDictionary(p => p.Key, p => p.Value);
            Assert.Equal("TORDALOR Клиент Налоги", names[Product.TORDALORClientTax]);
            Assert.Equal("TORDALOR Крипто Клиент 2", names[Product.TORDALORCryptoClient2]);
            Assert.Equal("NoProductCheck", names[Product.NoProductCheck]);
            // The resource base name is given as text, with a type whose assembly supplies the
            // resources.
            Assert.Equal("Закрыть мастер?", new FriendlyNameAttribute("TORDALOR.UI.WinForms.Wizard.UIStrings", typeof(License), "QCloseWizard").FriendlyName);
            // an attribute without an id takes the string named by the type, or by Type_Property
            Assert.Equal("Выбор сертификата", FriendlyNameAttribute.TypeFriendlyName(typeof(CertificateSelection)));
            Assert.Equal("Есть закрытый ключ", FriendlyNameAttribute.PropFriendlyName(typeof(DataGridViewCell_PrivateKey), "HasPrivateKey"));
        }

        /// <summary>
        /// Having no id, this class looks up the string named CertificateSelection in UIStrings,
        /// and the property below looks up DataGridViewCell_PrivateKey_HasPrivateKey.
        /// </summary>
        [FriendlyName(typeof(UIStrings))]
        class CertificateSelection { }

        class DataGridViewCell_PrivateKey
        {
            [FriendlyName(typeof(UIStrings))]
            public bool HasPrivateKey { get; set; }
        }

        [Theory]
        [InlineData("", LicenseState.NoLicense)]
        [InlineData("B9KFAJNDAHWBF4A6V8JW2XN8C", LicenseState.NoLicense)]
        [InlineData(Malformed, LicenseState.BadLicense)]
        public void ParseAndVerifyLicenseWithoutAValidKey(string serial, LicenseState expected)
        {
            // The blank serial and the second serial are both expected to give NoLicense under
            // NoProductCheck; only the malformed serial gives BadLicense.
            Assert.Equal(expected, new License().ParseAndVerifyLicense(serial, Product.NoProductCheck));
        }

        [Fact]
        public void CryptoRoutinesComparisons()
        {
            // OIDs are compared by value against the picker's GOST public-key OID; A's RSA key OID
            // must not match.
            Assert.True(CryptoRoutines.CompareOids(new Oid("1.2.643.2.2.19"), Picker.GOST_PublicKeyOid));
            Assert.False(CryptoRoutines.CompareOids(c.A.PublicKey.Oid, Picker.GOST_PublicKeyOid));
            // A certificate rebuilt from the same raw bytes compares equal. E differs, and null
            // compares unequal rather than throwing.
            Assert.True(CryptoRoutines.CompareCertificates(c.A, new X509Certificate2(c.A.RawData)));
            Assert.False(CryptoRoutines.CompareCertificates(c.A, c.E));
            Assert.False(CryptoRoutines.CompareCertificates(c.A, null));
        }

        [Theory]
        [InlineData(null, true)]
        [InlineData("a", true)]
        [InlineData("e", false)]
        public void IssuerSerialMatch(string listed, bool suits)
        {
            // A null list means no restriction and suits any certificate. A list with A's entry
            // suits A. A list with A's issuer but E's serial does not.
            List<X509IssuerSerial> list = listed == null ? null : new List<X509IssuerSerial>();
            if (listed == "a") list.Add(IssuerSerial(c.A));
            if (listed == "e") list.Add(new X509IssuerSerial { IssuerName = c.A.Issuer, SerialNumber = c.E.SerialNumber });
            Assert.Equal(suits, CryptoRoutines.CertificateSuitsIssuerSerials(c.A, list));
        }
    }
}
