/*
 * Shows a PDF in a viewer window: setting ArquivoPDF stores the path and loads the file at once,
 * and Escape closes the window.
 */
using System.Drawing;
using System.Windows.Forms;
using Telerik.WinControls.Localization;
using Telerik.WinControls.UI;
using Telerik.WinControls.UI.Localization;


namespace SafeVeltatecNFeNFCeUtils
{
  public partial class FormPDF : Form
  {
    private string arquivoPDF { get; set; }

    public string ArquivoPDF { 
      
      get {

        return this.arquivoPDF;

      }

      // The setter loads immediately, so set it only after the constructor has built the controls;
      // every assignment reloads the viewer.
      set {

        this.arquivoPDF = value;

        this.LoadPDF();}
      
    }
    
    public FormPDF()
    {
      InitializeComponent();
    }
    
    private void FormPDF_KeyDown(object sender, KeyEventArgs e)
    {

      if (e.KeyCode == Keys.Escape)
      {
        this.Close();
      }

    }

    private void LoadPDF() 
    {
      // CurrentProvider is static, so from this point every PDF viewer in the process takes its
      // labels from this provider.
      Telerik.WinControls.Localization.LocalizationProvider<Telerik.WinControls.UI.Localization.PdfViewerLocalizationProvider>.CurrentProvider = new MyLocalizationProvider();

      this.radPdfViewerNavigator1.MinimumSize = new Size(0, 60);

      this.radPdfViewerNavigator1.OpenButton.Visibility = Telerik.WinControls.ElementVisibility.Collapsed;
      this.radPdfViewerNavigator1.SaveButton.Visibility = Telerik.WinControls.ElementVisibility.Collapsed;

      this.radPdfViewer1.LoadDocument(this.arquivoPDF);
      this.radPdfViewer1.Show();
    }
    
    
  }
}
