/*
 * Holds company registration, address, certificate and per-service environment settings as plain
 * properties.
 */
namespace MelvaNo.Models
{
    /// <summary>
    /// Nothing here validates or formats values; unset strings stay null, int codes stay 0 and
    /// CertificadoIsA3 stays false. Municipio and Uf sit beside the numeric cMunicipio and cUF, and
    /// no code keeps each pair in agreement.
    /// </summary>
    public class TbCadEmpresa
    {
        public string CpfCnpj { get; set; }
        public string InscricaoEstadual { get; set; }
        public string InscricaoMunicipal { get; set; }
        public string ApelidoFantasia { get; set; }
        public string NomeRazao { get; set; }
        public string Cep { get; set; }
        public string Endereco { get; set; }
        public string Numero { get; set; }
        public string Complemento { get; set; }
        public string Bairro { get; set; }
        public string Municipio { get; set; }
        public int cMunicipio { get; set; }
        public string Uf { get; set; }
        public int cUF { get; set; }
        public string Fone { get; set; }
        public string Email { get; set; }

        public string Logo { get; set; }

        public string Certificado { get; set; }
        public string CertificadoSenha { get; set; }
        public string CertificadoSerialNumber { get; set; }
        public bool CertificadoIsA3 { get; set; }
        public int cAmbienteNFe { get; set; }
        public int cAmbienteNFCe { get; set; }
        public int cAmbienteMDFe { get; set; }
        public int cAmbienteNFSe { get; set; }
        public string VersaoSafe { get; set; }
        public string VersaoVeltatec { get; set; }
    }
}
