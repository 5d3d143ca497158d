namespace DentalConfig
{
 partial class ErrorReportBox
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
   this.checkBoxAllowSend = new System.Windows.Forms.CheckBox();
   this.textBoxError = new System.Windows.Forms.TextBox();
   this.labelError = new System.Windows.Forms.Label();
   this.buttonCopy = new System.Windows.Forms.Button();
   this.buttonShowInExplorer = new System.Windows.Forms.Button();
   this.buttonEmail = new System.Windows.Forms.Button();
   this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
   this.ErrorOccuredInCurrentSessionImageBox = new System.Windows.Forms.PictureBox();
   this.button1 = new System.Windows.Forms.Button();
   this.textBoxAdditional = new System.Windows.Forms.TextBox();
   this.labelAdditional = new System.Windows.Forms.Label();
   this.labelCorruptedDataHint = new System.Windows.Forms.Label();
   this.WarningImageBox = new System.Windows.Forms.PictureBox();
   this.flowLayoutPanel2 = new System.Windows.Forms.FlowLayoutPanel();
   this.flowLayoutPanel3 = new System.Windows.Forms.FlowLayoutPanel();
   this.flowLayoutPanel5 = new System.Windows.Forms.FlowLayoutPanel();
   this.flowLayoutPanel4 = new System.Windows.Forms.FlowLayoutPanel();
   this.flowLayoutPanel1.SuspendLayout();
   ((System.ComponentModel.ISupportInitialize)(this.ErrorOccuredInCurrentSessionImageBox)).BeginInit();
   ((System.ComponentModel.ISupportInitialize)(this.WarningImageBox)).BeginInit();
   this.flowLayoutPanel2.SuspendLayout();
   this.flowLayoutPanel3.SuspendLayout();
   this.flowLayoutPanel5.SuspendLayout();
   this.flowLayoutPanel4.SuspendLayout();
   this.SuspendLayout();
   // 
   // checkBoxAllowSend
   // 
   this.checkBoxAllowSend.AutoSize = true;
   this.checkBoxAllowSend.Location = new System.Drawing.Point(171, 10);
   this.checkBoxAllowSend.Margin = new System.Windows.Forms.Padding(3, 10, 3, 3);
   this.checkBoxAllowSend.Name = "checkBoxAllowSend";
   this.checkBoxAllowSend.Size = new System.Drawing.Size(125, 17);
   this.checkBoxAllowSend.TabIndex = 0;
   this.checkBoxAllowSend.Text = "AllowSendToInternet";
   this.checkBoxAllowSend.UseVisualStyleBackColor = true;
   this.checkBoxAllowSend.CheckedChanged += new System.EventHandler(this.checkBoxAllowSend_CheckedChanged);
   // 
   // textBoxError
   // 
   this.textBoxError.Location = new System.Drawing.Point(3, 127);
   this.textBoxError.Multiline = true;
   this.textBoxError.Name = "textBoxError";
   this.textBoxError.ReadOnly = true;
   this.textBoxError.ScrollBars = System.Windows.Forms.ScrollBars.Both;
   this.textBoxError.Size = new System.Drawing.Size(714, 364);
   this.textBoxError.TabIndex = 1;
   // 
   // labelError
   // 
   this.labelError.AutoSize = true;
   this.labelError.Location = new System.Drawing.Point(3, 0);
   this.labelError.Name = "labelError";
   this.labelError.Size = new System.Drawing.Size(83, 13);
   this.labelError.TabIndex = 2;
   this.labelError.Text = "AnErrorOccured";
   // 
   // buttonCopy
   // 
   this.buttonCopy.Location = new System.Drawing.Point(3, 3);
   this.buttonCopy.Name = "buttonCopy";
   this.buttonCopy.Size = new System.Drawing.Size(82, 32);
   this.buttonCopy.TabIndex = 3;
   this.buttonCopy.Text = "copy";
   this.buttonCopy.UseVisualStyleBackColor = true;
   this.buttonCopy.Click += new System.EventHandler(this.buttonCopy_Click);
   // 
   // buttonShowInExplorer
   // 
   this.buttonShowInExplorer.AutoSize = true;
   this.buttonShowInExplorer.Location = new System.Drawing.Point(302, 3);
   this.buttonShowInExplorer.Name = "buttonShowInExplorer";
   this.buttonShowInExplorer.Size = new System.Drawing.Size(166, 32);
   this.buttonShowInExplorer.TabIndex = 5;
   this.buttonShowInExplorer.Text = "Open in Explorer...";
   this.buttonShowInExplorer.UseVisualStyleBackColor = true;
   this.buttonShowInExplorer.Visible = false;
   this.buttonShowInExplorer.Click += new System.EventHandler(this.buttonShowInExplorer_Click);
   // 
   // buttonEmail
   // 
   this.buttonEmail.Location = new System.Drawing.Point(91, 3);
   this.buttonEmail.Name = "buttonEmail";
   this.buttonEmail.Size = new System.Drawing.Size(74, 32);
   this.buttonEmail.TabIndex = 4;
   this.buttonEmail.Text = "email";
   this.buttonEmail.UseVisualStyleBackColor = true;
   this.buttonEmail.Click += new System.EventHandler(this.buttonEmail_Click);
   // 
   // flowLayoutPanel1
   // 
   this.flowLayoutPanel1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
   this.flowLayoutPanel1.AutoSize = true;
   this.flowLayoutPanel1.Controls.Add(this.buttonCopy);
   this.flowLayoutPanel1.Controls.Add(this.buttonEmail);
   this.flowLayoutPanel1.Controls.Add(this.checkBoxAllowSend);
   this.flowLayoutPanel1.Controls.Add(this.buttonShowInExplorer);
   this.flowLayoutPanel1.Location = new System.Drawing.Point(263, 593);
   this.flowLayoutPanel1.Name = "flowLayoutPanel1";
   this.flowLayoutPanel1.Size = new System.Drawing.Size(471, 41);
   this.flowLayoutPanel1.TabIndex = 5;
   this.flowLayoutPanel1.WrapContents = false;
   // 
   // ErrorOccuredInCurrentSessionImageBox
   // 
   this.ErrorOccuredInCurrentSessionImageBox.Location = new System.Drawing.Point(5, 59);
   this.ErrorOccuredInCurrentSessionImageBox.Margin = new System.Windows.Forms.Padding(5);
   this.ErrorOccuredInCurrentSessionImageBox.Name = "ErrorOccuredInCurrentSessionImageBox";
   this.ErrorOccuredInCurrentSessionImageBox.Size = new System.Drawing.Size(51, 44);
   this.ErrorOccuredInCurrentSessionImageBox.TabIndex = 11;
   this.ErrorOccuredInCurrentSessionImageBox.TabStop = false;
   // 
   // button1
   // 
   this.button1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
   this.button1.Location = new System.Drawing.Point(15, 596);
   this.button1.Margin = new System.Windows.Forms.Padding(3, 3, 40, 3);
   this.button1.Name = "button1";
   this.button1.Size = new System.Drawing.Size(140, 32);
   this.button1.TabIndex = 5;
   this.button1.Text = "Close";
   this.button1.UseVisualStyleBackColor = true;
   this.button1.Click += new System.EventHandler(this.button1_Click);
   // 
   // textBoxAdditional
   // 
   this.textBoxAdditional.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
   | System.Windows.Forms.AnchorStyles.Right)));
   this.textBoxAdditional.Location = new System.Drawing.Point(12, 536);
   this.textBoxAdditional.Multiline = true;
   this.textBoxAdditional.Name = "textBoxAdditional";
   this.textBoxAdditional.ScrollBars = System.Windows.Forms.ScrollBars.Both;
   this.textBoxAdditional.Size = new System.Drawing.Size(714, 41);
   this.textBoxAdditional.TabIndex = 6;
   // 
   // labelAdditional
   // 
   this.labelAdditional.AutoSize = true;
   this.labelAdditional.Location = new System.Drawing.Point(9, 517);
   this.labelAdditional.Name = "labelAdditional";
   this.labelAdditional.Size = new System.Drawing.Size(74, 13);
   this.labelAdditional.TabIndex = 7;
   this.labelAdditional.Text = "AdditionalText";
   // 
   // labelCorruptedDataHint
   // 
   this.labelCorruptedDataHint.AutoSize = true;
   this.labelCorruptedDataHint.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
   this.labelCorruptedDataHint.Location = new System.Drawing.Point(3, 13);
   this.labelCorruptedDataHint.MaximumSize = new System.Drawing.Size(708, 170);
   this.labelCorruptedDataHint.Name = "labelCorruptedDataHint";
   this.labelCorruptedDataHint.Size = new System.Drawing.Size(95, 13);
   this.labelCorruptedDataHint.TabIndex = 8;
   this.labelCorruptedDataHint.Text = "CorruptedDataHint";
   // 
   // WarningImageBox
   // 
   this.WarningImageBox.Location = new System.Drawing.Point(5, 5);
   this.WarningImageBox.Margin = new System.Windows.Forms.Padding(5);
   this.WarningImageBox.Name = "WarningImageBox";
   this.WarningImageBox.Size = new System.Drawing.Size(51, 44);
   this.WarningImageBox.TabIndex = 9;
   this.WarningImageBox.TabStop = false;
   // 
   // flowLayoutPanel2
   // 
   this.flowLayoutPanel2.AutoSize = true;
   this.flowLayoutPanel2.Controls.Add(this.flowLayoutPanel3);
   this.flowLayoutPanel2.Controls.Add(this.textBoxError);
   this.flowLayoutPanel2.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
   this.flowLayoutPanel2.Location = new System.Drawing.Point(12, 12);
   this.flowLayoutPanel2.Name = "flowLayoutPanel2";
   this.flowLayoutPanel2.Size = new System.Drawing.Size(723, 502);
   this.flowLayoutPanel2.TabIndex = 10;
   // 
   // flowLayoutPanel3
   // 
   this.flowLayoutPanel3.Controls.Add(this.flowLayoutPanel5);
   this.flowLayoutPanel3.Controls.Add(this.flowLayoutPanel4);
   this.flowLayoutPanel3.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
   this.flowLayoutPanel3.Location = new System.Drawing.Point(3, 3);
   this.flowLayoutPanel3.Name = "flowLayoutPanel3";
   this.flowLayoutPanel3.Size = new System.Drawing.Size(708, 118);
   this.flowLayoutPanel3.TabIndex = 12;
   // 
   // flowLayoutPanel5
   // 
   this.flowLayoutPanel5.Controls.Add(this.WarningImageBox);
   this.flowLayoutPanel5.Controls.Add(this.ErrorOccuredInCurrentSessionImageBox);
   this.flowLayoutPanel5.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
   this.flowLayoutPanel5.Location = new System.Drawing.Point(3, 3);
   this.flowLayoutPanel5.Name = "flowLayoutPanel5";
   this.flowLayoutPanel5.Size = new System.Drawing.Size(62, 115);
   this.flowLayoutPanel5.TabIndex = 14;
   // 
   // flowLayoutPanel4
   // 
   this.flowLayoutPanel4.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
   this.flowLayoutPanel4.Controls.Add(this.labelError);
   this.flowLayoutPanel4.Controls.Add(this.labelCorruptedDataHint);
   this.flowLayoutPanel4.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
   this.flowLayoutPanel4.Location = new System.Drawing.Point(71, 3);
   this.flowLayoutPanel4.Name = "flowLayoutPanel4";
   this.flowLayoutPanel4.Size = new System.Drawing.Size(637, 115);
   this.flowLayoutPanel4.TabIndex = 13;
   this.flowLayoutPanel4.WrapContents = false;
   // 
   // ErrorReportBox
   // 
   this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
   this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
   this.ClientSize = new System.Drawing.Size(738, 631);
   this.Controls.Add(this.flowLayoutPanel2);
   this.Controls.Add(this.labelAdditional);
   this.Controls.Add(this.textBoxAdditional);
   this.Controls.Add(this.button1);
   this.Controls.Add(this.flowLayoutPanel1);
   this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
   this.Name = "ErrorReportBox";
   this.Text = "ErrorReportBox";
   this.flowLayoutPanel1.ResumeLayout(false);
   this.flowLayoutPanel1.PerformLayout();
   ((System.ComponentModel.ISupportInitialize)(this.ErrorOccuredInCurrentSessionImageBox)).EndInit();
   ((System.ComponentModel.ISupportInitialize)(this.WarningImageBox)).EndInit();
   this.flowLayoutPanel2.ResumeLayout(false);
   this.flowLayoutPanel2.PerformLayout();
   this.flowLayoutPanel3.ResumeLayout(false);
   this.flowLayoutPanel5.ResumeLayout(false);
   this.flowLayoutPanel4.ResumeLayout(false);
   this.flowLayoutPanel4.PerformLayout();
   this.ResumeLayout(false);
   this.PerformLayout();
  }

  private System.Windows.Forms.CheckBox checkBoxAllowSend;
  private System.Windows.Forms.TextBox textBoxError;
  private System.Windows.Forms.Label labelError;
  private System.Windows.Forms.Button buttonCopy;
  private System.Windows.Forms.Button buttonEmail;
  private System.Windows.Forms.Button buttonShowInExplorer;
  private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
  private System.Windows.Forms.Button button1;
  private System.Windows.Forms.Label labelAdditional;
  public System.Windows.Forms.TextBox textBoxAdditional;
  private System.Windows.Forms.Label labelCorruptedDataHint;
  private System.Windows.Forms.PictureBox WarningImageBox;
  private System.Windows.Forms.PictureBox ErrorOccuredInCurrentSessionImageBox;
  private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel2;
  private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel3;
  private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel4;
  private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel5;
 }
}
