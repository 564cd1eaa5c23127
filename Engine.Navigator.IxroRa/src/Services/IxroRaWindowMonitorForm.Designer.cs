namespace Engine.Navigator.IxroRa.Services
{
    partial class IxroRaWindowMonitorForm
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
            this.SuspendLayout();
            // 
            // IxroRaWindowMonitorForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(284, 261);
            this.ControlBox = false;
            this.DoubleBuffered = true;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "IxroRaWindowMonitorForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = "JaldaRex monitored subprocesses with blocking dialogs";
            this.TopMost = true;
            this.ResumeLayout(false);
        }
    }
}
