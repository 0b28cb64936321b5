/*
 * Lets COM callers drive a pinpad on the port named by port. GetCartao reads a card, GetSenha asks
 * for a PIN while showing lines linha1 to linha4, and PutDisplay shows those lines. Each call
 * passes straight to the DraveMex Pinpad helpers and returns their result.
 */
using DraveMex;

namespace SafeVeltatecNFeNFCeUtils
{
    [System.Runtime.InteropServices.ComVisible(true)]
    [global::System.Runtime.InteropServices.ProgId("SafeVeltatecNFeNFCeUtils.SafePinpad")]
    [global::System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    public class SafePinpad: ISafePinpad
    {
        public string port { get; set; }
        public string linha1 { get; set; }
        public string linha2 { get; set; }
        public string linha3 { get; set; }
        public string linha4 { get; set; }

        public string GetCartao()
        {
            return Pinpad.pGetCartao(this.port);
        }

        public string GetSenha()
        {
            return Pinpad.pGetSenha(this.port, this.linha1, this.linha2, this.linha3, this.linha4);
        }

        public void PutDisplay()
        {
            Pinpad.pDisplay(this.port, this.linha1, this.linha2, this.linha3, this.linha4);
        }
    }
}
