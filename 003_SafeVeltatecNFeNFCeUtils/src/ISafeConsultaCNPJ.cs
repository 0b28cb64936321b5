/*
 * Set CNPJ before calling the argument-free GetCNPJ; Erro is also a settable property.
 */
namespace SafeVeltatecNFeNFCeUtils
{
    public interface ISafeConsultaCNPJ
    {
        string CNPJ { get; set; }
        string Erro { get; set; }

        string GetCNPJ();
    }
}
