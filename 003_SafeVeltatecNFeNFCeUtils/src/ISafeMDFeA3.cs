/*
 * Declares seven settable inputs and two calls that take no parameters and each return a string.
 * ambienteMDFe is the only int, and every other property is a string.
 */
using Newtonsoft.Json;

namespace SafeVeltatecNFeNFCeUtils
{
    public interface ISafeMDFeA3
    {
        string cpfCnpj { get; set; }
        string municipio { get; set; }
        string uf { get; set; }
        int ambienteMDFe { get; set; }
        string serialNumber { get; set; }
        string senha { get; set; }
        string json { get; set; }

        string fConsultarNaoEnc();
        string fBaixar();
    }
}
