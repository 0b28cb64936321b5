/*
 * Tests build NF-e data from ERP rows through SafeNF, as JSON and as XML authorised by SafeNFeA3,
 * then render DANFE PDFs, search destined NF-e and convert Base64. NF 1 and NF 2 are seeded in ERP
 * once and shared by every test. XML() follows the same order of calls as the ERP: GetJson, then
 * fConfigEmpresa, then fGetXML on the Base64 JSON. The destined search is observed by hooking the
 * services' Recebido event instead of reading any result.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using Dapper;
using MelvaNo.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SafeVeltatecNFeNFCeUtils;
using Xunit;

namespace Tests
{
    // SafeNF: the NF-e of the ERP's rows as JSON and XML, its DANFE, Base64 and the destined NF-e search.
    [Collection("Services")]
    public class SafeNFTests : IClassFixture<SqlServerFixture>, IDisposable
    {
        /// <summary>
        /// Windows-style folder for generated PDFs, appended to the temporary folder so the files
        /// land under it.
        /// </summary>
        const string Pdf = "C:\\Alpha\\NFe\\PDF\\";
        readonly SqlServerFixture db;
        readonly ServicesFixture servicos;
        /// <summary>
        /// Trailing slash so Pdf and file names can be concatenated directly.
        /// </summary>
        readonly string pasta = Path.Combine(Path.GetTempPath(), "safenf-" + Guid.NewGuid().ToString("N")) + "/";

        public SafeNFTests(SqlServerFixture pDb, ServicesFixture pServicos)
        {
            db = pDb;
            servicos = pServicos;
            Start.Dlls(Directory.GetCurrentDirectory());
            Directory.CreateDirectory(pasta + Pdf);
            // The seed runs only while NotasFiscaisPropria is empty, so later instances reuse the
            // rows the first one wrote.
            if (Convert.ToInt32(db.Escalar("SELECT COUNT(*) FROM NotasFiscaisPropria")) > 0) return;
            // NF 1: a customer, two items (CST 00 and 41), a boleto and a carrier; NF 2: a drug (NCM 3001) and a
            // fuel item (CFOP 1651), without carrier
            db.Executar(@"INSERT INTO Empresa (Codigo, CGC, InscricaoEstadual, CNAE, Razao, Fantasia, Endereco, Numero, Bairro, Cidade, UF, CEP, Fone,
                  CertificadoSerialNumber, CertificadoSenha, AmbienteNFe, NFeFuso, NFeFatura)
                VALUES (1, '12.345.678/0001-95', '13.123.456-7', '4771701', 'EMPRESA TESTE LTDA', 'TESTE', 'RUA A', '100', 'CENTRO', 'CUIABA', 'MT', '78000-000', '(65) 3333-4444',
                  '1A2B3C4D5E6F7081', '1234', 2, '-04:00', 1);
                INSERT INTO UFsIBGE VALUES (51, 'MT');
                INSERT INTO Cidade VALUES (5103403, 'CUIABA', 'MT');
                INSERT INTO NaturezaOper (Codigo, Descricao) VALUES (5102, 'VENDA DE MERCADORIA');
                INSERT INTO Clientes (Codigo, [CPF ou CGC], Descricao, Inscricao, Fone, CEP, CidadeIBGE, Endereco, Numero, Bairro, Cidade, Estado)
                VALUES (1, '11.222.333/0001-81', 'CLIENTE TESTE', '13.200.000-0', '6533335555', '78010000', '5103403', 'AV B', '200', 'PORTO', 'CUIABA', 'MT');
                INSERT INTO Transportadora VALUES (1, 'TRANSPORTES TESTE', '98.765.432/0001-98', 'ISENTO', 'RUA C 1', 'CUIABA', 'MT');
                INSERT INTO NotasFiscaisPropria (Cod, Modelo, Serie, NumeroNF, Cliente, EntradaSaida, NaturezaOper, NFeFinalidade, RegimeTributario, Emissao, FreteConta, Transportador, Qtd, Especie, PesoLiquido, PesoBruto)
                VALUES (1, '55', 1, 7000001, 1, 'S', 5102, '1', 'REGIME NORMAL', '2024-05-10 10:00:00', 0, 1, 2, 'CX', 10, 11),
                       (2, '55', 1, 7000002, 1, 'S', 5102, '1', 'REGIME NORMAL', '2024-05-10 10:00:00', 1, 0, 1, '', 1, 1);
                INSERT INTO NotasFiscaisPropriaCobranca VALUES (1, '15', 130, '2024-06-10', NULL), (2, '01', 36, '2024-05-10', NULL);
                INSERT INTO Produtos (Codigo, NCM, OrigemMercadoria) VALUES (10, '22021000', 0), (11, '30012090', 0);
                INSERT INTO NFItemsPropria (Cod, Modelo, Serie, NumeroNF, ClienteItens, Produto, Descricao, Unidade, CFOP, STributaria, Qtd, PrecoBruto, ValorTotalLiquido,
                  BaseICMS, ICMS, ICMSVlr, CSTPIS, PIS, BasePIS, PISVlr, CSTCOFINS, COFINS, BaseCOFINS, COFINSVlr)
                VALUES (1, '55', 1, 7000001, 1, 10, 'REFRIGERANTE', 'UN', '5102', '000', 2, 50, 100, 100, 17, 17, '01', 1.65, 100, 1.65, '01', 7.6, 100, 7.6),
                       (2, '55', 1, 7000001, 1, 11, 'SORO', 'UN', '5102', '041', 1, 30, 30, 0, 0, 0, '07', 0, 0, 0, '07', 0, 0, 0),
                       (3, '55', 1, 7000002, 1, 11, 'SORO', 'UN', '5102', '041', 1, 30, 30, 0, 0, 0, '07', 0, 0, 0, '07', 0, 0, 0),
                       (4, '55', 1, 7000002, 1, 10, 'OLEO DIESEL', 'L', '1651', '041', 1, 6, 6, 0, 0, 0, '07', 0, 0, 0, '07', 0, 0, 0);");
        }

        public void Dispose() => Directory.Delete(pasta, true);

        /// <summary>SafeNF through the start, as the ERP uses it, with the database's properties.</summary>
        (int Codigo, string Saida, string Erro) Run(params string[] args) =>
            Start.Run(pasta, new[] { "SafeVeltatecNFeNFCeUtils.SafeNF", "bdServer=" + db.bdServer, "bdName=ERP", "bdPassword=" + SqlServerFixture.Senha }.Concat(args).ToArray());

        /// <summary>
        /// Direct instance for NF code cod, without the run wrapper, for tests that call methods in
        /// sequence.
        /// </summary>
        SafeNF NF(int cod) => new SafeNF { bdServer = db.bdServer, bdName = "ERP", bdPassword = SqlServerFixture.Senha, CodNF = cod };

        /// <summary>
        /// Extracts the PDF's text with pdftotext writing to standard output, which the assertions
        /// search.
        /// </summary>
        static string PdfTexto(string arquivo)
        {
            using (var p = Process.Start(new ProcessStartInfo("pdftotext", $"'{arquivo}' -") { UseShellExecute = false, RedirectStandardOutput = true }))
                return p.StandardOutput.ReadToEnd();
        }

        [Fact]
        public void GetJsonMontaANFeDasLinhasDoERP()
        {
            var r = Run("CodNF=1", "GetJson");
            // The error text is the assertion message, so a failing run shows why.
            Assert.True(r.Codigo == 0, r.Erro);
            var nfe = JsonConvert.DeserializeObject<NFeModel>(r.Saida).infNFe;

            // Punctuation is stripped from the customer's CGC '11.222.333/0001-81'.
            Assert.Equal("11222333000181", nfe.dest.CNPJ);
            Assert.Equal("00", nfe.det[0].imposto.ICMS.ICMS00.CST);
            Assert.Equal("41", nfe.det[1].imposto.ICMS.ICMS40.CST);
            // vProd per item is Qtd × price (2 × 50 = 100.00, 1 × 30 = 30.00); the totals sum them
            // to 130.00, and ICMS is only the first item's 17.00.
            Assert.Equal(new[] { "100.00", "30.00" }, nfe.det.Select(d => d.prod.vProd));
            Assert.Equal(("130.00", "130.00", "17.00"), (nfe.total.ICMSTot.vProd, nfe.total.ICMSTot.vNF, nfe.total.ICMSTot.vICMS));
            // The charge row's type 15 with 130 becomes a single payment detail, and also the
            // single duplicata below.
            Assert.Equal(("15", "130.00"), (nfe.pag[0].detPag.Single().tPag, nfe.pag[0].detPag[0].vPag));
            Assert.Equal("130.00", nfe.cobr.dup.Single().vDup);
            Assert.Equal(("TRANSPORTES TESTE", "98765432000198"), (nfe.transp.transporta.xNome, nfe.transp.transporta.CNPJ));
            // NCM 22021000 is not a drug, so no batch group is built.
            Assert.Null(nfe.det[0].prod.rastro);

            r = Run("CodNF=99", "GetJson");
            // A missing NF ends with code 1 and the message as error text.
            Assert.Equal((1, "NFe não existe !"), (r.Codigo, r.Erro));
        }

        [Fact]
        public void GetJsonMedicamentoCombustivelENFeSemTransportador()
        {
            var nfe = JsonConvert.DeserializeObject<NFeModel>(NF(2).GetJson()).infNFe;
            // the first entry of each list counts: NCM 3001 is a drug (batch and ANVISA code), CFOP 1651 a fuel
            Assert.Equal(("99999", "ISENTO"), (nfe.det[0].prod.rastro.Single().nLote, nfe.det[0].prod.med.cProdANVISA));
            // The second item uses CFOP 1651, which marks fuel even though its product has the
            // soft-drink NCM.
            Assert.Equal("320101001", nfe.det[1].prod.comb.cProdANP);
            Assert.Null(nfe.det[0].prod.comb);
            // without a carrier and with a CFOP that is not a fuel's, the recipient is not made the carrier
            Assert.Equal("O MESMO", nfe.transp.transporta.xNome);
            Assert.Null(nfe.transp.transporta.CNPJ);
            // Payment type 01 for 36.00 (30 + 6); no cobr group is built for this NF, while NF 1
            // got one.
            Assert.Equal(("01", "36.00"), (nfe.pag[0].detPag.Single().tPag, nfe.pag[0].detPag[0].vPag));
            Assert.Null(nfe.cobr);
        }

        /// <summary>The NF-e XML of NF 1 as the ERP's .NET side makes it: GetJson, fConfigEmpresa, fGetXML.</summary>
        OprGerarXMLResp XML(Func<string, string> pAjuste = null)
        {
            // fConfigEmpresa has to run after GetJson and before fGetXML; pAjuste may edit the
            // JSON in between.
            var nf = NF(1);
            string json = (pAjuste ?? (j => j))(nf.GetJson());
            nf.fConfigEmpresa();
            return nf.fGetXML(Convert.ToBase64String(Encoding.UTF8.GetBytes(json)));
        }

        [Fact]
        public void fGetXMLGeraONFeQueASefazAutoriza()
        {
            var resp = XML();
            Assert.Equal(1, resp.status);
            // Key trace: 51 (MT) + 2405 (May 2024) + CNPJ 12345678000195 + model 55 + series 001 +
            // number 007000001 + emission type 1 + eight-digit code; only the check digit is left
            // free.
            Assert.Matches("^5124051234567800019555001007000001101522850[0-9]$", resp.chave);
            var doc = new XmlDocument();
            doc.LoadXml(Encoding.UTF8.GetString(Convert.FromBase64String(resp.xml)));
            // The infNFe Id is "NFe" followed by the 44-digit key.
            Assert.Equal("NFe" + resp.chave, doc.DocumentElement["infNFe"].GetAttribute("Id"));
            Assert.Equal("130.00", doc.GetElementsByTagName("vNF")[0].InnerText);
            // the NF-e issue's ENVIARSINCRONO gets it authorised by the authority's stand-in
            var a3 = new SafeNFeA3 { cpfCnpj = "12345678000195", cMunicipio = "5103403", ambienteNFe = 2, serialNumber = "1A2B3C4D5E6F7081", senha = "1234", action = "ENVIARSINCRONO", json = JsonConvert.SerializeObject(new { XML = resp.xml }) };
            Assert.Equal("100 - Autorizado o uso da NF-e", (string)JObject.Parse(a3.rsPostA3())["descricao"]);

            // Blanking the recipient's city code makes fGetXML fail with status -1 and a
            // validation message instead of an XML.
            resp = XML(j => { var o = JObject.Parse(j); o["infNFe"]["dest"]["enderDest"]["cMun"] = ""; return o.ToString(); });
            Assert.Equal((-1, "[Municipio] destinatario vazio !\n"), (resp.status, resp.descricao));
        }

        [Fact]
        public void GetPDFEGetPDFXMLGravamODanfe()
        {
            var resp = XML();
            string xml = Encoding.UTF8.GetString(Convert.FromBase64String(resp.xml));
            // Stores the key and XML on NF 1 so GetPDF can build the DANFE from the row alone.
            using (var con = new SqlConnection(db.ConnectionString()))
                con.Execute("UPDATE NotasFiscaisPropria SET NFeNumero = @chave, NFeXMLDestinatario = @xml WHERE Cod = 1", new { resp.chave, xml });

            var r = Run("CodNF=1", "GetPDF");
            Assert.True(r.Codigo == 0, r.Erro);
            // The DANFE is named after the key, inside the PDF folder.
            string texto = PdfTexto(pasta + Pdf + "/" + resp.chave + ".pdf");
            // Spaces are removed because the extracted text may split the key into groups.
            Assert.Contains(resp.chave, texto.Replace(" ", ""));
            Assert.Contains("Valor Total da Nota: 130.00", texto);

            // GetPDFXML takes the XML itself and uses chave only as the file name.
            r = Run("jsonReq=" + xml, "chave=previa", "IsPreview=true", "GetPDFXML");
            Assert.True(r.Codigo == 0, r.Erro);
            Assert.Contains(resp.chave, PdfTexto(pasta + Pdf + "/previa.pdf").Replace(" ", ""));
            // A chave containing a path segment is refused before any file is written.
            r = Run("jsonReq=" + xml, "chave=../previa", "GetPDFXML");
            Assert.Equal((1, "Chave de acesso inválida !"), (r.Codigo, r.Erro));
        }

        [Fact]
        public void GetBuscarDestinadaPeloServicoEPeloA3()
        {
            // Collects the requests the services receive for either destined-NF-e route; the lock
            // guards the list because the handler may run on another thread.
            var pedidos = new List<Services.Pedido>();
            Action<Services.Pedido> ver = p => { if (p.Caminho.Contains("BuscarDestinadas") || p.Caminho.Contains("DistribuicaoDFe")) lock (pedidos) pedidos.Add(p); };
            Services.Servicos.Recebido += ver;
            try
            {
                // With an A1 certificate the search goes as JSON to the REST service.
                db.Executar("UPDATE Empresa SET CertificadoIsA3 = 0");
                var r = Run("HostRest=" + servicos.BaseUrl + "/", "jsonReq={\"CpfCnpj\":\"12345678000195\",\"ultNSU\":\"7\"}", "GetBuscarDestinada");
                Assert.True(r.Codigo == 0, r.Erro);
                // With CertificadoIsA3 = 1 the search is sent as SOAP; jsonReq carries only the
                // NSU, so the CNPJ comes from the company.
                db.Executar("UPDATE Empresa SET CertificadoIsA3 = 1");
                var nf = NF(1);
                nf.jsonReq = "{\"ultNSU\":\"5\"}";
                nf.GetBuscarDestinada();
            }
            finally
            {
                Services.Servicos.Recebido -= ver;
                // The flag is reset even on failure, since the seeded company is shared with the
                // other tests.
                db.Executar("UPDATE Empresa SET CertificadoIsA3 = 0");
            }
            Assert.Equal(2, pedidos.Count);
            var rest = JObject.Parse(pedidos[0].Corpo);
            Assert.Equal(("/BuscarDestinadas", "12345678000195", "7"), (pedidos[0].Caminho, (string)rest["CpfCnpj"], (string)rest["ultNSU"]));
            var soap = new XmlDocument();
            soap.LoadXml(pedidos[1].Corpo);
            // The company's CGC '12.345.678/0001-95' becomes 12345678000195 and NSU 5 is
            // left-padded to 15 digits.
            Assert.Equal(("12345678000195", "000000000000005"), (soap.GetElementsByTagName("CNPJ")[0].InnerText, soap.GetElementsByTagName("ultNSU")[0].InnerText));
        }

        [Fact]
        public void GetBase64EGetStringBase64()
        {
            // The text is encoded as UTF-8, so the two-byte "º" is part of the Base64 shown.
            var r = Run("base64=Nota fiscal nº 1", "GetBase64");
            Assert.Equal((0, "Tm90YSBmaXNjYWwgbsK6IDE="), (r.Codigo, r.Saida));
            Assert.Equal("Nota fiscal nº 1", new SafeNF { base64 = r.Saida }.GetStringBase64());
            // With base64 unset the result is an empty string, not an error.
            Assert.Equal("", new SafeNF().GetBase64());
        }
    }
}
