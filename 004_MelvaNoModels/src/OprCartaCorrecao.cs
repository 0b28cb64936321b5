/*
 * Request and response shapes for the correction letter event. The request carries all its values,
 * nSeqEvento and Data included, as strings, so no numeric or date rule is applied when the object
 * is bound.
 */
namespace MelvaNo.Models
{
    // Models de Carta de correçao
    #region cartaCorrecao
    public class OprCartaCorrecaoReq
    {
        public string cAmbienteNFe { get; set; }

        public string CpfCnpj { get; set; }

        public string tpEvento { get; set; }

        public string chNFe { get; set; }

        public string xDescEvento { get; set; }

        public string xJust { get; set; }

        public string xCorrecao { get; set; }

        public string nSeqEvento { get; set; }

        public string Data { get; set; }
    }

    public class OprCartaCorrecaoResp
    {
        public int status { get; set; }

        public string descricao { get; set; }

        public string xml { get; set; }

        public string protocolo { get; set; }
    }
    #endregion
}
