namespace FormBrowser
{
    partial class webForm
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
            this.TMSPwebBrowser = new ExtendedWebBrowser();
            this.SuspendLayout();
            // 
            // TMSPwebBrowser
            // 
            this.TMSPwebBrowser.Dock = System.Windows.Forms.DockStyle.Fill;
            this.TMSPwebBrowser.IsWebBrowserContextMenuEnabled = false;
            this.TMSPwebBrowser.Location = new System.Drawing.Point(0, 0);
            this.TMSPwebBrowser.Margin = new System.Windows.Forms.Padding(0);
            this.TMSPwebBrowser.MinimumSize = new System.Drawing.Size(20, 20);
            this.TMSPwebBrowser.Name = "TMSPwebBrowser";
            this.TMSPwebBrowser.Size = new System.Drawing.Size(284, 262);
            this.TMSPwebBrowser.TabIndex = 0;
            // 
            // webForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(284, 262);
            this.Controls.Add(this.TMSPwebBrowser);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "webForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "Form1";
            this.ResumeLayout(false);

        }

        private ExtendedWebBrowser TMSPwebBrowser;
    }
}
