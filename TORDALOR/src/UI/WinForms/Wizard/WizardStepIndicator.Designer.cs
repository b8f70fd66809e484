namespace TORDALOR.UI.WinForms.Wizard
{
    partial class WizardStepIndicator
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            this.cntlMainLayout = new System.Windows.Forms.FlowLayoutPanel();
            this.SuspendLayout();
            // 
            // cntlMainLayout
            // 
            this.cntlMainLayout.Dock = System.Windows.Forms.DockStyle.Fill;
            this.cntlMainLayout.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.cntlMainLayout.Location = new System.Drawing.Point(0, 0);
            this.cntlMainLayout.Name = "cntlMainLayout";
            this.cntlMainLayout.Padding = new System.Windows.Forms.Padding(0, 5, 0, 5);
            this.cntlMainLayout.Size = new System.Drawing.Size(150, 150);
            this.cntlMainLayout.TabIndex = 0;
            this.cntlMainLayout.WrapContents = false;
            // 
            // WizardStepIndicator
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.cntlMainLayout);
            this.Name = "WizardStepIndicator";
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.FlowLayoutPanel cntlMainLayout;
    }
}
