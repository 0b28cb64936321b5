/*
 * Shows a PDF over COM. ShowPDF copies ArquivoPDF into a new FormPDF and opens it as a modal
 * dialog, so the call returns only after the user closes the form.
 */
using DraveMex;
using Newtonsoft.Json;
using SafeVeltatecNFeNFCeUtils.Models;
using System.Runtime.InteropServices;

namespace SafeVeltatecNFeNFCeUtils
{
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("SafeVeltatecNFeNFCeUtils.SafePDF")]
    [ComVisible(true)]
    public class SafePDF : ISafePDF
    {
        #region "Properties"
        
        public string ArquivoPDF { get; set; }
        #endregion

        #region "Methods"

        public void ShowPDF()
        {

 
            //carregas parametros
            FormPDF oForm = new FormPDF();
            oForm.ArquivoPDF = ArquivoPDF;

            oForm.ShowDialog();
     

           
        }

        #endregion
    }
}
