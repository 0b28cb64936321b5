/*
 * Plain data shapes for manifest web-service calls: a download request and its reply, a set of
 * endpoint URLs per service, and a query for manifests not yet closed, whose reply carries pairs
 * of key and protocol. They hold no logic, and each response pairs a numeric status with
 * descriptive text and the raw XML.
 */
namespace QuanoMex.Models
{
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
    public int status { get; set; }
    public string descricao { get; set; }
    public string xml { get; set; }
    public string protocolo { get; set; }
  }

  public class URLsMDFe
  {
    public string recepcao { get; set; }
    public string recepcaoSincrono { get; set; }
    public string retRecepcao { get; set; }
    public string recepcaoEvento { get; set; }
    public string consulta { get; set; }
    public string statusServico { get; set; }
    public string consultaNaoEncerradas { get; set; }
    public string consultaDFe { get; set; }
    public string consultaQrCode { get; set; }
  }

  public class OprConsultarNaoEncReq
  {
    public string CpfCnpj { get; set; }
  }

  public class OprConsultarNaoEncResp
  {
    public int status { get; set; }
    public string descricao { get; set; }
    public string xml { get; set; }
    /// <summary>
    /// One entry per open manifest, with Chave and Protocolo given as a pair.
    /// </summary>
    public OprListaMDFeNaoEnc[] listaMDFeNaoEnc { get; set; }
  }

  public class OprListaMDFeNaoEnc
  {
    public string Chave { get; set; }
    public string Protocolo { get; set; }
  }
}
