/*
 * Six settable properties and four parameterless string methods; since the methods take no
 * arguments, any input a caller supplies must go through the properties, set first.
 */
namespace SafeVeltatecNFeNFCeUtils
{
    public interface ICertificado
    {
        bool IsA3 { get; set; }
        string serialnumber { get; set; }
        string arquivo { get; set; }
        string senha { get; set; }
        string XML { get; set; }
        string TagAssinar { get; set; }

        string GetCertificadoInf();
        string GetCertSerialNumber();
        string GetCertSubject();
        string AssinarXML();
    }
}
