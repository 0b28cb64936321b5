/*
 * Pairs a single string property, ArquivoPDF, with a void ShowPDF that takes no parameters.
 */
using System.Windows.Forms;

namespace SafeVeltatecNFeNFCeUtils
{
    public interface ISafePDF
    {
        string ArquivoPDF { get; set; }
        void ShowPDF();
    }
}
