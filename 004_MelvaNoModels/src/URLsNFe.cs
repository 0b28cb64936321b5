/*
 * Stores one state's service endpoint strings under cUF and xUF; here cUF is a string, unlike the
 * int cUF in TbCadEmpresa.
 */
namespace MelvaNo.Models
{
    public class URLsNFe
    {
        public string cUF { get; set; }
        public string xUF { get; set; }

        public string NfeAutorizacao { get; set; }

        public string NfeRetAutorizacao { get; set; }

        public string NfeInutilizacao { get; set; }

        public string NfeConsulta { get; set; }

        public string NfeStatusServico { get; set; }

        public string NfeRecepcaoEvento { get; set; }
    }
}
