/*
 * Declares five string inputs and three calls that take no parameters and return strings. The
 * sngpc proxy's matching SOAP methods take such values as parameters, where Arquivo is a byte
 * array sent as base64Binary.
 */
namespace SafeVeltatecNFeNFCeUtils
{
    public interface ISafeSNGPC
    {
        string Usuario { get; set; }
        string Senha { get; set; }
        string Arquivo { get; set; }
        string Hash { get; set; }
        string CNPJ { get; set; }

        string ValidarUsuario();
        string EnviaArquivo();
        string ConsultaDadosArquivo();
    }
}
