using System;
using System.Drawing;
using System.Windows.Forms;

namespace TORDALOR.UI.WinForms.CertificateStore
{
    public partial class CertificateStore
        : Form
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.button_LoadFromCarrier = new Button();
            this.button_Properties = new Button();
            this.button_LoadFromFile = new Button();
            this.tabControl_Certificates = new TabControl();
            this.tabPage_My = new TabPage();
            this.tabPage_AddressBook = new TabPage();
            this.button_OK = new Button();
            this.button_Close = new Button();
            this.checkBox_ShowValidCertificates = new CheckBox();
            this.certificatesGrid_My = new CertificatesGrid();
            this.certificatesGrid_AddressBook = new CertificatesGrid();
            this.label_Filter = new Label();
            this.textBox_Filter = new TextBox();
            this.button_Filter = new Button();
            this.button_Filter_Clear = new Button();
            this.tabControl_Certificates.SuspendLayout();
            this.tabPage_My.SuspendLayout();
            this.tabPage_AddressBook.SuspendLayout();
            this.SuspendLayout();
            // 
            // button_LoadFromCarrier
            // 
            this.button_LoadFromCarrier.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
            this.button_LoadFromCarrier.Location = new Point(160, 300);
            this.button_LoadFromCarrier.Name = "button_LoadFromCarrier";
            this.button_LoadFromCarrier.Size = new Size(220, 23);
            this.button_LoadFromCarrier.TabIndex = 7;
            this.button_LoadFromCarrier.Text = UIStrings.button_LoadFromCarrier_Text;
            this.button_LoadFromCarrier.UseVisualStyleBackColor = true;
            this.button_LoadFromCarrier.Visible = false;
            this.button_LoadFromCarrier.Click += new EventHandler(this.button_LoadFromCarrier_Click);
            // 
            // button_Properties
            // 
            this.button_Properties.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
            this.button_Properties.Location = new Point(385, 300);
            this.button_Properties.Name = "button_Properties";
            this.button_Properties.Size = new Size(100, 23);
            this.button_Properties.TabIndex = 8;
            this.button_Properties.Text = UIStrings.Text_Certificate_Properties;
            this.button_Properties.UseVisualStyleBackColor = true;
            this.button_Properties.Click += new EventHandler(this.button_Properties_Click);
            // 
            // button_LoadFromFile
            // 
            this.button_LoadFromFile.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
            this.button_LoadFromFile.Location = new Point(5, 300);
            this.button_LoadFromFile.Name = "button_LoadFromFile";
            this.button_LoadFromFile.Size = new Size(150, 23);
            this.button_LoadFromFile.TabIndex = 6;
            this.button_LoadFromFile.Text = UIStrings.button_LoadFromFile_Text;
            this.button_LoadFromFile.UseVisualStyleBackColor = true;
            this.button_LoadFromFile.Visible = false;
            this.button_LoadFromFile.Click += new EventHandler(this.button_LoadFromFile_Click);
            // 
            // tabControl_Certificates
            // 
            this.tabControl_Certificates.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom)
                        | AnchorStyles.Left)
                        | AnchorStyles.Right)));
            this.tabControl_Certificates.Controls.Add(this.tabPage_My);
            this.tabControl_Certificates.Controls.Add(this.tabPage_AddressBook);
            this.tabControl_Certificates.Location = new Point(5, 60);
            this.tabControl_Certificates.Name = "tabControl_Certificates";
            this.tabControl_Certificates.SelectedIndex = 0;
            this.tabControl_Certificates.Size = new Size(700, 235);
            this.tabControl_Certificates.TabIndex = 5;
            this.tabControl_Certificates.Selected += new TabControlEventHandler(this.tabControl_Certificates_Selected);
            // 
            // tabPage_My
            // 
            this.tabPage_My.Controls.Add(this.certificatesGrid_My);
            this.tabPage_My.Location = new Point(4, 22);
            this.tabPage_My.Name = "tabPage_My";
            this.tabPage_My.Padding = new Padding(3);
            this.tabPage_My.Size = new Size(692, 209);
            this.tabPage_My.TabIndex = 0;
            this.tabPage_My.Text = UIStrings.tabPage_My_Text;
            this.tabPage_My.ToolTipText = UIStrings.tabPage_My_ToolTipText;
            this.tabPage_My.UseVisualStyleBackColor = true;
            // 
            // tabPage_AddressBook
            // 
            this.tabPage_AddressBook.Controls.Add(this.certificatesGrid_AddressBook);
            this.tabPage_AddressBook.Location = new Point(4, 22);
            this.tabPage_AddressBook.Name = "tabPage_AddressBook";
            this.tabPage_AddressBook.Padding = new Padding(3);
            this.tabPage_AddressBook.Size = new Size(692, 209);
            this.tabPage_AddressBook.TabIndex = 1;
            this.tabPage_AddressBook.Text = UIStrings.tabPage_AddressBook_Text;
            this.tabPage_AddressBook.ToolTipText = UIStrings.tabPage_AddressBook_ToolTipText;
            this.tabPage_AddressBook.UseVisualStyleBackColor = true;
            // 
            // button_OK
            // 
            this.button_OK.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this.button_OK.Location = new Point(500, 335);
            this.button_OK.Name = "button_OK";
            this.button_OK.Size = new Size(100, 23);
            this.button_OK.TabIndex = 9;
            this.button_OK.Text = UIStrings.Text_Choose;
            this.button_OK.UseVisualStyleBackColor = true;
            this.button_OK.Click += new EventHandler(this.button_OK_Click);
            // 
            // button_Close
            // 
            this.button_Close.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this.button_Close.DialogResult = DialogResult.Cancel;
            this.button_Close.Location = new Point(605, 335);
            this.button_Close.Name = "button_Close";
            this.button_Close.Size = new Size(100, 23);
            this.button_Close.TabIndex = 10;
            this.button_Close.Text = UIStrings.Close;
            this.button_Close.UseVisualStyleBackColor = true;
            // 
            // checkBox_ShowValidCertificates
            // 
            this.checkBox_ShowValidCertificates.Checked = true;
            this.checkBox_ShowValidCertificates.CheckState = CheckState.Checked;
            this.checkBox_ShowValidCertificates.Location = new Point(5, 5);
            this.checkBox_ShowValidCertificates.Name = "checkBox_ShowValidCertificates";
            this.checkBox_ShowValidCertificates.Size = new Size(300, 20);
            this.checkBox_ShowValidCertificates.TabIndex = 0;
            this.checkBox_ShowValidCertificates.Text = UIStrings.checkBox_ShowValidCertificates_Text;
            this.checkBox_ShowValidCertificates.UseVisualStyleBackColor = true;
            this.checkBox_ShowValidCertificates.CheckedChanged += new EventHandler(this.checkBox_ShowValidCertificates_CheckedChanged);
            // label_Filter
            // 
            this.label_Filter.Anchor = AnchorStyles.Top | AnchorStyles.Left;
            this.label_Filter.Location = new Point(5, 30);
            this.label_Filter.Name = "label_Filter";
            this.label_Filter.Size = new Size(55, 20);
            this.label_Filter.TabIndex = 1;
            this.label_Filter.Text = "Фильтр:";
            this.label_Filter.TextAlign = ContentAlignment.MiddleRight;
            // textBox_Filter
            // 
            this.textBox_Filter.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.textBox_Filter.Location = new Point(60, 30);
            this.textBox_Filter.Name = "textBox_Filter";
            this.textBox_Filter.Size = new Size(565, 20);
            this.textBox_Filter.TabIndex = 2;
            this.textBox_Filter.Enter += new System.EventHandler(this.textBox_Filter_Enter);
            this.textBox_Filter.Leave += new System.EventHandler(this.textBox_Filter_Leave);
            this.textBox_Filter.TextChanged += new System.EventHandler(this.textBox_Filter_TextChanged);
            // button_Filter
            // 
            this.button_Filter.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.button_Filter.Image = UIImages.filter_02;
            this.button_Filter.Location = new Point(660, 30);
            this.button_Filter.Name = "button_Filter";
            this.button_Filter.Size = new Size(20, 20);
            this.button_Filter.TabIndex = 3;
            this.button_Filter.UseVisualStyleBackColor = true;
            this.button_Filter.Visible = false;
            this.button_Filter.Click += new System.EventHandler(this.button_Filter_Click);
            // button_Filter_Clear
            // 
            this.button_Filter_Clear.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.button_Filter_Clear.Location = new Point(630, 30);
            this.button_Filter_Clear.Name = "button_Filter_Clear";
            this.button_Filter_Clear.Size = new Size(75, 20);
            this.button_Filter_Clear.TabIndex = 4;
            this.button_Filter_Clear.Text = "Сбросить";
            this.button_Filter_Clear.UseVisualStyleBackColor = true;
            this.button_Filter_Clear.Click += new System.EventHandler(this.button_Filter_Clear_Click);
            // 
            // certificatesGrid_My
            // 
            this.certificatesGrid_My.DataGridView_BackgroundColor = SystemColors.Window;
            this.certificatesGrid_My.DataGridView_DefaultCellStyle_BackColor = SystemColors.Window;
            this.certificatesGrid_My.Dock = DockStyle.Fill;
            this.certificatesGrid_My.Location = new Point(3, 3);
            this.certificatesGrid_My.MultiSelect = true;
            this.certificatesGrid_My.Name = "certificatesGrid_My";
            this.certificatesGrid_My.ScrollBars = ScrollBars.Both;
            this.certificatesGrid_My.Size = new Size(686, 203);
            this.certificatesGrid_My.TabIndex = 0;
            // 
            // certificatesGrid_AddressBook
            // 
            this.certificatesGrid_AddressBook.DataGridView_BackgroundColor = SystemColors.Window;
            this.certificatesGrid_AddressBook.DataGridView_DefaultCellStyle_BackColor = SystemColors.Window;
            this.certificatesGrid_AddressBook.Dock = DockStyle.Fill;
            this.certificatesGrid_AddressBook.Location = new Point(3, 3);
            this.certificatesGrid_AddressBook.MultiSelect = true;
            this.certificatesGrid_AddressBook.Name = "certificatesGrid_AddressBook";
            this.certificatesGrid_AddressBook.ScrollBars = ScrollBars.Both;
            this.certificatesGrid_AddressBook.Size = new Size(686, 203);
            this.certificatesGrid_AddressBook.TabIndex = 0;
            // 
            // CertificateStore
            // 
            this.AcceptButton = this.button_OK;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.button_Close;
            this.ClientSize = new Size(712, 366);
            this.Controls.Add(this.button_Filter_Clear);
            this.Controls.Add(this.button_Filter);
            this.Controls.Add(this.textBox_Filter);
            this.Controls.Add(this.label_Filter);
            this.Controls.Add(this.checkBox_ShowValidCertificates);
            this.Controls.Add(this.button_OK);
            this.Controls.Add(this.button_Close);
            this.Controls.Add(this.button_LoadFromCarrier);
            this.Controls.Add(this.button_Properties);
            this.Controls.Add(this.button_LoadFromFile);
            this.Controls.Add(this.tabControl_Certificates);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(500, 350);
            this.Name = "CertificateStore";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = SizeGripStyle.Hide;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Сертификаты";
            this.tabControl_Certificates.ResumeLayout(false);
            this.tabPage_My.ResumeLayout(false);
            this.tabPage_AddressBook.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private Button button_LoadFromCarrier;
        private Button button_Properties;
        private Button button_LoadFromFile;
        private TabControl tabControl_Certificates;
        private TabPage tabPage_My;
        private CertificatesGrid certificatesGrid_My;
        private TabPage tabPage_AddressBook;
        private CertificatesGrid certificatesGrid_AddressBook;
        private Button button_OK;
        private Button button_Close;
        private CheckBox checkBox_ShowValidCertificates;
        private Label label_Filter;
        private TextBox textBox_Filter;
        private Button button_Filter;
        private Button button_Filter_Clear;
    }
}
