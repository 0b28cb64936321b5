namespace MelvaNo.Models
{
    public class OprConsultarReq
    {
        public string CpfCnpj { get; set; }
        public string Chave { get; set; }
    }

    public class OprConsultarResp
    {
        public int Status { get; set; }
        public string Descricao { get; set; }
        public string XML { get; set; }
        public string XMLDestinatario { get; set; }
        public string Protocolo { get; set; }
    }

    public class OprEnviarReq
    {
        public string CpfCnpj { get; set; }
        public string XML { get; set; }
    }

    public class OprEnviarResp
    {
        public int Status { get; set; }
        public string Descricao { get; set; }
        public string Protocolo { get; set; }
        public string XML { get; set; }
        public string QRCode { get; set; }
    }

    public class OprEnviarSincronoReq
    {
        public string CpfCnpj { get; set; }
        public string XML { get; set; }
    }

    public class OprEnviarSincronoResp
    {
        public int Status { get; set; }
        public string Descricao { get; set; }
        public string XML { get; set; }
        public string Protocolo { get; set; }
        public string Numero { get; set; }
        public string QRCode { get; set; }
        public string Code128 { get; set; }
    }

    public class OprGerarXMLReq
    {
        public string CpfCnpj { get; set; }
        public string Json { get; set; }
    }

    public class OprGerarXMLResp
    {
        public int Status { get; set; }
        public string Descricao { get; set; }
        public string XML { get; set; }
        public string Chave { get; set; }
    }

    public class OprGerarPDFReq
    {
        public string CpfCnpj { get; set; }
        public string XML { get; set; }
        public string Chave { get; set; }
    }

    public class OprGerarPDFResp
    {
        public int Status { get; set; }
        public string Descricao { get; set; }
        public string PDF { get; set; }
    }
}
