namespace Engine.Navigator.IxroRa.Services
{
    partial class IxroRaWindowMonitorSubprocessControl
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.TableLayoutPanel tableLayout;
        private System.Windows.Forms.Button pauseButton;
        private System.Windows.Forms.Button resumeButton;
        private System.Windows.Forms.Label subprocessLabel;
        private System.Windows.Forms.Timer handleTimer;
        private System.Windows.Forms.Label elapsedLabel;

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
            this.components = new System.ComponentModel.Container();
            this.tableLayout = new System.Windows.Forms.TableLayoutPanel();
            this.pauseButton = new System.Windows.Forms.Button();
            this.resumeButton = new System.Windows.Forms.Button();
            this.subprocessLabel = new System.Windows.Forms.Label();
            this.handleTimer = new System.Windows.Forms.Timer(this.components);
            this.elapsedLabel = new System.Windows.Forms.Label();
            this.tableLayout.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayout
            // 
            this.tableLayout.AutoSize = true;
            this.tableLayout.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableLayout.ColumnCount = 4;
            this.tableLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayout.Controls.Add(this.pauseButton, 2, 0);
            this.tableLayout.Controls.Add(this.resumeButton, 3, 0);
            this.tableLayout.Controls.Add(this.subprocessLabel, 0, 0);
            this.tableLayout.Controls.Add(this.elapsedLabel, 1, 0);
            this.tableLayout.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayout.Location = new System.Drawing.Point(0, 0);
            this.tableLayout.Name = "tableLayout";
            this.tableLayout.RowCount = 1;
            this.tableLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayout.Size = new System.Drawing.Size(390, 49);
            this.tableLayout.TabIndex = 2;
            // 
            // pauseButton
            // 
            this.pauseButton.Location = new System.Drawing.Point(231, 3);
            this.pauseButton.Name = "pauseButton";
            this.pauseButton.Size = new System.Drawing.Size(75, 23);
            this.pauseButton.TabIndex = 2;
            this.pauseButton.Text = "Pause";
            this.pauseButton.UseVisualStyleBackColor = true;
            this.pauseButton.Click += new System.EventHandler(this.pauseresumeButton_Click);
            // 
            // resumeButton
            // 
            this.resumeButton.Location = new System.Drawing.Point(312, 3);
            this.resumeButton.Name = "resumeButton";
            this.resumeButton.Size = new System.Drawing.Size(75, 23);
            this.resumeButton.TabIndex = 1;
            this.resumeButton.Text = "Resume";
            this.resumeButton.UseVisualStyleBackColor = true;
            this.resumeButton.Visible = false;
            this.resumeButton.Click += new System.EventHandler(this.pauseresumeButton_Click);
            // 
            // subprocessLabel
            // 
            this.subprocessLabel.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.subprocessLabel.AutoEllipsis = true;
            this.subprocessLabel.Location = new System.Drawing.Point(3, 18);
            this.subprocessLabel.Name = "subprocessLabel";
            this.subprocessLabel.Size = new System.Drawing.Size(181, 13);
            this.subprocessLabel.TabIndex = 3;
            this.subprocessLabel.Text = "subprocessLabel";
            this.subprocessLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // handleTimer
            // 
            this.handleTimer.Tick += new System.EventHandler(this.handleTimer_Tick);
            // 
            // elapsedLabel
            // 
            this.elapsedLabel.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.elapsedLabel.AutoSize = true;
            this.elapsedLabel.Location = new System.Drawing.Point(190, 18);
            this.elapsedLabel.Name = "elapsedLabel";
            this.elapsedLabel.Size = new System.Drawing.Size(35, 13);
            this.elapsedLabel.TabIndex = 4;
            this.elapsedLabel.Text = "label1";
            this.elapsedLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // IxroRaWindowMonitorSubprocessControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.Controls.Add(this.tableLayout);
            this.Name = "IxroRaWindowMonitorSubprocessControl";
            this.Size = new System.Drawing.Size(390, 49);
            this.tableLayout.ResumeLayout(false);
            this.tableLayout.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
