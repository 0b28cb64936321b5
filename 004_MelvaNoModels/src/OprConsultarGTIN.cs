/*
 * Request and response for a GTIN lookup: the request carries cAmbienteNFe, CpfCnpj and GTIN
 * strings, and the response returns an int status with text fields.
 */
namespace MelvaNo.Models
{
    #region ConsultarGTIN
    public class OprConsultarGTINReq
    {
        public string cAmbienteNFe { get; set; }

        public string CpfCnpj { get; set; }

        public string GTIN { get; set; }
    }

    public class OprConsultarGTINResp
    {
        public int status { get; set; }

        public string descricao { get; set; }

        public string xProd { get; set; }

        public string ncm { get; set; }

        public string cest { get; set; }
    }
    #endregion
}
