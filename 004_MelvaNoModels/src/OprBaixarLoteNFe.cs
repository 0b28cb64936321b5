/*
 * Request and response shapes for the Baixar operation; every request field is a string, so no
 * format is checked here.
 */
namespace MelvaNo.Models
{
    // Models de Baixar NF-e
    #region Baixar
    public class OprBaixarReq
    {
        public string CpfCnpj { get; set; }

        public string Chave { get; set; }

        public string Protocolo { get; set; }

        public string UF { get; set; }

        public string Municipio { get; set; }

        public string Data { get; set; }
    }

    public class OprBaixarResp
    {
        /// <summary>
        /// Status is the only int in this pair and reads 0 when never set.
        /// </summary>
        public int Status { get; set; }

        public string Descricao { get; set; }

        public string XML { get; set; }

        public string Protocolo { get; set; }
    }
    #endregion
}
