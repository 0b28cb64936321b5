using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using DraveMex;
using SafeVeltatecNFeNFCeUtils;
using Xunit;

namespace Tests
{
    // The jobs that call remote services, against the services stand-in (proxy for the fixed hosts, SMTP sink).
    [Collection("Services")]
    public class ServicosTests : IClassFixture<SqlServerFixture>
    {
        readonly ServicesFixture srv;
        readonly SqlServerFixture db;

        public ServicosTests(ServicesFixture pSrv, SqlServerFixture pDb)
        {
            srv = pSrv;
            db = pDb;
        }

        [Fact]
        public void ConsultasDeCepCnpjECpf()
        {
            string cep = new SafeConsultaCEP { CEP = "01001-000" }.GetCEP();
            Assert.StartsWith("<xml>", cep);
            Assert.Contains("Praça da Sé", cep);
            Assert.Contains("EMPRESA TESTE LTDA", new SafeConsultaCNPJ { CNPJ = "12.345.678/0001-95" }.GetCNPJ());
            Assert.StartsWith("<xml>", new SafeConsultaCPF { CPF = "529.982.247-25" }.GetCPF());

            var desconhecido = new SafeConsultaCEP { CEP = "99999-999" };
            Assert.ThrowsAny<Exception>(() => desconhecido.GetCEP());
            Assert.Contains("404", desconhecido.Erro);
        }

        [Fact]
        public void TabelasFiscaisSubstituemAsLinhasDaBase()
        {
            // Seeds an NCM the remote table does not have. After GetCadEFDNCM that NCM is gone, so
            // the download replaces the table's rows instead of adding to them.
            db.Executar("INSERT INTO TbCad_EFD_NCM (NCM, Descricao) VALUES ('99999999', 'antigo')");
            new SafeCadEFDNCM { bdServer = db.bdServer, bdName = "ERP", bdPassword = SqlServerFixture.Senha }.GetCadEFDNCM();
            Assert.Equal(0, db.Escalar("SELECT COUNT(*) FROM TbCad_EFD_NCM WHERE NCM = '99999999'"));
            Assert.Equal("Outros medicamentos em doses", db.Escalar("SELECT Descricao FROM TbCad_EFD_NCM WHERE NCM = '30049099'"));

            new SafeCadEFDCEST { bdServer = db.bdServer, bdName = "ERP", bdPassword = SqlServerFixture.Senha }.GetCadEFDCEST();
            Assert.True((int)db.Escalar("SELECT COUNT(*) FROM TbCad_EFD_CEST WHERE NCM <> ''") > 0);

            new SafeProdutosGuiaFarm { bdServer = db.bdServer, bdName = "ERP", bdPassword = SqlServerFixture.Senha }.GetProdutosGuiaFarm();
            Assert.Equal(12.5m, db.Escalar("SELECT PMC FROM ProdutosGuiaFarm WHERE EAN = '7890000000017'"));
        }

        [Fact]
        public void LiberacaoSisClienteRecusadoEBoletosEmAberto()
        {
            var lib = new SafeLiberacaoSis { ConectionString = db.ConnectionString(), cnpj = "12.345.678/0001-95" };
            Assert.Equal("ERRO - Cadastro Cliente não foi localizado ou está Bloqueado !", lib.GetCliente());

            // The original culture is saved and put back in finally, so a failing assertion does
            // not leave pt-BR on the test thread.
            CultureInfo cultura = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("pt-BR"); // the ERP machines' culture
            try
            {
                db.Executar("INSERT INTO Empr_PagF (NossoNumero, Valor) VALUES ('ANTIGO', 1)");
                Assert.Equal("OK", lib.GetFinanceiro());
                Assert.Equal(0, db.Escalar("SELECT COUNT(*) FROM Empr_PagF WHERE NossoNumero = 'ANTIGO'"));
                Assert.Equal(2, db.Escalar("SELECT COUNT(*) FROM Empr_PagF"));
                Assert.Equal(new DateTime(2026, 5, 10), db.Escalar("SELECT DataVencimento FROM Empr_PagF WHERE NossoNumero = '00012345'"));

                lib.cnpj = "11222333000181"; // no boletos in the first company: the code asks the second
                Assert.Equal("OK", lib.GetFinanceiro());
                // Escalar reads only the first row, which must now carry the second company's
                // value.
                Assert.Equal(99.9m, db.Escalar("SELECT Valor FROM Empr_PagF"));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = cultura;
            }
        }

        [Fact]
        public void RestSharpPostaOJsonNaUrl()
        {
            string resp = new SafeRestSharp { url = srv.BaseUrl + "/coreapi/api/CadEFDNCM", json = "{}" }.rsPost();
            Assert.Contains("\"NCM\"", resp);
        }

        [Fact]
        public void EmailChegaComCopiasRespostaEAnexo()
        {
            // Anexos lists a real temp file and a path that does not exist. The send must still
            // succeed, and only the real file's name is checked in the message.
            string anexo = Path.GetTempFileName();
            File.WriteAllText(anexo, "conteudo do anexo");
            var email = new SafeEmail
            {
                smtpHost = "127.0.0.1", smtpPort = srv.SmtpPort, smtpUser = "u", smtpPassword = "p",
                Remetente = "nfe@empresa.example", RemetenteName = "Empresa", RemetenteResposta = "resposta@empresa.example",
                Destinatario = "a@cliente.example;b@cliente.example", DestinatarioCC = "cc@cliente.example", DestinatarioCCo = "cco@cliente.example",
                Assunto = "NF-e 123", Mensagem = "<p>Segue a NF-e</p>", Anexos = anexo + ";/nao/existe.pdf",
            };
            Assert.StartsWith("Mensagem enviada para a@cliente.example;b@cliente.example", email.EnviaEmail());
            // MailFolder is shared by the whole collection, so the message is picked by its
            // subject, and Single fails if none or several match.
            string eml = File.ReadAllText(Directory.GetFiles(srv.MailFolder).Single(f => File.ReadAllText(f).Contains("NF-e 123")));
            foreach (string rcpt in new[] { "a@", "b@", "cc@", "cco@" })
                Assert.Contains("X-Envelope-To: <" + rcpt + "cliente.example>", eml);
            Assert.Contains("Reply-To:", eml);
            Assert.Contains(Path.GetFileName(anexo), eml);

            // The same object is reused with only the subject emptied. EnviaEmail must then throw
            // a plain Exception whose message starts with this text.
            email.Assunto = "";
            Assert.StartsWith("Email Assunto Vazio !", Assert.Throws<Exception>(() => email.EnviaEmail()).Message);
        }

        [Fact]
        public void SngpcValidaEnviaEConsultaOArquivo()
        {
            var sngpc = new SafeSNGPC { Usuario = "RT@FarmaciaTeste.com.br", Senha = "Teste@123", CNPJ = "12345678000195" };
            Assert.Equal("Usuário validado com sucesso", sngpc.ValidarUsuario());

            // A random file under the temp folder, with an upper-case .XML extension, holds a
            // message with a CRLF and a tab between its tags.
            sngpc.Arquivo = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".XML");
            File.WriteAllText(sngpc.Arquivo, "<mensagemSNGPC>\r\n\t<cabecalho><cnpjEmissor>12345678000195</cnpjEmissor></cabecalho>\r\n</mensagemSNGPC>");
            string recibo = sngpc.EnviaArquivo();
            Assert.DoesNotContain("ERRO", recibo);
            // The expected hash is the MD5 of the same XML with the CRLF and tab removed, written
            // as hex without dashes. The receipt must contain it, in either letter case.
            using (var md5 = System.Security.Cryptography.MD5.Create())
                sngpc.Hash = BitConverter.ToString(md5.ComputeHash(System.Text.Encoding.ASCII.GetBytes(
                    "<mensagemSNGPC><cabecalho><cnpjEmissor>12345678000195</cnpjEmissor></cabecalho></mensagemSNGPC>"))).Replace("-", "");
            Assert.Contains(sngpc.Hash, recibo, StringComparison.OrdinalIgnoreCase);
            // Querying with the real hash and with a hash of 00 must give different answers, so
            // the query depends on Hash.
            Assert.NotEqual(sngpc.ConsultaDadosArquivo(), new SafeSNGPC { Usuario = sngpc.Usuario, Senha = sngpc.Senha, CNPJ = sngpc.CNPJ, Hash = "00" }.ConsultaDadosArquivo());

            sngpc.Senha = "errada";
            Assert.NotEqual("Usuário validado com sucesso", sngpc.ValidarUsuario());
        }

        [Fact]
        public void NfseLoteRecebeNumeroParaCadaRps()
        {
            // The method reads its lote from a fixed Windows path: under Mono one file of that literal name in the working folder.
            File.WriteAllText(Path.Combine(Environment.CurrentDirectory, @"D:\VeltatecAPI\NFSe\11222333000181\Assinada\11222333000181_RPS_1_1.xml"),
                "<EnviarLoteRpsSincronoEnvio xmlns=\"http://www.betha.com.br/e-nota-contribuinte-ws\"><LoteRps versao=\"2.02\"><NumeroLote>1</NumeroLote>" +
                "<CpfCnpj><Cnpj>11222333000181</Cnpj></CpfCnpj><QuantidadeRps>1</QuantidadeRps><ListaRps><Rps><InfDeclaracaoPrestacaoServico>" +
                "<Rps><IdentificacaoRps><Numero>" + DateTime.Now.Ticks + "</Numero><Serie>1</Serie></IdentificacaoRps></Rps></InfDeclaracaoPrestacaoServico></Rps>" +
                "</ListaRps></LoteRps></EnviarLoteRpsSincronoEnvio>");
            // The empty argument still sends the lote file written above. DateTime.Now.Ticks gives
            // its RPS a new number on each run. The response must hold a CompNfse and no
            // ListaMensagemRetorno element.
            string resposta = WebServices.SendRequestApiacasMT("");
            Assert.Contains("<CompNfse>", resposta);
            Assert.DoesNotContain("ListaMensagemRetorno", resposta);
        }
    }
}
