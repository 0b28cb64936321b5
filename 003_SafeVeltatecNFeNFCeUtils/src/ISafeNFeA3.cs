/*
 * Declares nine settable inputs and a single rsPostA3 call that takes no arguments and returns a
 * string. ambienteNFe is the only property that is not a string.
 */
using Newtonsoft.Json;

namespace SafeVeltatecNFeNFCeUtils
{
    public interface ISafeNFeA3
    {
        string cpfCnpj { get; set; }
        string cMunicipio { get; set; }
        string municipio { get; set; }
        string uf { get; set; }
        int ambienteNFe { get; set; }
        string serialNumber { get; set; }
        string senha { get; set; }
        string json { get; set; }
        string action { get; set; }
        
        string rsPostA3();
    }
}
