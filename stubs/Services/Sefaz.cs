// Stand-in (not the real thing) for the tax authority's NF-e and MDF-e web services (SOAP; layouts NF-e 4.00,
// events 1.00, DF-e distribution 1.01, MDF-e 3.00), at every address of the URL tables the program ships
// (003_SafeVeltatecNFeNFCeUtils/NFe/nfeServ*.json, copied beside the exe) and at the fixed national and MDF-e
// addresses. It keeps for the run what it is sent: authorises an NF-e whose access key is right (44 digits,
// mod-11 check digit, agreement with ide/emit) and new, answers the consulta, registers cancel (with the
// authorised protocol), carta de correção and manifestation events, inutiliza unused number ranges, hands
// the recipient its NF-e by NSU (summary; the whole nfeProc once it took notice or confirmed), and answers
// the not-closed MDF-e of data/mdfe.json until each is closed (encerramento). It checks no signature.
// BuscarDestinadas stands in for the vendor's REST service (at HostRest) that asks it for a company's received NF-e.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Web.Script.Serialization;
using System.Xml;

namespace Services
{
    public class Sefaz
    {
        const string NsNFe = "http://www.portalfiscal.inf.br/nfe", NsMDFe = "http://www.portalfiscal.inf.br/mdfe", VerAplic = "SEFAZ-SUBSTITUTO_1.0";

        class Nota { public string Chave, Emit, Dest, Prot, Xml, Resumo; public long NSU; public bool Cancelada, Liberada; }

        readonly Dictionary<string, Nota> fNotas = new Dictionary<string, Nota>();
        readonly HashSet<string> fEventos = new HashSet<string>();
        readonly List<string[]> fInutilizadas = new List<string[]>();
        readonly Dictionary<string, long> fNSU = new Dictionary<string, long>();
        readonly List<Dictionary<string, object>> fMDFe;
        readonly HashSet<string> fEncerrados = new HashSet<string>();
        long fProtocolo;

        public Sefaz(string pasta)
        {
            fMDFe = ((object[])Servicos.LerDados(pasta, "mdfe.json")).Cast<Dictionary<string, object>>().ToList();
        }

        /// <summary>As rotas: cada endereço das tabelas de URL, o Ambiente Nacional e o MDF-e (produção e homologação).</summary>
        public IEnumerable<Rota> Rotas()
        {
            var servicos = new Dictionary<string, Func<XmlDocument, string, string>>
            {
                ["NfeAutorizacao"] = Autorizar, ["NfeConsulta"] = Consultar, ["NfeRecepcaoEvento"] = Evento, ["NfeInutilizacao"] = Inutilizar,
            };
            var urls = new List<KeyValuePair<string, Func<XmlDocument, string, string>>>
            {
                Url("https://www1.nfe.fazenda.gov.br/NFeDistribuicaoDFe/NFeDistribuicaoDFe.asmx", Distribuir),
                Url("https://www.nfe.fazenda.gov.br/NFeRecepcaoEvento4/NFeRecepcaoEvento4.asmx", Evento),
            };
            foreach (string amb in new[] { "mdfe", "mdfe-homologacao" })
            {
                urls.Add(Url($"https://{amb}.svrs.rs.gov.br/ws/MDFeConsNaoEnc/MDFeConsNaoEnc.asmx", ConsultarNaoEnc));
                urls.Add(Url($"https://{amb}.svrs.rs.gov.br/ws/MDFeRecepcaoEvento/MDFeRecepcaoEvento.asmx", Encerrar));
            }
            foreach (string tabela in new[] { "nfeServProd.json", "nfeServHom.json" })
            {
                foreach (Dictionary<string, object> uf in (object[])Servicos.LerDados(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "NFe"), tabela))
                {
                    urls.AddRange(servicos.Select(s => Url((string)uf[s.Key], s.Value)));
                }
            }
            return urls.Select(u => new Uri(u.Key)).Distinct().Select(u => new Rota(u.Host, u.AbsolutePath, p => Atender(p, urls.First(x => new Uri(x.Key) == u).Value)));
        }

        static KeyValuePair<string, Func<XmlDocument, string, string>> Url(string url, Func<XmlDocument, string, string> tratar) => new KeyValuePair<string, Func<XmlDocument, string, string>>(url, tratar);

        /// <summary>Lê o envelope e responde no mesmo envelope; o tratador recebe o pedido e o namespace do WSDL (o da mensagem).</summary>
        Resposta Atender(Pedido p, Func<XmlDocument, string, string> tratar)
        {
            Soap soap;
            try { soap = Soap.Ler(p); }
            catch (Exception ex) { return Soap.Falha("Pedido SOAP inválido: " + ex.Message); }
            string env = soap.Operacao.OwnerDocument.DocumentElement.NamespaceURI, corpo;
            lock (this) corpo = tratar(soap.Operacao.OwnerDocument, soap.Operacao.NamespaceURI);
            return new Resposta
            {
                Tipo = (env.Contains("2003/05") ? "application/soap+xml" : "text/xml") + "; charset=utf-8",
                Corpo = $"<?xml version=\"1.0\" encoding=\"utf-8\"?><s:Envelope xmlns:s=\"{env}\"><s:Body>{corpo}</s:Body></s:Envelope>"
            };
        }

        #region "NF-e"

        static XmlElement No(XmlNode n, string nome) => (XmlElement)n.SelectSingleNode($".//*[local-name()='{nome}']");
        static string Valor(XmlNode n, string nome) => No(n, nome)?.InnerText;
        static string Tag(string nome, string valor) => valor == null ? "" : $"<{nome}>{System.Security.SecurityElement.Escape(valor)}</{nome}>";
        static string Agora => DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz");
        string NovoProtocolo(string tpAmb, string cUF) => $"{tpAmb}{cUF}{DateTime.Now:yy}{++fProtocolo:0000000000}";

        /// <summary>Dígito verificador módulo 11 (pesos 2 a 9 da direita para a esquerda; resto 0 ou 1 dá 0).</summary>
        static int Modulo11(string numeros)
        {
            int soma = 0;
            for (int i = numeros.Length - 1, peso = 2; i >= 0; i--, peso = peso == 9 ? 2 : peso + 1) soma += (numeros[i] - '0') * peso;
            return soma % 11 < 2 ? 0 : 11 - soma % 11;
        }

        string Autorizar(XmlDocument doc, string ns)
        {
            XmlElement nfe = No(doc, "NFe"), ide = No(nfe, "ide"), emit = No(nfe, "emit"), dest = No(nfe, "dest");
            string tpAmb = Valor(ide, "tpAmb"), cUF = Valor(ide, "cUF"), chave = No(nfe, "infNFe").GetAttribute("Id").Replace("NFe", "");
            string retorno = $"<retEnviNFe versao=\"4.00\" xmlns=\"{NsNFe}\"><tpAmb>{tpAmb}</tpAmb><verAplic>{VerAplic}</verAplic>";
            // Only the access key's length and digits stand in for schema validation here; the
            // real authorisation service validates the whole lote against the XSD and answers 225
            // for any schema fault.
            if (chave.Length != 44 || !chave.All(char.IsDigit))
            {
                return $"<nfeResultMsg xmlns=\"{ns}\">{retorno}<cStat>225</cStat><xMotivo>Rejeição: Falha no Schema XML do lote de NFe</xMotivo><cUF>{cUF}</cUF><dhRecbto>{Agora}</dhRecbto></retEnviNFe></nfeResultMsg>";
            }
            string emitente = Valor(emit, "CNPJ") ?? Valor(emit, "CPF"), dhEmi = Valor(ide, "dhEmi") ?? "", mod = Valor(ide, "mod"), serie = Valor(ide, "serie"), nNF = Valor(ide, "nNF");
            string composta = cUF + (dhEmi.Length >= 7 ? dhEmi.Substring(2, 2) + dhEmi.Substring(5, 2) : "") + (emitente ?? "").PadLeft(14, '0') + mod + (serie ?? "").PadLeft(3, '0')
                            + (nNF ?? "").PadLeft(9, '0') + Valor(ide, "tpEmis") + (Valor(ide, "cNF") ?? "").PadLeft(8, '0') + Valor(ide, "cDV");
            // Only these four rejections are checked, while the real service applies many more
            // (issuer registration, certificate, dates, totals and others) before answering 100.
            string cStat = Modulo11(chave.Substring(0, 43)) != chave[43] - '0' ? "253 Rejeição: Digito Verificador da chave de acesso composta inválida"
                         : composta != chave ? "502 Rejeição: Erro na Chave de Acesso - Campo Id não corresponde à concatenação dos campos correspondentes"
                         : fNotas.ContainsKey(chave) ? $"204 Rejeição: Duplicidade de NF-e [nProt:{fNotas[chave].Prot}]"
                         : Inutilizada(emitente, mod, serie, long.Parse(nNF), long.Parse(nNF)) ? "206 Rejeição: NF-e já está inutilizada na Base de dados da SEFAZ"
                         : "100 Autorizado o uso da NF-e";
            string nProt = null, digVal = Valor(nfe, "DigestValue");
            if (cStat.StartsWith("100"))
            {
                nProt = NovoProtocolo(tpAmb, cUF);
                var nota = new Nota { Chave = chave, Emit = emitente, Dest = Valor(dest, "CNPJ") ?? Valor(dest, "CPF"), Prot = nProt };
                nota.Xml = $"<nfeProc versao=\"4.00\" xmlns=\"{NsNFe}\">{nfe.OuterXml.Replace($" xmlns=\"{NsNFe}\"", "")}{ProtNFe(tpAmb, chave, nProt, digVal, cStat)}</nfeProc>";
                nota.Resumo = $"<resNFe versao=\"1.01\" xmlns=\"{NsNFe}\"><chNFe>{chave}</chNFe>{Tag(Valor(emit, "CNPJ") == null ? "CPF" : "CNPJ", emitente)}{Tag("xNome", Valor(emit, "xNome"))}{Tag("IE", Valor(emit, "IE"))}"
                            + $"<dhEmi>{dhEmi}</dhEmi>{Tag("tpNF", Valor(ide, "tpNF"))}{Tag("vNF", Valor(nfe, "vNF"))}{Tag("digVal", digVal)}<dhRecbto>{Agora}</dhRecbto><nProt>{nProt}</nProt><cSitNFe>1</cSitNFe></resNFe>";
                if (nota.Dest != null)
                {
                    fNSU.TryGetValue(nota.Dest, out long nsu);
                    fNSU[nota.Dest] = nota.NSU = nsu + 1;
                }
                fNotas[chave] = nota;
            }
            return $"<nfeResultMsg xmlns=\"{ns}\">{retorno}<cStat>104</cStat><xMotivo>Lote processado</xMotivo><cUF>{cUF}</cUF><dhRecbto>{Agora}</dhRecbto>{ProtNFe(tpAmb, chave, nProt, digVal, cStat)}</retEnviNFe></nfeResultMsg>";
        }

        static string ProtNFe(string tpAmb, string chave, string nProt, string digVal, string cStat) =>
            $"<protNFe versao=\"4.00\"><infProt><tpAmb>{tpAmb}</tpAmb><verAplic>{VerAplic}</verAplic><chNFe>{chave}</chNFe><dhRecbto>{Agora}</dhRecbto>{Tag("nProt", nProt)}{Tag("digVal", digVal)}"
            + $"<cStat>{cStat.Substring(0, 3)}</cStat><xMotivo>{cStat.Substring(4)}</xMotivo></infProt></protNFe>";

        bool Inutilizada(string cnpj, string mod, string serie, long ini, long fim) =>
            fInutilizadas.Any(f => f[0] == cnpj && f[1] == mod && long.Parse(f[2]) == long.Parse(serie) && long.Parse(f[3]) <= fim && ini <= long.Parse(f[4]));

        string Consultar(XmlDocument doc, string ns)
        {
            string tpAmb = Valor(doc, "tpAmb"), chave = Valor(doc, "chNFe");
            fNotas.TryGetValue(chave ?? "", out Nota nota);
            string cStat = nota == null ? "217 Rejeição: NF-e não consta na base de dados da SEFAZ" : nota.Cancelada ? "101 Cancelamento de NF-e homologado" : "100 Autorizado o uso da NF-e";
            return $"<nfeResultMsg xmlns=\"{ns}\"><retConsSitNFe versao=\"4.00\" xmlns=\"{NsNFe}\"><tpAmb>{tpAmb}</tpAmb><verAplic>{VerAplic}</verAplic><cStat>{cStat.Substring(0, 3)}</cStat>"
                 + $"<xMotivo>{cStat.Substring(4)}</xMotivo><cUF>{chave?.Substring(0, 2)}</cUF><dhRecbto>{Agora}</dhRecbto><chNFe>{chave}</chNFe>"
                 + (nota == null ? "" : ProtNFe(tpAmb, chave, nota.Prot, null, "100 Autorizado o uso da NF-e")) + "</retConsSitNFe></nfeResultMsg>";
        }

        /// <summary>Cancelamento (110111), carta de correção (110110) e manifestações do destinatário (2102xx).</summary>
        string Evento(XmlDocument doc, string ns)
        {
            string tpAmb = Valor(doc, "tpAmb"), cOrgao = Valor(doc, "cOrgao");
            var retorno = new StringBuilder($"<nfeResultMsg xmlns=\"{ns}\"><retEnvEvento versao=\"1.00\" xmlns=\"{NsNFe}\"><idLote>{Valor(doc, "idLote")}</idLote><tpAmb>{tpAmb}</tpAmb><verAplic>{VerAplic}</verAplic>"
                                          + $"<cOrgao>{cOrgao}</cOrgao><cStat>128</cStat><xMotivo>Lote de Evento Processado</xMotivo>");
            foreach (XmlElement ev in doc.SelectNodes("//*[local-name()='infEvento']"))
            {
                string chave = Valor(ev, "chNFe"), tp = Valor(ev, "tpEvento"), seq = Valor(ev, "nSeqEvento"), autor = Valor(ev, "CNPJ") ?? Valor(ev, "CPF");
                fNotas.TryGetValue(chave ?? "", out Nota nota);
                // Cancellation is accepted at any time after authorisation; the real service
                // rejects a cancel event once the legal deadline has passed.
                string cStat = nota == null ? "494 Rejeição: Chave de Acesso inexistente"
                             : fEventos.Contains($"{chave}|{tp}|{seq}") || (tp == "110111" && nota.Cancelada) ? "573 Rejeição: Duplicidade de Evento"
                             : tp.StartsWith("1101") && autor != nota.Emit ? "574 Rejeição: O autor do evento diverge do emissor da NF-e"
                             : tp == "110111" && Valor(ev, "nProt") != nota.Prot ? "222 Rejeição: Protocolo de Autorização de Uso difere do cadastrado"
                             : "135 Evento registrado e vinculado a NF-e";
                string nProt = null;
                if (cStat.StartsWith("135"))
                {
                    nProt = NovoProtocolo(tpAmb, chave.Substring(0, 2));
                    fEventos.Add($"{chave}|{tp}|{seq}");
                    nota.Cancelada |= tp == "110111";
                    nota.Liberada |= (tp == "210200" || tp == "210210") && autor == nota.Dest;
                }
                retorno.Append($"<retEvento versao=\"1.00\"><infEvento><tpAmb>{tpAmb}</tpAmb><verAplic>{VerAplic}</verAplic><cOrgao>{cOrgao}</cOrgao><cStat>{cStat.Substring(0, 3)}</cStat>"
                             + $"<xMotivo>{cStat.Substring(4)}</xMotivo><chNFe>{chave}</chNFe><tpEvento>{tp}</tpEvento>{Tag("xEvento", Valor(ev, "descEvento"))}<nSeqEvento>{seq}</nSeqEvento>"
                             + $"<dhRegEvento>{Agora}</dhRegEvento>{Tag("nProt", nProt)}</infEvento></retEvento>");
            }
            return retorno.Append("</retEnvEvento></nfeResultMsg>").ToString();
        }

        string Inutilizar(XmlDocument doc, string ns)
        {
            string tpAmb = Valor(doc, "tpAmb"), cUF = Valor(doc, "cUF"), cnpj = Valor(doc, "CNPJ"), mod = Valor(doc, "mod"), serie = Valor(doc, "serie");
            long ini = long.Parse(Valor(doc, "nNFIni")), fim = long.Parse(Valor(doc, "nNFFin"));
            string cStat = fNotas.Values.Any(n => n.Emit == cnpj && n.Chave.Substring(20, 2) == mod && long.Parse(n.Chave.Substring(22, 3)) == long.Parse(serie) && long.Parse(n.Chave.Substring(25, 9)) >= ini && long.Parse(n.Chave.Substring(25, 9)) <= fim)
                           ? "241 Rejeição: Um número da faixa já foi utilizado"
                         : Inutilizada(cnpj, mod, serie, ini, fim) ? "256 Rejeição: Uma NF-e da faixa já está inutilizada na Base de dados da SEFAZ"
                         : "102 Inutilização de número homologado";
            string nProt = null;
            if (cStat.StartsWith("102"))
            {
                nProt = NovoProtocolo(tpAmb, cUF);
                fInutilizadas.Add(new[] { cnpj, mod, serie, ini.ToString(), fim.ToString() });
            }
            return $"<nfeResultMsg xmlns=\"{ns}\"><retInutNFe versao=\"4.00\" xmlns=\"{NsNFe}\"><infInut><tpAmb>{tpAmb}</tpAmb><verAplic>{VerAplic}</verAplic><cStat>{cStat.Substring(0, 3)}</cStat>"
                 + $"<xMotivo>{cStat.Substring(4)}</xMotivo><cUF>{cUF}</cUF><ano>{Valor(doc, "ano")}</ano><CNPJ>{cnpj}</CNPJ><mod>{mod}</mod><serie>{serie}</serie><nNFIni>{ini}</nNFIni><nNFFin>{fim}</nNFFin>"
                 + $"<dhRecbto>{Agora}</dhRecbto>{Tag("nProt", nProt)}</infInut></retInutNFe></nfeResultMsg>";
        }

        /// <summary>As NF-e do interessado como destinatário: por NSU (distNSU, depois de ultNSU) ou pela chave (consChNFe).</summary>
        string Distribuir(XmlDocument doc, string ns)
        {
            string interessado = Valor(doc, "CNPJ") ?? Valor(doc, "CPF"), chave = Valor(doc, "chNFe");
            long ult = long.Parse(Valor(doc, "ultNSU") ?? "0");
            var suas = fNotas.Values.Where(n => n.Dest == interessado).OrderBy(n => n.NSU).ToList();
            // Only NF-e documents are distributed here, as resNFe or nfeProc, while the real DF-e
            // distribution also delivers event documents (resEvento, procEventoNFe) under their
            // own NSU. The stub never answers 656 (consumo indevido), which the real service
            // returns to callers that query too often.
            var docs = chave != null ? suas.Where(n => n.Chave == chave).ToList() : suas.Where(n => n.NSU > ult).Take(50).ToList();
            var lote = new StringBuilder();
            foreach (Nota n in docs)
            {
                var gz = new MemoryStream();
                using (var z = new GZipStream(gz, CompressionMode.Compress)) { byte[] b = Encoding.UTF8.GetBytes(n.Liberada ? n.Xml : n.Resumo); z.Write(b, 0, b.Length); }
                lote.Append($"<docZip NSU=\"{n.NSU:000000000000000}\" schema=\"{(n.Liberada ? "procNFe_v4.00.xsd" : "resNFe_v1.01.xsd")}\">{Convert.ToBase64String(gz.ToArray())}</docZip>");
            }
            long ultNSU = docs.Count > 0 && chave == null ? docs.Last().NSU : chave == null ? Math.Max(ult, suas.Select(n => n.NSU).DefaultIfEmpty().Max()) : ult;
            return $"<nfeDistDFeInteresseResponse xmlns=\"{ns}\"><nfeDistDFeInteresseResult><retDistDFeInt versao=\"1.01\" xmlns=\"{NsNFe}\"><tpAmb>{Valor(doc, "tpAmb")}</tpAmb><verAplic>{VerAplic}</verAplic>"
                 + (docs.Count > 0 ? "<cStat>138</cStat><xMotivo>Documento localizado</xMotivo>" : "<cStat>137</cStat><xMotivo>Nenhum documento localizado</xMotivo>")
                 + $"<dhResp>{Agora}</dhResp><ultNSU>{ultNSU:000000000000000}</ultNSU><maxNSU>{suas.Select(n => n.NSU).DefaultIfEmpty().Max():000000000000000}</maxNSU>"
                 + (docs.Count > 0 ? $"<loteDistDFeInt>{lote}</loteDistDFeInt>" : "") + "</retDistDFeInt></nfeDistDFeInteresseResult></nfeDistDFeInteresseResponse>";
        }

        /// <summary>
        /// O serviço REST do fornecedor (HostRest + "BuscarDestinadas"): pede à autoridade, em nome do CpfCnpj, as NF-e
        /// destinadas depois de ultNSU e responde OprBuscarDestinadaResp (status 1 com o retDistDFeInt em Base64 quando há documento)
        /// </summary>
        public Resposta BuscarDestinadas(Pedido p)
        {
            var req = (Dictionary<string, object>)new JavaScriptSerializer().DeserializeObject(p.Corpo);
            string cpfCnpj = Convert.ToString(req["CpfCnpj"]), ret;
            var doc = new XmlDocument();
            doc.LoadXml($"<distDFeInt xmlns=\"{NsNFe}\"><tpAmb>1</tpAmb>{Tag(cpfCnpj.Length == 11 ? "CPF" : "CNPJ", cpfCnpj)}<distNSU>{Tag("ultNSU", Convert.ToString(req["ultNSU"]))}</distNSU></distDFeInt>");
            lock (this) ret = Distribuir(doc, "");
            var resp = new XmlDocument();
            resp.LoadXml(ret);
            XmlElement dist = No(resp, "retDistDFeInt");
            string cStat = Valor(dist, "cStat");
            return Resposta.Json(new { status = cStat == "138" ? 1 : -1, descricao = cStat + " " + Valor(dist, "xMotivo"), xml = Convert.ToBase64String(Encoding.UTF8.GetBytes(dist.OuterXml)) });
        }

        #endregion

        #region "MDF-e"

        IEnumerable<Dictionary<string, object>> NaoEncerrados(string cpfCnpj) => fMDFe.Where(m => (string)m["CpfCnpj"] == cpfCnpj && !fEncerrados.Contains((string)m["chMDFe"]));

        string ConsultarNaoEnc(XmlDocument doc, string ns)
        {
            var abertos = NaoEncerrados(Valor(doc, "CNPJ") ?? Valor(doc, "CPF")).ToList();
            return $"<mdfeConsNaoEncResult xmlns=\"{ns}\"><retConsMDFeNaoEnc versao=\"3.00\" xmlns=\"{NsMDFe}\"><tpAmb>{Valor(doc, "tpAmb")}</tpAmb><verAplic>{VerAplic}</verAplic>"
                 + (abertos.Count > 0 ? "<cStat>111</cStat><xMotivo>Consulta não encerrados localizou MDF-e nessa situação</xMotivo>" : "<cStat>112</cStat><xMotivo>Consulta não encerrados não localizou MDF-e nessa situação</xMotivo>")
                 + $"<cUF>{Valor(doc, "cUF")}</cUF>{string.Concat(abertos.Select(m => $"<infMDFe><chMDFe>{m["chMDFe"]}</chMDFe><nProt>{m["nProt"]}</nProt></infMDFe>"))}</retConsMDFeNaoEnc></mdfeConsNaoEncResult>";
        }

        /// <summary>Encerramento (110112) de um MDF-e não encerrado do emitente, com o protocolo de autorização dele.</summary>
        string Encerrar(XmlDocument doc, string ns)
        {
            XmlElement ev = No(doc, "infEvento");
            string chave = Valor(ev, "chMDFe"), tpAmb = Valor(ev, "tpAmb"), emitente = Valor(ev, "CNPJ") ?? Valor(ev, "CPF");
            var mdfe = fMDFe.FirstOrDefault(m => (string)m["chMDFe"] == chave && (string)m["CpfCnpj"] == emitente);
            string cStat = mdfe == null ? "217 Rejeição: MDF-e não consta na base de dados da SEFAZ"
                         : fEncerrados.Contains(chave) ? "631 Rejeição: Duplicidade de evento"
                         : (string)mdfe["nProt"] != Valor(ev, "nProt") ? "222 Rejeição: Protocolo de Autorização de Uso difere do cadastrado"
                         : "135 Evento registrado e vinculado a MDF-e";
            string nProt = null;
            if (cStat.StartsWith("135"))
            {
                nProt = NovoProtocolo(tpAmb, chave.Substring(0, 2));
                fEncerrados.Add(chave);
            }
            return $"<mdfeRecepcaoEventoResult xmlns=\"{ns}\"><retEventoMDFe versao=\"3.00\" xmlns=\"{NsMDFe}\"><infEvento><tpAmb>{tpAmb}</tpAmb><verAplic>{VerAplic}</verAplic><cOrgao>{Valor(ev, "cOrgao")}</cOrgao>"
                 + $"<cStat>{cStat.Substring(0, 3)}</cStat><xMotivo>{cStat.Substring(4)}</xMotivo><chMDFe>{chave}</chMDFe><tpEvento>{Valor(ev, "tpEvento")}</tpEvento><xEvento>Encerramento</xEvento>"
                 + $"<nSeqEvento>{Valor(ev, "nSeqEvento")}</nSeqEvento><dhRegEvento>{Agora}</dhRegEvento>{Tag("nProt", nProt)}</infEvento></retEventoMDFe></mdfeRecepcaoEventoResult>";
        }

        #endregion
    }
}
