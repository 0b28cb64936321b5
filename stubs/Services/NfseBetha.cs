// Stand-in (not the real thing) for the town hall's NFS-e web service (SOAP, ABRASF 2.02 layout):
// RecepcionarLoteRpsSincrono reads the lote it is sent (nfseDadosMsg), checks that the provider is enabled in
// data/nfse.json, that QuantidadeRps matches and that no RPS was converted before, and answers an
// EnviarLoteRpsSincronoResposta with the next NFS-e number of that provider for each RPS, kept for the run.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace Services
{
    public class NfseBetha
    {
        readonly Dictionary<string, long> fUltimaNfse = new Dictionary<string, long>();
        readonly HashSet<string> fRpsConvertidos = new HashSet<string>();
        int fProtocolo;

        public NfseBetha(string pasta)
        {
            foreach (var p in (Dictionary<string, object>)Servicos.LerDados(pasta, "nfse.json")) fUltimaNfse[p.Key] = Convert.ToInt64(p.Value);
        }

        public Resposta Atender(Pedido p)
        {
            Soap soap;
            var lote = new XmlDocument();
            try
            {
                soap = Soap.Ler(p);
                lote.LoadXml(soap.Parametros[1]);
            }
            catch (Exception ex) { return Soap.Falha("Pedido inválido: " + ex.Message); }
            if (soap.Operacao.LocalName != "RecepcionarLoteRpsSincrono") return Soap.Falha("Operação desconhecida: " + soap.Operacao.LocalName);
            return soap.Responder("return", Recepcionar(lote));
        }

        static string Valor(XmlNode n, string nome) => n.SelectSingleNode($".//*[local-name()='{nome}']")?.InnerText;

        string Recepcionar(XmlDocument lote)
        {
            string ns = lote.DocumentElement.NamespaceURI;
            string cnpj = Valor(lote, "Cnpj") ?? Valor(lote, "Cpf") ?? "";
            var rps = lote.SelectNodes("//*[local-name()='InfDeclaracaoPrestacaoServico']").OfType<XmlElement>().ToList();
            var chaves = rps.Select(r => $"{cnpj}|{Valor(r, "Serie")}|{Valor(r, "Numero")}").ToList();
            var resposta = new StringBuilder($"<EnviarLoteRpsSincronoResposta xmlns=\"{ns}\"><NumeroLote>{Valor(lote, "NumeroLote")}</NumeroLote>");
            lock (fUltimaNfse)
            {
                // Unlike the real ABRASF service, which validates the lote against its XML schema
                // and checks its digital signature, this stub checks only these three conditions,
                // in this order, and answers only the first that fails.
                string erro = !fUltimaNfse.ContainsKey(cnpj) ? $"Prestador {cnpj} não habilitado a emitir NFS-e por web service"
                    : rps.Count == 0 || Valor(lote, "QuantidadeRps") != rps.Count.ToString() ? $"QuantidadeRps ({Valor(lote, "QuantidadeRps")}) difere dos {rps.Count} RPS do lote"
                    : chaves.FirstOrDefault(fRpsConvertidos.Contains) is string c ? $"RPS {c.Split('|')[2]} série {c.Split('|')[1]} já convertido em NFS-e"
                    : null;
                if (erro != null)
                {
                    return resposta.Append($"<ListaMensagemRetorno><MensagemRetorno><Codigo>E1</Codigo><Mensagem>{SecurityElement.Escape(erro)}</Mensagem></MensagemRetorno></ListaMensagemRetorno></EnviarLoteRpsSincronoResposta>").ToString();
                }
                resposta.Append($"<DataRecebimento>{DateTime.Now:yyyy-MM-ddTHH:mm:ss}</DataRecebimento><Protocolo>{DateTime.Now:yyyyMMdd}{++fProtocolo:000000}</Protocolo><ListaNfse>");
                for (int i = 0; i < rps.Count; i++)
                {
                    long numero = ++fUltimaNfse[cnpj];
                    fRpsConvertidos.Add(chaves[i]);
                    string verificacao = BitConverter.ToString(MD5.Create().ComputeHash(Encoding.ASCII.GetBytes(chaves[i] + numero))).Replace("-", "").Substring(0, 8);
                    resposta.Append($"<CompNfse><Nfse versao=\"2.02\"><InfNfse Id=\"nfse{numero}\"><Numero>{numero}</Numero><CodigoVerificacao>{verificacao}</CodigoVerificacao>")
                            .Append($"<DataEmissao>{DateTime.Now:yyyy-MM-ddTHH:mm:ss}</DataEmissao><DeclaracaoPrestacaoServico>{rps[i].OuterXml}</DeclaracaoPrestacaoServico></InfNfse></Nfse></CompNfse>");
                }
            }
            return resposta.Append("</ListaNfse></EnviarLoteRpsSincronoResposta>").ToString();
        }
    }
}
