using System.Windows.Forms;
using DIFx64;

namespace SafeVeltatecNFeNFCeUtils
{
    public interface ISafePDF
    {
        string ArquivoPDF { get; set; }
        void ShowPDF();
    }
}
