/*
 * Integration tests drive SafeECommerce and SafeIMendes against the HTTP services of
 * ServicesFixture and SQL Server databases from SqlServerFixture. Each test either sets properties
 * on a fresh instance and calls its methods, or goes through Start.Run with name=value properties
 * followed by the method name. It then checks the rows written, read back through Linha, or the
 * state the gateway returns. Several tests point bdName at other databases (LOJA2, DALVATO,
 * SEMLOJA, NUNCA, VAZIO) so that company rows can differ without touching ERP.
 */
using System;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Linq;
using DraveMex;
using Newtonsoft.Json.Linq;
using SafeVeltatecNFeNFCeUtils;
using Xunit;

namespace Tests
{
    // SafeECommerce against the e-commerce gateway stand-in (store "Tray" of stubs/Services/data/ecommerce.json) and the
    // ERP tables; what reaches the platform is read back from the gateway itself.
    [Collection("Services")]
    public class SafeECommerceTests : IClassFixture<SqlServerFixture>
    {
        /// <summary>
        /// Access fields spliced between braces by Plataforma; they match the Empresa row that the
        /// constructor inserts, so the gateway answers for the same store the class under test logs
        /// into.
        /// </summary>
        const string Acesso = "\"Provider\":\"Tray\",\"Login\":\"loja.tray\",\"Senha\":\"s3nh@Tray\",\"Token\":\"9f8e7d6c5b4a\"";
        readonly SqlServerFixture db;
        readonly ServicesFixture servicos;

        public SafeECommerceTests(ServicesFixture pServicos, SqlServerFixture pDb)
        {
            servicos = pServicos;
            db = pDb;
            // xUnit builds a new instance for each test, so every test starts with exactly one
            // company and three products; product 30 has an empty EAN and a zero e-commerce price.
            db.Executar("DELETE FROM Empresa; INSERT INTO Empresa (Codigo,eCommerce,eCommerce_Tray,eCommerceLogin,eCommerceSenha,eCommerceToken) VALUES (1,1,1,'loja.tray','s3nh@Tray','9f8e7d6c5b4a');" +
                        " DELETE FROM Produtos; INSERT INTO Produtos (Codigo,Numero,Descricao,EAN,PrecoVendaECommerce,QtdEstoque) VALUES" +
                        " (10,'10','ACHOCOLATADO EM PO 400G','7891000100103',12.5,48), (20,'CAF-20','CAFETEIRA ELETRICA','7898357410015',149.9,7), (30,'30','SACOLA','',0,100)");
        }

        /// <summary>
        /// The banco argument only changes bdName, which lets a test run the class against a
        /// database with a different or missing Empresa row.
        /// </summary>
        SafeECommerce Loja(string banco = "ERP") => new SafeECommerce { HostRest = servicos.BaseUrl + "/", bdServer = db.bdServer, bdName = banco, bdPassword = SqlServerFixture.Senha };

        /// <summary>
        /// Posts the access JSON to a gateway path and parses the answer, so assertions see what
        /// the platform holds rather than what the class reports.
        /// </summary>
        JObject Plataforma(string caminho) => JObject.Parse(WebServices.SendPost("{" + Acesso + "}", servicos.BaseUrl + "/" + caminho));

        /// <summary>The first row's columns as text (invariant), joined by '|'.</summary>
        public static string Linha(SqlServerFixture db, string sql, string banco = "ERP")
        {
            // Connection and command come from the fixture's connection string for the chosen
            // database; with no row the method returns null.
            using (SqlConnection con = new SqlConnection(db.ConnectionString(banco)))
            {
                con.Open();
                SqlDataReader r = new SqlCommand(sql, con).ExecuteReader();
                // Invariant culture makes the text predictable: a datetime of 2024-05-10 14:32
                // becomes "05/10/2024 14:32:00", decimals keep the column's scale ("25.9000"), and
                // DBNull becomes "".
                return r.Read() ? string.Join("|", Enumerable.Range(0, r.FieldCount).Select(i => Convert.ToString(r[i], CultureInfo.InvariantCulture))) : null;
            }
        }

        [Fact]
        public void SearchPedidosGravaPedidosItensEClientes()
        {
            db.Executar("DELETE FROM VendasECommerce; DELETE FROM VendasECommerceItens; DELETE FROM Clientes");
            // Runs the class by its ProgId as the ERP does: property assignments as name=value,
            // then the method to call; the null first argument means no working folder.
            var r = Start.Run(null, "SafeVeltatecNFeNFCeUtils.SafeECommerce", "HostRest=" + servicos.BaseUrl + "/", "bdServer=" + db.bdServer, "bdName=ERP",
                              "bdPassword=" + SqlServerFixture.Senha, "dataInicio=2024-04-01", "SearchPedidos");
            // Success is exit code 0 with empty error text.
            Assert.Equal((0, ""), (r.Codigo, r.Erro));

            // 5001 and 5002 are from 2024-04-01 on, 5003 is older; the dates "0000-00-00 ..." stay empty
            Assert.Equal("5001|5002", Linha(db, "SELECT MIN(Codigo), MAX(Codigo) FROM VendasECommerce"));
            // Columns in query order; DataPagamento is empty because the order's zero date is
            // stored as NULL, and the last field is the number of instalments.
            Assert.Equal("TR-5001|A1B2C3|05/10/2024 14:32:00||SEDEX|25.9000|190.8000|Cartão de crédito|3", Linha(db,
                "SELECT Controle1, Controle2, DataPedido, DataPagamento, FreteTipo, FreteValor, Total, FormaPagamento, FormaPagamentoParcelas FROM VendasECommerce WHERE Codigo = 5001"));
            // the item's product: by Numero ("10"), else by the digits of the reference as Codigo ("20")
            Assert.Equal("2|10|20", Linha(db, "SELECT COUNT(*), MIN(Produto), MAX(Produto) FROM VendasECommerceItens WHERE Codigo = 5001"));
            // Net value 139.9 and stock 6 differ from the Produtos row (149.9 and 7), so these
            // fields are not copied from the catalogue.
            Assert.Equal("CAF-ELE|139.9000|6.000", Linha(db, "SELECT SKU, ValorLiquido, EstoqueQtd FROM VendasECommerceItens WHERE Codigo = 5001 AND Produto = 20"));

            // one customer for both orders: the later order's data, its empty birth date left as it was
            Assert.Equal("1|1|1", Linha(db, "SELECT (SELECT COUNT(*) FROM Clientes), MIN(Cliente), MAX(Cliente) FROM VendasECommerce"));
            // Read in [CPF ou CGC], Descricao, [Data Nascimento], CidadeIBGE, Perimetro, Estado
            // order; the birth date shows month first because of the invariant culture.
            Assert.Equal("12345678909|Maria da Silva Souza|07/20/1985 00:00:00|3550308|Apto 12|SP", Linha(db,
                "SELECT [CPF ou CGC], Descricao, [Data Nascimento], CidadeIBGE, Perimetro, Estado FROM Clientes"));
        }

        [Fact]
        public void ProdutosCriaBuscaEAtualizaPrecoEEstoque()
        {
            db.Executar("INSERT INTO ProdutosFoto (Produto, Arq) VALUES (20, X'010203')");
            var loja = Loja();
            loja.SearchProdutos();
            // TR-10 is the platform's code for a product already linked to product 10; its cost
            // 7.8 comes from the platform, since Produtos has no cost column set.
            Assert.Equal("10|12.5000|7.8000|48.000", Linha(db, "SELECT Produto, PrecoVenda, PrecoCusto, Estoque FROM ProdutosECommerce WHERE Codigo = 'TR-10'"));

            // only the offered product whose reference the platform lacks, with its photo
            loja.CreateProdutos();
            // Product 20 is the one created, with its Numero as reference; product 30, priced 0
            // and without EAN, is not sent.
            var novo = Plataforma("Produtos")["Produtos"].Single(p => (string)p["codigo"] == "20");
            Assert.Equal("CAF-20|149.90|7|AQID", $"{novo["referencia"]}|{novo["precoVenda"]}|{novo["estoque"]}|{novo["imagens"][0]["imagem"]}");
            // Two products afterwards: the one that was already there plus the one just created.
            Assert.Equal(2, Plataforma("Produtos")["Produtos"].Count());

            // The properties stay on the instance, so UpdateEstoque below reuses produto = "20"
            // together with the new qtdEstoque.
            loja.produto = "20";
            loja.precoCusto = "98.50";
            loja.precoVenda = "139.90";
            loja.UpdatePrecos();
            loja.qtdEstoque = "5";
            loja.UpdateEstoque();
            // Searching again refreshes ProdutosECommerce; the created product's platform code is
            // "20", so the row is keyed by that code.
            loja.SearchProdutos();
            Assert.Equal("20|139.9000|98.5000|5.000", Linha(db, "SELECT Produto, PrecoVenda, PrecoCusto, Estoque FROM ProdutosECommerce WHERE Codigo = '20'"));

            // token DRABEREL: a reference "3.12" is product 12 of the database DALVATO
            db.Executar("INSERT INTO Empresa (Codigo,eCommerce,eCommerce_Woo,eCommerceLogin,eCommerceSenha,eCommerceToken) VALUES (1,1,1,'drab.woo','w00#Senha','DRABEREL')", "LOJA2");
            // Product 12 exists only in DALVATO, the database that the reference prefix points to.
            db.Executar("INSERT INTO Produtos (Codigo, Numero) VALUES (12, 'P12')", "DALVATO");
            Loja("LOJA2").SearchProdutos();
            Assert.Equal("12|3.12", Linha(db, "SELECT Produto, Referencia FROM ProdutosECommerce WHERE Codigo = 'WC-77'", "LOJA2"));
        }

        [Fact]
        public void PedidoPagoAteConcluidoECanceladoChegamAPlataforma()
        {
            // Order 5002 carries the payment, NF-e and tracking fields that the phase calls send;
            // 5003 carries only a cancellation reason.
            db.Executar("DELETE FROM VendasECommerce; INSERT INTO VendasECommerce (Codigo,envCodigo_Pagamento,envConferencia_Pagamento,envObs_Pagamento,envNFeChave,envNFEmissao,envNFEXML,envFreteRastreio)" +
                        " VALUES (5002,'PIX-778899','E2E123','Pago via Pix','35240412345678000195550010000001231000012344','2024-04-21','<nfeProc/>','BR123456789BR');" +
                        " INSERT INTO VendasECommerce (Codigo,MotivoCancelado) VALUES (5003,'Cliente desistiu')");
            var loja = Loja();
            // Phases are sent in the order a sale moves through them, each a separate call on the
            // same idPedido.
            loja.idPedido = "5002";
            loja.PedidoPago();
            loja.PedidoSeparacao();
            loja.PedidoNFe();
            loja.PedidoEntrega();
            loja.PedidoConcluido();
            loja.idPedido = "5003";
            loja.PedidoCancelado();

            var pedidos = Plataforma("pedidos")["Pedidos"]["pedidos"];
            // The gateway's order list is searched by numeric id, so each order is checked on its
            // own.
            var p = pedidos.Single(x => (int)x["id"] == 5002);
            Assert.Equal("concluído|PIX-778899|E2E123|35240412345678000195550010000001231000012344|2024-04-21|<nfeProc/>|BR123456789BR",
                         $"{p["fase_atual"]}|{p["codigo_pagamento"]}|{p["conferencia"]}|{p["nf"]}|{p["nf_emissao"]}|{p["xml"]}|{p["frete_rastreio"]}");
            // Every phase reached must have set a real date instead of the zero date.
            Assert.DoesNotContain("0000-00-00", $"{p["data_pagamento"]}{p["data_separacao"]}{p["data_enviado"]}{p["data_concluido"]}");
            // 5002 was never cancelled, so its cancellation date keeps the zero value.
            Assert.Equal("0000-00-00 00:00:00", (string)p["data_cancelado"]);
            p = pedidos.Single(x => (int)x["id"] == 5003);
            Assert.Equal("cancelado|Cliente desistiu", $"{p["fase_atual"]}|{p["motivo_cancelamento"]}");

            // the platform refuses a cancelled order, and the code raises its answer
            Assert.Equal("Pedido 5003 está cancelado", Assert.Throws<InvalidOperationException>(() => loja.PedidoPago()).Message);
        }

        [Fact]
        public void RecusaSemEmpresaSemECommerceEPedidoDesconhecido()
        {
            // SEMEMPRESA has no Empresa row, so the check fails before any call to the gateway.
            Assert.Equal("Empresa não Cadastrada !", Assert.Throws<InvalidOperationException>(() => Loja("SEMEMPRESA").SearchPedidos()).Message);

            // eCommerce = 1 with no platform column set counts as not enabled.
            db.Executar("INSERT INTO Empresa (Codigo,eCommerce) VALUES (1,1)", "SEMLOJA");
            Assert.Equal("Módulo de E-Commerce não está habilitado !", Assert.Throws<InvalidOperationException>(() => Loja("SEMLOJA").UpdateEstoque()).Message);

            var loja = Loja();
            // 999 has no VendasECommerce row in ERP, so cancelling it fails with a lookup error.
            loja.idPedido = "999";
            Assert.Equal("Pedido não localizado !", Assert.Throws<InvalidOperationException>(() => loja.PedidoCancelado()).Message);
        }
    }

    // SafeIMendes against the tax-rule service stand-in (company 12345678000195 of stubs/Services/data/regrasfiscais.json).
    [Collection("Services")]
    public class SafeIMendesTests : IClassFixture<SqlServerFixture>, IDisposable
    {
        /// <summary>
        /// Same fixtures as the e-commerce tests; each instance also owns a temporary folder used
        /// as the working folder of Start.Run.
        /// </summary>
        readonly SqlServerFixture db;
        readonly ServicesFixture servicos;
        /// <summary>
        /// A fresh GUID per instance keeps parallel or repeated runs from sharing files.
        /// </summary>
        readonly string pasta = Path.Combine(Path.GetTempPath(), "imendes-" + Guid.NewGuid().ToString("N"));

        public SafeIMendesTests(ServicesFixture pServicos, SqlServerFixture pDb)
        {
            servicos = pServicos;
            db = pDb;
            Directory.CreateDirectory(pasta);
            // Every test starts from a company with CNPJ 12345678000195, Regime Normal, and the
            // service settings LR and environment 2.
            Empresa("ERP", "12345678000195");
        }

        /// <summary>
        /// Deletes the folder and anything the runs wrote in it.
        /// </summary>
        public void Dispose() => Directory.Delete(pasta, true);

        /// <summary>
        /// Replaces the single Empresa row of the given database; only the CNPJ varies,
        /// interpolated into the SQL.
        /// </summary>
        void Empresa(string banco, string cnpj) => db.Executar("DELETE FROM Empresa; INSERT INTO Empresa (Codigo,CNPJ,CNAE,UF,RegimeTributario,ModIMendesRegimeTrib,ModIMendesAmb)" +
                                                               $" VALUES (1,'{cnpj}','4711302','SP','Regime Normal','LR',2)", banco);

        SafeIMendes Servico(string banco = "ERP") => new SafeIMendes { HostRest = servicos.BaseUrl + "/", bdServer = db.bdServer, bdName = banco, bdPassword = SqlServerFixture.Senha };

        string Linha(string sql, string banco = "ERP") => SafeECommerceTests.Linha(db, sql, banco);

        const string Tributos = "SELECT ClasseTributariaIMendes, CodIMendes, NCM, CEST, CSTPIS, PIS, COFINS, CodReceitaPISCOFINS, CFOP, CFOPE, CodAliquota, AliquotaICMS, CSOSN," +
                                " CFOP_OutrasUF, CSTICMSOutrasUF, ICMSOutrasUF, IVAOutrasUF, AliqIVAOutrasUF FROM Produtos WHERE Codigo = ";

        [Fact]
        public void SearchRegraGravaClasseEProdutos()
        {
            // Product 1's EAN has a leading zero while EANNUM holds the number; product 3 has no
            // EAN and is reached only by the service's code.
            db.Executar("DELETE FROM Produtos; INSERT INTO Produtos (Codigo,Descricao,EAN,EANNUM) VALUES (1,'ACHOCOLATADO','07891000100103',7891000100103)," +
                        " (2,'REFRIGERANTE','7896004000015',7896004000015), (3,'LEITE CONDENSADO','',NULL)");
            // Adds the fixed connection properties, then the test's own arguments, and always
            // calls SearchRegra last, with the temporary folder as working folder.
            Func<string[], (int Codigo, string Saida, string Erro)> regra = args => Start.Run(pasta, new[] { "SafeVeltatecNFeNFCeUtils.SafeIMendes", "HostRest=" + servicos.BaseUrl + "/",
                "bdServer=" + db.bdServer, "bdName=ERP", "bdPassword=" + SqlServerFixture.Senha }.Concat(args).Concat(new[] { "SearchRegra" }).ToArray());

            // by EAN, regime normal, rules of SP and of the destination RJ
            var r = regra(new[] { "Produtos=07891000100103|7896004000015|", "TipoCodigo=0", "ufDest=RJ" });
            Assert.Equal((0, ""), (r.Codigo, r.Erro));
            // Trace for product 1: class G01, NCM 18069000, PIS/COFINS CST 01 at 1.65 and 7.60,
            // CFOP 5102/1102, ICMS 18.00 in SP; for RJ, CFOP 6102, CST 00 at 12.00 with no IVA.
            Assert.Equal("G01||18069000||01|1.65|7.60|0|5102|1102|00|18.00||6102|00|12.00|0.00|0.00", Linha(Tributos + "1"));
            // CST 060: ICMS rate zeroed; PIS/COFINS revenue code
            Assert.Equal("G03||22021000|0301100|04|0.00|0.00|403|5405|1403|60|0.00||6403|10|12.00|70.39|20.00", Linha(Tributos + "2"));
            // One class row per distinct class returned, two here for the two EAN products.
            Assert.Equal("2|G01|G03", Linha("SELECT COUNT(*), MIN(Codigo), MAX(Codigo) FROM ClasseTributariaIMendes"));

            // by the service's code for product 3, Simples Nacional: CST 49, no PIS/COFINS nor ICMS rate, CSOSN
            db.Executar("UPDATE Empresa SET RegimeTributario = 'Simples Nacional'");
            // TipoCodigo=2 searches by the service's code 1004, and ProdutoCodigo=3 names the
            // Produtos row that receives the result.
            r = regra(new[] { "Produtos=1004", "TipoCodigo=2", "ProdutoCodigo=3" });
            Assert.Equal((0, ""), (r.Codigo, r.Erro));
            // StartsWith leaves the other-state columns unchecked; CodIMendes is now 1004 and
            // CSOSN 102 is filled.
            Assert.StartsWith("G01|1004|18069000||49|0.00|0.00|0|5102|1102|00|0.00|102|", Linha(Tributos + "3"));
            // Path.Combine keeps the temporary folder only where this Windows path is not rooted;
            // the request sent is kept as a file.
            Assert.True(File.Exists(Path.Combine(pasta, @"C:\Alpha\NFe\requestImendes.json")));
        }

        [Fact]
        public void SearchHistoricoAcessoERemoveDevolvidos()
        {
            var imendes = Servico();
            imendes.SearchHistoricoAcesso();
            // First summary row (Codigo 1): first use, pending start date, then the counts of
            // returned, EAN and internal pending products.
            Assert.Equal("1|05/02/2024 00:00:00|01/10/2024 00:00:00|2|3|1", Linha("SELECT Codigo, dataPrimeiroConsumo, produtosPendentes_DataInicio, produtosPendentes_Devolvidos," +
                                                                                 " produtosPendentes_EAN, produtosPendentes_Interno FROM IMendesHistoricoAcessoResumo"));
            Assert.Equal("1|SANEAMENTO|2|4|3", Linha("SELECT Codigo, metodo, requisicoes, enviados, retornados FROM IMendesHistoricoAcessoDetalhes WHERE Data = '2024-05-02'"));
            // Two returned products for summary 1, the lowest ID being 55.
            Assert.Equal("2|55|7890000000017", Linha("SELECT COUNT(*), MIN(ID), MAX(CodigoRet) FROM IMendesHistoricoProdDevolvidos WHERE Codigo = 1"));

            imendes.Produtos = "55";
            // Removing 55 succeeds once; the second attempt finds it no longer listed and throws.
            Assert.True(imendes.SearchRemoveDevolvidos());
            Assert.Equal("Produto 55 não está entre os devolvidos", Assert.Throws<InvalidOperationException>(() => imendes.SearchRemoveDevolvidos()).Message);
            // Each search adds a new summary (Codigo 2), which now lists one returned product, ID
            // 56.
            imendes.SearchHistoricoAcesso();
            Assert.Equal("2|1|56", Linha("SELECT R.Codigo, R.produtosPendentes_Devolvidos, D.ID FROM IMendesHistoricoAcessoResumo R, IMendesHistoricoProdDevolvidos D" +
                                         " WHERE D.Codigo = R.Codigo AND R.Codigo = 2"));

            // a company that never consulted: the service's "NULL" dates are stored as 1900-01-01
            Empresa("NUNCA", "11222333000181");
            // NUNCA's company has a CNPJ with no history, so each date comes back as "NULL" and
            // pending returns count 0.
            Servico("NUNCA").SearchHistoricoAcesso();
            Assert.Equal("01/01/1900 00:00:00|01/01/1900 00:00:00|01/01/1900 00:00:00|0", Linha("SELECT dataPrimeiroConsumo, dataUltimoConsumo, produtosPendentes_DataInicio," +
                                                                                              " produtosPendentes_Devolvidos FROM IMendesHistoricoAcessoResumo", "NUNCA"));
        }

        [Fact]
        public void SearchAlteradosGravaOsRevistosDesdeAUltimaConsulta()
        {
            // Writes the products revised since the last consultation; one is expected, with its
            // last-consultation and revision dates.
            Servico().SearchAlterados();
            Assert.Equal(1, db.Escalar("SELECT COUNT(*) FROM IMendesHistoricoProdAlterados"));
            Assert.Equal("7891910000197|03/01/2024 00:00:00|06/01/2024 00:00:00", Linha("SELECT Codigo, dtUltCons, dtRev FROM IMendesHistoricoProdAlterados"));
        }

        [Fact]
        public void SearchDescrProdutosGravaAsDescricoes()
        {
            var imendes = Servico();
            // One known EAN and one the service does not describe; the second search must not
            // duplicate the row.
            imendes.Produtos = "7891910000197|7890000000000";
            imendes.SearchDescrProdutos();
            imendes.SearchDescrProdutos();
            // A single row after two searches: the known product with service ID 1002; the unknown
            // EAN adds nothing.
            Assert.Equal("1|1002|ACUCAR REFINADO 1KG|7891910000197", Linha("SELECT COUNT(*), MIN(ID), MIN(Descricao), MIN(EAN) FROM IMendesHistoricoProdDescricao"));
        }

        [Fact]
        public void RecusaSemEmpresaOuSemProdutos()
        {
            // VAZIO has no Empresa row; checked before anything is sent.
            Assert.Equal("Empresa não Cadastrada !", Assert.Throws<InvalidOperationException>(() => Servico("VAZIO").SearchAlterados()).Message);
            // With Produtos left unset, SearchRegra refuses the empty list.
            Assert.Equal("Lista de produtos está vazia !", Assert.Throws<InvalidOperationException>(() => Servico().SearchRegra()).Message);
        }
    }
}
