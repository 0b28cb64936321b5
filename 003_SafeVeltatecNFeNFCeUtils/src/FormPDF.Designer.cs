using System.Drawing;
using Telerik.WinControls.UI;
using Telerik.WinControls.UI.Localization;

namespace SafeVeltatecNFeNFCeUtils
{
  partial class FormPDF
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
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormPDF));
      this.radPdfViewer1 = new Telerik.WinControls.UI.RadPdfViewer();
      this.radPdfViewerNavigator1 = new Telerik.WinControls.UI.RadPdfViewerNavigator();
      ((System.ComponentModel.ISupportInitialize)(this.radPdfViewer1)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.radPdfViewerNavigator1)).BeginInit();
      this.SuspendLayout();
      // 
      // radPdfViewer1
      // 
      this.radPdfViewer1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.radPdfViewer1.EnableThumbnails = false;
      this.radPdfViewer1.Location = new System.Drawing.Point(3, 47);
      this.radPdfViewer1.Name = "radPdfViewer1";
      this.radPdfViewer1.Size = new System.Drawing.Size(745, 495);
      this.radPdfViewer1.TabIndex = 0;
      this.radPdfViewer1.ThumbnailsScaleFactor = 0.15F;
      // 
      // radPdfViewerNavigator1
      // 
      this.radPdfViewerNavigator1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.radPdfViewerNavigator1.AssociatedViewer = this.radPdfViewer1;
      this.radPdfViewerNavigator1.Location = new System.Drawing.Point(3, 3);
      this.radPdfViewerNavigator1.Name = "radPdfViewerNavigator1";
      this.radPdfViewerNavigator1.ShowPrintPreview = false;
      this.radPdfViewerNavigator1.Size = new System.Drawing.Size(745, 38);
      this.radPdfViewerNavigator1.TabIndex = 1;
      // 
      // FormPDF
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.BackColor = System.Drawing.Color.White;
      this.ClientSize = new System.Drawing.Size(760, 543);
      this.Controls.Add(this.radPdfViewerNavigator1);
      this.Controls.Add(this.radPdfViewer1);
      this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
      this.KeyPreview = true;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "FormPDF";
      this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
      this.Text = "Veltatec.Safe - PDF";
      this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
      this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FormPDF_KeyDown);
      ((System.ComponentModel.ISupportInitialize)(this.radPdfViewer1)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.radPdfViewerNavigator1)).EndInit();
      this.ResumeLayout(false);
      this.PerformLayout();

    }

    #endregion

    private RadPdfViewer radPdfViewer1;
    private RadPdfViewerNavigator radPdfViewerNavigator1;
  }
}
