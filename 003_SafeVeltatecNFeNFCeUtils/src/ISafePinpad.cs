/*
 * Declares a port, linha1 to linha4, and three calls with no parameters. GetCartao and GetSenha
 * return strings, and PutDisplay returns nothing.
 */
using System.IO.Ports;
using System.Windows.Input;
using System.Windows.Forms;
using MessageBox = System.Windows.MessageBox;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;

namespace SafeVeltatecNFeNFCeUtils
{
    public interface ISafePinpad
    {
        string port { get; set; }
        string linha1 { get; set; }
        string linha2 { get; set; }
        string linha3 { get; set; }
        string linha4 { get; set; }

        string GetCartao();
        string GetSenha();
        void PutDisplay();
    }
}
