/*
 * Three request/response pairs for destined documents: a search keyed by ultNSU, a step that takes
 * XML text and answers with JSON text, and a download keyed by chNFe. Every request carries
 * CpfCnpj, and every response pairs an int status with descricao.
 */
namespace MelvaNo.Models
{
    #region BuscarDestinada
    public class OprBuscarDestinadaReq
    {
        public string CpfCnpj { get; set; }

        /// <summary>
        /// Kept as a string, so leading zeros survive as written.
        /// </summary>
        public string ultNSU { get; set; }
    }

    public class OprBuscarDestinadaResp
    {
        public int status { get; set; }

        public string descricao { get; set; }

        public string xml { get; set; }
    }
    #endregion

    #region TratarDestinada
    public class OprTratarDestinadaReq
    {
        public string CpfCnpj { get; set; }

        public string XML { get; set; }
    }

    public class OprTratarDestinadaResp
    {
        public int status { get; set; }

        public string descricao { get; set; }

        public string json { get; set; }
    }
    #endregion

    #region DownloadDestinada
    public class OprDownloadDestinadaReq
    {
        public string CpfCnpj { get; set; }

        public string chNFe { get; set; }
    }

    public class OprDownloadDestinadaResp
    {
        public int status { get; set; }

        public string descricao { get; set; }

        public string xml { get; set; }
    }
    #endregion
}
