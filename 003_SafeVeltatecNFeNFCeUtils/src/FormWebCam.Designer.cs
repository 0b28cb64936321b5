using Telerik.WinControls.UI;

namespace SafeVeltatecNFeNFCeUtils
{
  partial class FormWebCam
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

    #region Windows Form Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormWebCam));
      this.radWebCam1 = new Telerik.WinControls.UI.RadWebCam();
      ((System.ComponentModel.ISupportInitialize)(this.radWebCam1)).BeginInit();
      this.SuspendLayout();
      // 
      // radWebCam1
      // 
      this.radWebCam1.Location = new System.Drawing.Point(0, 0);
      this.radWebCam1.Name = "radWebCam1";
      this.radWebCam1.Size = new System.Drawing.Size(373, 384);
      this.radWebCam1.TabIndex = 0;
      this.radWebCam1.SnapshotTaken += new System.EventHandler<Telerik.WinControls.UI.SnapshotTakenEventArgs>(this.WebCam1_SnapshotTaken);
      // 
      // FormWebCam
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.BackColor = System.Drawing.Color.White;
      this.ClientSize = new System.Drawing.Size(376, 386);
      this.Controls.Add(this.radWebCam1);
      this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
      this.KeyPreview = true;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "FormWebCam";
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
      this.Text = "Veltatec.Safe - WebCam";
      this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.FormWebCam_FormClosed);
      this.Load += new System.EventHandler(this.Form2_Load);
      this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FormWebCam_KeyDown);
      ((System.ComponentModel.ISupportInitialize)(this.radWebCam1)).EndInit();
      this.ResumeLayout(false);

    }

    #endregion

    private RadWebCam radWebCam1;
  }
}
