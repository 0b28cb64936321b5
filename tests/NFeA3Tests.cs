/*
 * Runs the NF-e actions of SafeNFeA3.rsPostA3 and the MDF-e methods of SafeMDFeA3 against the
 * tax-authority service provided by ServicesFixture, the way the ERP calls them. Each request is
 * an anonymous object serialised to JSON, and the reply is parsed as JSON; XML in the reply comes
 * Base64-encoded and is decoded with Texto. Local validation errors surface as
 * InvalidOperationException, while authority rejections come back as status -1 with the
 * authority's code in descricao. The server keeps its state across tests, so every test takes
 * fresh invoice numbers from the shared fNumero counter. Some tests also use a recipient CNPJ of
 * their own.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;
using DraveMex;
using MelvaNo.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SafeVeltatecNFeNFCeUtils;
using Xunit;

namespace Tests
{
    // NF-e (SafeNFeA3.rsPostA3) and MDF-e (SafeMDFeA3) with the tax authority's stand-in (stubs/Services/Sefaz.cs),
    // as the ERP calls them; the SOAP templates and URL tables laid out in the working folder as the code opens them.
    [Collection("Services")]
    public class NFeA3Tests
    {
        /// <summary>
        /// The same emitter CNPJ signs the keys built in NFe and is the cpfCnpj of every A3
        /// request, so keys and requests belong to one company.
        /// </summary>
        const string Emitente = "12345678000195", Serial = "1A2B3C4D5E6F7081";
        // the stand-in keeps every NF-e for the whole run: each test takes numbers of its own
        static int fNumero = Environment.TickCount & 0xFFFFF;
        /// <summary>
        /// Held only so that xUnit shares the one fixture across the "Services" collection; the
        /// tests reach the services through rsPostA3 and Start.Run.
        /// </summary>
        readonly ServicesFixture servicos;

        public NFeA3Tests(ServicesFixture pServicos)
        {
            servicos = pServicos;
            // Called before each test, with the working folder the A3 class reads its files from.
            Start.Dlls(Directory.GetCurrentDirectory());
        }

        /// <summary>
        /// Every request goes out with municipality 5103403, environment 2, the fixed serial and
        /// password 1234; only the CNPJ, the action and the JSON body vary.
        /// </summary>
        static SafeNFeA3 A3(string cnpj, string action, object req) => new SafeNFeA3
        {
            cpfCnpj = cnpj, cMunicipio = "5103403", ambienteNFe = 2, serialNumber = Serial, senha = "1234", action = action, json = JsonConvert.SerializeObject(req)
        };
        static JObject Post(string cnpj, string action, object req) => JObject.Parse(A3(cnpj, action, req).rsPostA3());
        /// <summary>
        /// Runs the action expecting a local validation failure and returns just the exception
        /// message for comparison.
        /// </summary>
        static string Erro(string cnpj, string action, object req) => Assert.Throws<InvalidOperationException>(() => A3(cnpj, action, req).rsPostA3()).Message;
        /// <summary>
        /// Reply XML is returned as a Base64 string; this turns it back into text.
        /// </summary>
        static string Texto(JToken base64) => UtilsFormater.ToStringBase64((string)base64);

        /// <summary>An NFe as SafeNF.fGetXML makes it (the model serialised, infNFe with versao and Id="NFe"+key), in Base64.</summary>
        static string NFe(int nNF, string dest, out string chave)
        {
            // The invoice number is part of the key, so every nNF gives a different 44-digit key;
            // cDV below takes its last digit.
            chave = UtilsDF.GerarChaveAcessoNFe(51, new DateTime(2024, 5, 10), Emitente, "55", "1", nNF.ToString(), "1", "1234");
            var nfe = new NFeModel
            {
                infNFe = new Infnfe
                {
                    ide = new Ide { cUF = "51", cNF = "00001234", natOp = "VENDA", mod = "55", serie = "1", nNF = nNF.ToString(), dhEmi = "2024-05-10T10:00:00-04:00", tpNF = "1", idDest = "1", cMunFG = "5103403", tpImp = "1", tpEmis = "1", cDV = chave.Substring(43), tpAmb = "2", finNFe = "1", indFinal = "1", indPres = "1", procEmi = "0", verProc = "1.0" },
                    emit = new Emit { CNPJ = Emitente, xNome = "EMPRESA TESTE LTDA", IE = "131234567", CRT = "1" },
                    dest = new Dest { CNPJ = dest, xNome = "CLIENTE TESTE", indIEDest = "9" },
                    total = new Total { ICMSTot = new Icmstot { vBC = "0.00", vICMS = "0.00", vNF = "150.00" } },
                }
            };
            var sw = new StringWriter();
            new XmlSerializer(typeof(NFeModel)).Serialize(sw, nfe);
            string xml = sw.ToString();
            // Keeps only the text from "<infNFe>" through "</infNFe>", the 9 being that closing
            // tag's length; this needs the serialiser to write infNFe with no attributes.
            xml = xml.Substring(xml.IndexOf("<infNFe>"), xml.IndexOf("</infNFe>") + 9 - xml.IndexOf("<infNFe>"));
            // Wraps the fragment in NFe with the NF-e namespace and adds versao and Id="NFe"+key,
            // which the signature reference points at.
            xml = "<NFe xmlns=\"http://www.portalfiscal.inf.br/nfe\">" + xml.Replace("<infNFe>", $"<infNFe versao=\"4.00\" Id=\"NFe{chave}\">") + "</NFe>";
            // Line breaks are removed before encoding, so the text sent is one line.
            return UtilsFormater.ToBase64String(UtilsString.RemoveNewLines(xml));
        }

        static (string Chave, JObject Resp) Emitir(string dest, int nNF = 0)
        {
            // nNF 0 means "take the next free number"; a test passes its own number when it must
            // reuse it or know it in advance.
            string xml = NFe(nNF == 0 ? Interlocked.Increment(ref fNumero) : nNF, dest, out string chave);
            return (chave, Post(Emitente, "ENVIARSINCRONO", new { XML = xml }));
        }

        [Fact]
        public void EnviarSincronoAutorizaUmaVezEConsultarDaOStatus()
        {
            int nNF = Interlocked.Increment(ref fNumero);
            var (chave, r) = Emitir("11222333000181", nNF);
            // status 1 means authorised, and numero echoes the invoice number.
            Assert.Equal((1, "100 - Autorizado o uso da NF-e", nNF.ToString()), ((int)r["status"], (string)r["descricao"], (string)r["numero"]));
            var proc = new XmlDocument();
            proc.LoadXml(Texto(r["xml"]));
            // The returned document is the processed NF-e: the signed NFe together with the
            // protocol, whose nProt equals the protocol field of the reply.
            Assert.Equal("nfeProc", proc.DocumentElement.Name);
            Assert.Equal((string)r["protocolo"], proc.GetElementsByTagName("nProt")[0].InnerText);
            Assert.Equal("NFe" + chave, ((XmlElement)proc.GetElementsByTagName("infNFe")[0]).GetAttribute("Id"));
            Assert.Single(proc.GetElementsByTagName("Signature"));

            // Sending the same number again must be refused as a duplicate by the authority, seen
            // as status -1 rather than an exception.
            r = Emitir("11222333000181", nNF).Resp;
            Assert.Equal(-1, (int)r["status"]);
            Assert.StartsWith("204 - Rejeição: Duplicidade de NF-e", (string)r["descricao"]);

            var c = Post(Emitente, "CONSULTAR", new { chNFe = chave });
            Assert.Equal((100, (string)proc.GetElementsByTagName("nProt")[0].InnerText), ((int)c["status"], (string)c["protocolo"]));
            // A key that keeps the first 30 digits but changes the rest is still 44 digits long,
            // yet unknown to the server.
            Assert.Equal(217, (int)Post(Emitente, "CONSULTAR", new { chNFe = chave.Substring(0, 30) + "99999999999999" })["status"]);

            Assert.Equal("XML Vazio !", Erro(Emitente, "ENVIARSINCRONO", new { XML = "" }));
            Assert.Equal("Chave em branco !", Erro(Emitente, "CONSULTAR", new { chNFe = "" }));
            // An action name the class does not handle returns an empty string instead of
            // throwing.
            Assert.Equal("", A3(Emitente, "ENVIAR", new { }).rsPostA3());
        }

        [Fact]
        public void CartaCorrecaoECancelamentoPeloProtocoloAutorizado()
        {
            var (chave, r) = Emitir("11222333000181");
            string prot = (string)r["protocolo"];
            var evento = new { chNFe = chave, xCorrecao = "Corrigir o endereco de entrega", xDescEvento = "Carta de Correcao", nSeqEvento = "1", Data = "2024-05-10T11:00:00-04:00" };

            // "Endereco" has 8 characters, below the 15 the correction text needs, so the call
            // fails before anything is sent.
            Assert.Equal("Correção com menos de 15 caracteres !", Erro(Emitente, "CARTACORRECAO", new { chNFe = chave, xCorrecao = "Endereco", nSeqEvento = "1" }));
            var cce = Post(Emitente, "CARTACORRECAO", evento);
            Assert.Equal(1, (int)cce["status"]);
            string proc = Texto(cce["xml"]);
            // The reply XML starts with procEventoNFe version 1.00, the sent envEvento first.
            Assert.StartsWith("<procEventoNFe versao=\"1.00\"><envEvento", proc);
            Assert.Contains("<xCorrecao>Corrigir o endereco de entrega</xCorrecao>", proc);
            Assert.Contains($"<nProt>{cce["protocolo"]}</nProt>", proc);

            // A protocol with an extra leading digit is sent first so the authority refuses it as
            // different from the stored one.
            var cancelar = new { chNFe = chave, Protocolo = "1" + prot, xJust = "Pedido cancelado pelo cliente", nSeqEvento = "1", Data = "2024-05-10T12:00:00-04:00" };
            Assert.Equal("Justificativa com menos de 15 caracteres !", Erro(Emitente, "CANCELAR", new { chNFe = chave, xJust = "Cancelada" }));
            var c = Post(Emitente, "CANCELAR", cancelar);
            // The text keeps two spaces after "ERRO", as the code builds it.
            Assert.Equal((-1, "ERRO  222 Rejeição: Protocolo de Autorização de Uso difere do cadastrado"), ((int)c["status"], (string)c["descricao"]));

            // The same event again, this time with the real protocol of the authorisation.
            c = Post(Emitente, "CANCELAR", new { cancelar.chNFe, Protocolo = prot, cancelar.xJust, cancelar.nSeqEvento, cancelar.Data });
            Assert.Equal((1, "135 Evento registrado e vinculado a NF-e"), ((int)c["status"], (string)c["descricao"]));
            var ev = new XmlDocument();
            ev.LoadXml(Texto(c["xml"]));
            Assert.Equal(("110111", prot), (ev.GetElementsByTagName("tpEvento")[0].InnerText, ev.GetElementsByTagName("nProt")[0].InnerText));
            Assert.Single(ev.GetElementsByTagName("Signature"));
            // After cancellation the status query no longer reports the authorised status 100.
            Assert.Equal(101, (int)Post(Emitente, "CONSULTAR", new { chNFe = chave })["status"]);
        }

        [Fact]
        public void InutilizarUmaFaixaAindaNaoUsada()
        {
            // usado is the next number and livre is three past it, so usado+1 to usado+3 are
            // reserved for this test and never issued.
            int usado = Interlocked.Increment(ref fNumero), livre = Interlocked.Add(ref fNumero, 3);
            Emitir("11222333000181", usado);
            object Faixa(int ini, int fim) => new { Ano = "24", Modelo = "55", Serie = "1", NFIni = ini.ToString(), NFFin = fim.ToString(), xJust = "Falha no sistema de emissao" };

            // A range whose end is below its start is refused locally.
            Assert.Equal("Faixa de inutilização inválida !", Erro(Emitente, "INUTILIZAR", Faixa(livre, livre - 1)));
            var r = Post(Emitente, "INUTILIZAR", Faixa(usado, livre));
            // The range from usado to livre includes the issued usado, so the authority refuses
            // all of it.
            Assert.Equal((-1, "ERRO :  241 Rejeição: Um número da faixa já foi utilizado"), ((int)r["status"], (string)r["descricao"]));

            // usado+1 through usado+3 were never issued, so this range is accepted.
            r = Post(Emitente, "INUTILIZAR", Faixa(livre - 2, livre));
            Assert.Equal((1, "102 Inutilização de número homologado"), ((int)r["status"], (string)r["descricao"]));
            Assert.NotEmpty((string)r["protocolo"]);
            var inut = new XmlDocument();
            inut.LoadXml(Texto(r["xml"]));
            // The Id joins "ID", UF 51, year 24, the CNPJ, model 55, series 001 and both ends of
            // the range padded to 9 digits.
            Assert.Equal($"ID5124{Emitente}55001{livre - 2:000000000}{livre:000000000}", ((XmlElement)inut.GetElementsByTagName("infInut")[0]).GetAttribute("Id"));
            Assert.Single(inut.GetElementsByTagName("Signature"));
        }

        [Fact]
        public void DestinadasBuscarTratarManifestarEBaixar()
        {
            // A 14-character recipient made from "9" and a fresh 13-digit number, so its document
            // sequence starts empty in every run.
            string dest = "9" + Interlocked.Increment(ref fNumero).ToString("0000000000000");
            string chave = Emitir(dest).Chave;

            var busca = Post(dest, "BUSCARDESTINADAS", new { ultNSU = "0" });
            // With ultNSU 0 the search finds the one note just issued to this recipient.
            Assert.Equal((1, "138 Documento localizado"), ((int)busca["status"], (string)busca["descricao"]));
            var tratada = Post(dest, "TRATARDESTINADAS", new { XML = busca["xml"] });
            // TRATARDESTINADAS takes the search XML and returns the documents as JSON in Base64,
            // read here as OprDFeTratadaLog records.
            var docs = JsonConvert.DeserializeObject<OprDFeTratadaLog[]>(Texto(tratada["json"]));
            var doc = Assert.Single(docs);
            Assert.Equal((chave, 1m, dest, Emitente, "EMPRESA TESTE LTDA", 150m), (doc.Chave, doc.NSU, doc.CpfCnpj, doc.CNPJ, doc.Nome, doc.ValorNF));
            Assert.StartsWith("<resNFe", doc.DFeXML);
            // Asking again from NSU 1 finds nothing newer.
            busca = Post(dest, "BUSCARDESTINADAS", new { ultNSU = "1" });
            Assert.Equal((-1, "137 Nenhum documento localizado"), ((int)busca["status"], (string)busca["descricao"]));

            // the whole NF-e only after the recipient took notice of it
            Assert.Equal("Favor Manifestar o Documento !", (string)Post(dest, "DOWNLOADDESTINADAS", new { chNFe = chave })["descricao"]);
            var manifestar = new { chNFe = chave, tpEvento = "210210", xDescEvento = "Ciencia da Operacao", nSeqEvento = "1", Data = "2024-05-10T13:00:00-04:00" };
            // An xJust of 8 characters is refused locally, while the real request below sends no
            // xJust at all.
            Assert.Equal("Justificativa com menos de 15 caracteres !", Erro(dest, "MANIFESTAR", new { manifestar.chNFe, manifestar.tpEvento, xJust = "Importar" }));
            var m = Post(dest, "MANIFESTAR", manifestar);
            Assert.Equal((1, "135 Evento registrado e vinculado a NF-e"), ((int)m["status"], (string)m["descricao"]));

            var baixa = Post(dest, "DOWNLOADDESTINADAS", new { chNFe = chave });
            Assert.Equal(1, (int)baixa["status"]);
            Assert.StartsWith("<nfeProc", Texto(baixa["xml"]));
            Assert.Contains($"<chNFe>{chave}</chNFe>", Texto(baixa["xml"]));
            // An empty key fails locally as in CONSULTAR.
            Assert.Equal("Chave em branco !", Erro(dest, "DOWNLOADDESTINADAS", new { chNFe = "" }));
        }

        [Fact]
        public void MDFeNaoEncerradosEEncerramentoPeloInicio()
        {
            // A separate temporary folder holding what Start.Dlls copies there, so the MDF-e class
            // runs as its own process.
            string pasta = Start.Dlls(Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "mdfe-" + Guid.NewGuid().ToString("N"))).FullName);
            try
            {
                // Class name followed by name=value properties; the JSON and the method name are
                // appended for each call.
                string[] mdfe = { "SafeVeltatecNFeNFCeUtils.SafeMDFeA3", "cpfCnpj=12345678909", "municipio=5103403", "ambienteMDFe=2", "serialNumber=" + Serial, "senha=1234" };
                JObject Run(string metodo, object req) => JObject.Parse(Start.Run(pasta, mdfe.Concat(new[] { "json=" + JsonConvert.SerializeObject(req), metodo }).ToArray()).Saida);
                // The emitter field of this key is the CPF 12345678909 with zeros in front,
                // matching cpfCnpj.
                const string chave = "51240500012345678909580010000000071100000075";

                var r = Run("fConsultarNaoEnc", new { });
                Assert.Equal((1, "111 Consulta não encerrados localizou MDF-e nessa situação"), ((int)r["status"], (string)r["descricao"]));
                // Each open MDF-e is listed as key and protocol.
                Assert.Equal(new[] { chave + "|951240000000103" }, r["listaMDFeNaoEnc"].Select(m => m["Chave"] + "|" + m["Protocolo"]));

                var baixar = new { Chave = chave, Protocolo = "951240000000109", UF = "51", Municipio = "5103403", Data = "2024-05-11T08:00:00-04:00" };
                r = Run("fBaixar", baixar);
                Assert.Equal((-1, "ERRO  222 Rejeição: Protocolo de Autorização de Uso difere do cadastrado"), ((int)r["status"], (string)r["descricao"]));
                // The refused attempt leaves a LogErro file ending in -resp.xml in the folder.
                Assert.Contains(Directory.GetFiles(pasta), f => f.Contains("LogErro") && f.EndsWith("-resp.xml"));
                r = Run("fBaixar", new { baixar.Chave, Protocolo = "951240000000103", baixar.UF, baixar.Municipio, baixar.Data });
                Assert.Equal((1, "135 Evento registrado e vinculado a MDF-e"), ((int)r["status"], (string)r["descricao"]));
                Assert.Contains("<tpEvento>110112</tpEvento>", Texto(r["xml"]));

                // Once closed, the MDF-e no longer appears among the open ones, so the query
                // reports failure.
                Assert.Equal(-1, (int)Run("fConsultarNaoEnc", new { })["status"]);

                // the start, as the ERP sets the NF-e class up without a certificate
                var s = Start.Run(pasta, "SafeVeltatecNFeNFCeUtils.SafeNFeA3", "serialNumber=", "action=CONSULTAR", "json={}", "rsPostA3");
                // An empty serialNumber makes the run end with exit code 1 and this message,
                // without calling the authority.
                Assert.Equal((1, "Certificado não informado !"), (s.Codigo, s.Erro));
            }
            finally
            {
                // Removes the folder even when an assertion fails.
                Directory.Delete(pasta, true);
            }
        }
    }
}
