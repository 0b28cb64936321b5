/*
 * Set CEP before calling the argument-free GetCEP; Erro is also a settable property.
 */
namespace SafeVeltatecNFeNFCeUtils
{
    public interface ISafeConsultaCEP
    {
        string CEP { get; set; }
        string Erro { get; set; }

        string GetCEP();
    }
}
