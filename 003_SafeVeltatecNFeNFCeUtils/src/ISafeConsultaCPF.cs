/*
 * Set CPF before calling the argument-free GetCPF; Erro is also a settable property.
 */
namespace SafeVeltatecNFeNFCeUtils
{
    public interface ISafeConsultaCPF
    {
        string CPF { get; set; }
        string Erro { get; set; }

        string GetCPF();
    }
}
