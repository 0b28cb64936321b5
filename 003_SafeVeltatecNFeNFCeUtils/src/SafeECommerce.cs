/*
 * Connects a local SQL Server database with a remote e-commerce REST service for COM callers. The
 * caller sets the connection and host properties, then invokes one operation at a time. Every
 * public operation first calls LoadEmpresa, which reads the enabled provider and its credentials
 * from the Empresa table into private fields. It then builds a request model, serializes it with
 * Json.NET and posts it to HostRest plus an endpoint name through WebServices.SendPost. Import
 * operations write the reply into local tables through fBDExecuteParams, which opens its own
 * connection and transaction for each statement. Export operations read a local row and push it
 * out, throwing InvalidOperationException with the service's Descricao whenever Status is not 1.
 */
using DraveMex;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace SafeVeltatecNFeNFCeUtils
{
    /// <summary>
    /// Registered for COM under the ProgId below. ClassInterfaceType.None means COM clients reach
    /// the class only through ISafeECommerce, not through a generated class interface. The class
    /// declares no constructor, so every property starts null and must be set by the caller before
    /// an operation runs.
    /// </summary>
    [ComVisible(true)]
    [ProgId("SafeVeltatecNFeNFCeUtils.SafeECommerce")]
    [ClassInterface(ClassInterfaceType.None)]
    public class SafeECommerce : ISafeECommerce
    {
        /// <summary>
        /// Base address of the REST service. Endpoint names such as "pedidos" are appended by plain
        /// string concatenation, so the value must already end with the path separator: a base
        /// ending in "/api/" gives ".../api/pedidos".
        /// </summary>
        public string HostRest { get; set; }
        /// <summary>
        /// Server, database and password are placed directly into the connection string by
        /// fGetConnectionString. Every operation opens connections, so all three must be set first.
        /// </summary>
        public string bdServer { get; set; }
        public string bdName { get; set; }
        public string bdPassword { get; set; }

        /// <summary>
        /// Inputs for the single-product pushes. UpdatePrecos sends produto with precoCusto and
        /// precoVenda converted by UtilsFormater.ToDecimal, and UpdateEstoque sends produto with
        /// qtdEstoque converted by Utils.ToInt16.
        /// </summary>
        public string produto { get; set; }
        public string qtdEstoque { get; set; }
        public string precoCusto { get; set; }
        public string precoVenda { get; set; }
        /// <summary>
        /// Order code used by the Pedido* status operations, both as the VendasECommerce key and as
        /// the request IdPedido.
        /// </summary>
        public string idPedido { get; set; }
        /// <summary>
        /// Start date passed unchanged to the service by SearchPedidos; it is not parsed or checked
        /// here.
        /// </summary>
        public string dataInicio { get; set; }

        /// <summary>
        /// Provider name and credentials filled by LoadEmpresa and copied into every request. Each
        /// public operation reloads them first. vToken also decides which product-reference
        /// resolver the import methods use.
        /// </summary>
        private string vProvider = "";
        private string vLogin = "";
        private string vSenha = "";
        private string vToken = "";

        /// <summary>
        /// Reads the first row of Empresa and fills the four private fields. Throws
        /// InvalidOperationException when the table is empty, when the master eCommerce flag is
        /// false, or when no provider flag is set. The provider flags are tested in sequence and
        /// each one overwrites vProvider, so the last true flag wins: if the first and the last
        /// provider flags are both set, vProvider ends with the last one's value.
        /// </summary>
        public void LoadEmpresa()
        {
            // Becomes true only when the master flag and at least one provider flag are both true;
            // it gates the exception below.
            bool vEcommerce = false;

            using (SqlConnection conn = new SqlConnection(fGetConnectionString()))
            {
                conn.Open();

                // The query has no WHERE or ORDER BY, so only the row SQL Server happens to return
                // first is used when Empresa holds several rows.
                string vSql = "";
                vSql = vSql + "SELECT ";
                vSql = vSql + "   eCommerce ";
                vSql = vSql + "  ,eCommerce_Biz ";
                vSql = vSql + "  ,eCommerce_Oruc";
                vSql = vSql + "  ,eCommerce_Woo";
                vSql = vSql + "  ,eCommerce_CommercePlus";
                vSql = vSql + "  ,eCommerce_Tray";
                vSql = vSql + "  ,eCommerceLogin";
                vSql = vSql + "  ,eCommerceSenha";
                vSql = vSql + "  ,eCommerceToken";
                vSql = vSql + " FROM Empresa E ";

                SqlCommand cmd = new SqlCommand(vSql, conn);
                SqlDataReader rs = cmd.ExecuteReader();

                // No rows means the company table is empty. Nothing is loaded and the operation
                // stops here.
                if (rs.HasRows == false)
                    throw new InvalidOperationException("Empresa não Cadastrada !");

                rs.Read();
                // The (bool) casts unbox the bit columns directly, so a NULL in any flag that is
                // read throws InvalidCastException instead of counting as false. The provider
                // flags are read only when the master flag is true.
                if((bool)rs["eCommerce"] == true)
                {
                    if ((bool)rs["eCommerce_Biz"] == true)
                    {
                        vProvider = "BIZ";
                        vEcommerce = true;
                    }

                    if ((bool)rs["eCommerce_Oruc"] == true)
                    {
                        vProvider = "ORUC";
                        vEcommerce = true;
                    }

                    if ((bool)rs["eCommerce_Woo"] == true)
                    {
                        vProvider = "WOO";
                        vEcommerce = true;
                    }

                    if ((bool)rs["eCommerce_CommercePlus"] == true)
                    {
                        vProvider = "CommercePlus";
                        vEcommerce = true;
                    }

                    if ((bool)rs["eCommerce_Tray"] == true)
                    {
                        vProvider = "Tray";
                        vEcommerce = true;
                    }


                }

                // vEcommerce stays false either when the master flag is off or when every provider
                // flag is off. In both cases the credential fields are not refreshed.
                if (vEcommerce == false)
                    throw new InvalidOperationException("Módulo de E-Commerce não está habilitado !");

                // ToString on a NULL column gives an empty string (DBNull.ToString), so missing
                // credentials become "" rather than null.
                vLogin = rs["eCommerceLogin"].ToString();
                vSenha = rs["eCommerceSenha"].ToString();
                vToken = rs["eCommerceToken"].ToString();
            }
        }
        /// <summary>
        /// Downloads orders from dataInicio onward and mirrors each one into VendasECommerce,
        /// VendasECommerceItens and Clientes. For each order it ensures a VendasECommerce row
        /// exists, updates the header columns, replaces the items, finds or creates the client by
        /// document, updates the client, then links the client to the order. Each write is
        /// committed at once on its own connection, so an exception partway through keeps earlier
        /// statements. Running the import again overwrites these rows rather than duplicating them.
        /// </summary>
        public void SearchPedidos()
        {
            try
            {
                string vSql = "";

                // Must run before the request is built, because the request copies the fields
                // LoadEmpresa fills.
                LoadEmpresa();

                Models.eCommerce.OprGetPedidosReq Req = new Models.eCommerce.OprGetPedidosReq();
                Req.Provider = vProvider;
                Req.Login = vLogin;
                Req.Senha = vSenha;
                Req.Token = vToken;
                Req.DataInicio = dataInicio;

                // conn is used only for reads: existence checks, product resolution and client
                // lookup. Because MultipleActiveResultSets is enabled in fGetConnectionString,
                // readers left open by these checks do not block later commands on the same
                // connection.
                using (SqlConnection conn = new SqlConnection(fGetConnectionString()))
                {
                    conn.Open();

                    string vResult = WebServices.SendPost(JsonConvert.SerializeObject(Req), (HostRest + "pedidos"));

                    // An empty reply skips the whole body and writes nothing.
                    if (!UtilsString.IsEmpty(vResult))
                    {
                        Models.eCommerce.OprGetPedidosResp Resp = JsonConvert.DeserializeObject<Models.eCommerce.OprGetPedidosResp>(vResult);
                        if (Resp.Status != 1)
                            throw new InvalidOperationException(Resp.Descricao);
                        else
                        {
                            // A successful reply with no order list is raised as an error, not
                            // treated as an empty import.
                            if (Resp.Pedidos.pedidos == null)
                                throw new InvalidOperationException("Nenhum pedido foi localizado !");

                            foreach (Models.eCommerce.Pedido i in Resp.Pedidos.pedidos)
                            {
                                // Existence check keyed by the service's order id. Inserting just
                                // the key gives the UPDATE below a row to hit, so new and known
                                // orders share one update path.
                                SqlCommand cmdVendas = new SqlCommand("SELECT Codigo FROM VendasECommerce WHERE Codigo = @Codigo", conn);
                                cmdVendas.Parameters.AddWithValue("@Codigo", fSqlValue(i.id));
                                if (cmdVendas.ExecuteReader().HasRows == false)
                                {
                                    fBDExecuteParams("INSERT INTO VendasECommerce (Codigo) VALUES (@Codigo)", new SqlParameter("@Codigo", fSqlValue(i.id)));
                                }

                                // The UPDATE is built clause by clause with matching parameters,
                                // so optional columns can be left out of the SET list.
                                List<SqlParameter> vParams = new List<SqlParameter>();
                                vSql = "";
                                vSql = vSql + "UPDATE VendasECommerce SET ";
                                vSql = vSql + "  Controle1  = @Controle1";
                                vParams.Add(new SqlParameter("@Controle1", fSqlString(i.codigo)));
                                vSql = vSql + " ,Controle2 = @Controle2";
                                vParams.Add(new SqlParameter("@Controle2", fSqlString(i.numero_controle)));
                                vSql = vSql + " ,Fase = @Fase";
                                vParams.Add(new SqlParameter("@Fase", fSqlString(i.fase_atual)));
                                vSql = vSql + " ,DataPedido = @DataPedido";
                                vParams.Add(new SqlParameter("@DataPedido", fSqlString(i.data_pedido)));
                                // The service marks an unset timestamp with an all-zero date
                                // string, and such dates are left out of the SET list so the
                                // stored column keeps its previous value. For example,
                                // data_pagamento "0000-00-00 00:00:00" leaves DataPagamento
                                // untouched, while any other value is written; null is written as
                                // "" through fSqlString.
                                if (i.data_pagamento != "0000-00-00 00:00:00")
                                {
                                    vSql = vSql + " ,DataPagamento = @DataPagamento";
                                    vParams.Add(new SqlParameter("@DataPagamento", fSqlString(i.data_pagamento)));
                                }

                                if (i.data_separacao != "0000-00-00 00:00:00")
                                {
                                    vSql = vSql + " ,DataSeparacao = @DataSeparacao";
                                    vParams.Add(new SqlParameter("@DataSeparacao", fSqlString(i.data_separacao)));
                                }

                                if (i.data_enviado != "0000-00-00 00:00:00")
                                {
                                    vSql = vSql + " ,DataEnviado = @DataEnviado";
                                    vParams.Add(new SqlParameter("@DataEnviado", fSqlString(i.data_enviado)));
                                }

                                if (i.data_concluido != "0000-00-00 00:00:00")
                                {
                                    vSql = vSql + " ,DataConcluido = @DataConcluido";
                                    vParams.Add(new SqlParameter("@DataConcluido", fSqlString(i.data_concluido)));
                                }

                                if (i.data_cancelado != "0000-00-00 00:00:00")
                                {
                                    vSql = vSql + " ,DataCancelado = @DataCancelado";
                                    vParams.Add(new SqlParameter("@DataCancelado", fSqlString(i.data_cancelado)));
                                }

                                vSql = vSql + " ,FreteTipo = @FreteTipo";
                                // frete_tipo passes through UtilsString.Left with 60 before it is
                                // stored.
                                vParams.Add(new SqlParameter("@FreteTipo", fSqlString(UtilsString.Left(i.frete_tipo, 60))));
                                vSql = vSql + " ,FreteValor = @FreteValor";
                                // Numeric fields go through fSqlValue, which maps null to
                                // DBNull.Value. Text fields go through fSqlString, which maps null
                                // to "".
                                vParams.Add(new SqlParameter("@FreteValor", fSqlValue(i.frete_valor)));
                                vSql = vSql + " ,FreteRastreio = @FreteRastreio";
                                vParams.Add(new SqlParameter("@FreteRastreio", fSqlString(i.frete_rastreio)));
                                vSql = vSql + " ,FretePrazo = @FretePrazo";
                                vParams.Add(new SqlParameter("@FretePrazo", fSqlString(i.frete_prazo)));
                                vSql = vSql + " ,Obs = @Obs";
                                vParams.Add(new SqlParameter("@Obs", fSqlString(i.observacao_cliente)));
                                vSql = vSql + " ,Descontos = @Descontos";
                                vParams.Add(new SqlParameter("@Descontos", fSqlValue(i.valor_desconto)));
                                vSql = vSql + " ,DescontosCupom = @DescontosCupom";
                                vParams.Add(new SqlParameter("@DescontosCupom", fSqlValue(i.valor_desconto_cupom)));
                                vSql = vSql + " ,Juros = @Juros";
                                vParams.Add(new SqlParameter("@Juros", fSqlValue(i.juros)));
                                vSql = vSql + " ,Total = @Total";
                                vParams.Add(new SqlParameter("@Total", fSqlValue(i.valor_total)));
                                vSql = vSql + " ,NFChave = @NFChave";
                                vParams.Add(new SqlParameter("@NFChave", fSqlString(i.nf)));
                                // The NF issue date uses a date-only zero sentinel, and an empty
                                // value is skipped as well. Only other values reach NFEmissao.
                                if (i.nf_emissao != "0000-00-00" && !UtilsString.IsEmpty(i.nf_emissao))
                                {
                                    vSql = vSql + " ,NFEmissao = @NFEmissao";
                                    vParams.Add(new SqlParameter("@NFEmissao", fSqlString(i.nf_emissao)));
                                }
                                vSql = vSql + " ,FormaPagamento = @FormaPagamento";
                                vParams.Add(new SqlParameter("@FormaPagamento", fSqlString(i.forma_pagamento)));
                                vSql = vSql + " ,FormaPagamentoParcelas = @FormaPagamentoParcelas";
                                vParams.Add(new SqlParameter("@FormaPagamentoParcelas", fSqlValue(i.parcelas)));
                                // SqlClient binds parameters by name, not by position, so adding
                                // @Codigo last only has to match the name used in vSql.
                                vSql = vSql + "  WHERE Codigo = @Codigo";
                                vParams.Add(new SqlParameter("@Codigo", fSqlValue(i.id)));

                                fBDExecuteParams(vSql, vParams.ToArray());

                                // Items are replaced wholesale. Deleting the order's rows first
                                // keeps a re-import from duplicating them and drops items no
                                // longer present in the reply.
                                fBDExecuteParams(" DELETE FROM VendasECommerceItens WHERE Codigo = @Codigo", new SqlParameter("@Codigo", fSqlValue(i.id)));
                                foreach (Models.eCommerce.Iten item in i.itens)
                                {
                                    string vProdCodigoProdutoECommerce = "";
                                    // When vToken, upper-cased, equals the literal here,
                                    // fGetCodigoProdutoDraberel parses a prefixed reference;
                                    // otherwise fGetCodigoProduto is used. Both return "0" when
                                    // nothing matches.
                                    if (vToken.ToUpper() == "DRABEREL")
                                    {
                                        vProdCodigoProdutoECommerce = fGetCodigoProdutoDraberel(item.referencia, conn);
                                    }
                                    else
                                    {
                                        vProdCodigoProdutoECommerce = fGetCodigoProduto(item.referencia, conn);
                                    }

                                    vSql = "";
                                    vSql = vSql + " INSERT INTO VendasECommerceItens ";
                                    vSql = vSql + " (Codigo,Produto,Referencia,EAN,Qtd,SKU,Valor,DescontoBruto,ValorLiquido,EstoqueQtd) ";
                                    vSql = vSql + " VALUES ( ";
                                    vSql = vSql + " @Codigo";
                                    vSql = vSql + " , @Produto";
                                    vSql = vSql + " , @Referencia";
                                    vSql = vSql + " , @EAN";
                                    vSql = vSql + " , @Qtd";
                                    vSql = vSql + " , @SKU";
                                    vSql = vSql + " , @Valor";
                                    vSql = vSql + " , @DescontoBruto";
                                    vSql = vSql + " , @ValorLiquido";
                                    vSql = vSql + " , @EstoqueQtd";
                                    vSql = vSql + " ) ";

                                    // Produto receives the resolved local code string, which is
                                    // "0" for an unmatched reference rather than null.
                                    fBDExecuteParams(vSql,
                                        new SqlParameter("@Codigo", fSqlValue(i.id)),
                                        new SqlParameter("@Produto", fSqlValue(vProdCodigoProdutoECommerce)),
                                        new SqlParameter("@Referencia", fSqlString(item.referencia)),
                                        new SqlParameter("@EAN", fSqlString(item.ean)),
                                        new SqlParameter("@Qtd", fSqlValue(item.quantidade)),
                                        new SqlParameter("@SKU", fSqlString(item.sku)),
                                        new SqlParameter("@Valor", fSqlValue(item.valor)),
                                        new SqlParameter("@DescontoBruto", fSqlValue(item.desconto)),
                                        new SqlParameter("@ValorLiquido", fSqlValue(item.valor_final)),
                                        new SqlParameter("@EstoqueQtd", fSqlValue(item.estoque_atual)));
                                }

                                // Clients are matched by the [CPF ou CGC] column against
                                // i.cliente.doc exactly as received. No formatting is applied to
                                // the document here.
                                string vIDCliente = "0";
                                SqlCommand cmdClientes = new SqlCommand("SELECT Codigo FROM Clientes WHERE [CPF ou CGC] = @Doc", conn);
                                cmdClientes.Parameters.AddWithValue("@Doc", fSqlString(i.cliente.doc));
                                SqlDataReader rsCliente = cmdClientes.ExecuteReader();
                                // For a new client the code is MAX(Codigo)+1: a highest code of 41
                                // gives 42, and an empty table gives ISNULL(NULL,0)+1 = 1. Only
                                // the code and document are inserted; the shared UPDATE below
                                // fills the rest.
                                if (rsCliente.HasRows == false)
                                {
                                    vIDCliente = fBDGetValue("SELECT ISNULL(MAX(Codigo),0)+1 FROM Clientes", conn);
                                    fBDExecuteParams("INSERT INTO Clientes (Codigo,[CPF ou CGC]) VALUES (@Codigo,@Doc)",
                                        new SqlParameter("@Codigo", fSqlValue(vIDCliente)),
                                        new SqlParameter("@Doc", fSqlString(i.cliente.doc)));
                                }
                                else
                                {
                                    // For an existing client, the code from the first matching row
                                    // is used.
                                    rsCliente.Read();
                                    vIDCliente = rsCliente["Codigo"].ToString();
                                }

                                // The client UPDATE runs for both new and existing clients, so
                                // stored client data is overwritten with the latest order's
                                // values.
                                List<SqlParameter> vParamsCliente = new List<SqlParameter>();
                                vSql = "";
                                vSql = vSql + "UPDATE Clientes SET ";
                                vSql = vSql + "   Descricao  = @Descricao";
                                vParamsCliente.Add(new SqlParameter("@Descricao", fSqlString(i.cliente.nome)));
                                vSql = vSql + "  ,Email  = @Email";
                                vParamsCliente.Add(new SqlParameter("@Email", fSqlString(i.cliente.email)));
                                vSql = vSql + "  ,Celular  = @Celular";
                                vParamsCliente.Add(new SqlParameter("@Celular", fSqlString(i.cliente.celular)));
                                vSql = vSql + "  ,Fone  = @Fone";
                                vParamsCliente.Add(new SqlParameter("@Fone", fSqlString(i.cliente.telefone)));
                                // Same all-zero sentinel as the order dates: an unset birth date
                                // leaves [Data Nascimento] as stored.
                                if (i.cliente.data_nascimento != "0000-00-00 00:00:00")
                                {
                                    vSql = vSql + "  ,[Data Nascimento]  = @DataNascimento";
                                    vParamsCliente.Add(new SqlParameter("@DataNascimento", fSqlString(i.cliente.data_nascimento)));
                                }
                                vSql = vSql + "  ,CEP  = @CEP";
                                vParamsCliente.Add(new SqlParameter("@CEP", fSqlString(i.cliente.cep)));
                                vSql = vSql + "  ,CidadeIBGE  = @CidadeIBGE";
                                vParamsCliente.Add(new SqlParameter("@CidadeIBGE", fSqlString(i.cliente.codigo_ibge)));
                                vSql = vSql + "  ,Endereco  = @Endereco";
                                vParamsCliente.Add(new SqlParameter("@Endereco", fSqlString(i.cliente.endereco)));
                                vSql = vSql + "  ,Numero  = @Numero";
                                vParamsCliente.Add(new SqlParameter("@Numero", fSqlString(i.cliente.numero)));
                                vSql = vSql + "  ,Perimetro  = @Perimetro";
                                // The names differ between the two sides: complemento is stored in
                                // Perimetro and referencia in PontoReferencia.
                                vParamsCliente.Add(new SqlParameter("@Perimetro", fSqlString(i.cliente.complemento)));
                                vSql = vSql + "  ,PontoReferencia  = @PontoReferencia";
                                vParamsCliente.Add(new SqlParameter("@PontoReferencia", fSqlString(i.cliente.referencia)));
                                vSql = vSql + "  ,Bairro  = @Bairro";
                                vParamsCliente.Add(new SqlParameter("@Bairro", fSqlString(i.cliente.bairro)));
                                vSql = vSql + "  ,Cidade  = @Cidade";
                                vParamsCliente.Add(new SqlParameter("@Cidade", fSqlString(i.cliente.cidade)));
                                vSql = vSql + "  ,Estado  = @Estado";
                                vParamsCliente.Add(new SqlParameter("@Estado", fSqlString(i.cliente.estado)));
                                vSql = vSql + "  WHERE Codigo = @Codigo";
                                vParamsCliente.Add(new SqlParameter("@Codigo", fSqlValue(vIDCliente)));

                                fBDExecuteParams(vSql, vParamsCliente.ToArray());

                                // Runs last, after the client row exists and is updated, so the
                                // order always points to a committed client code.
                                fBDExecuteParams(" UPDATE VendasECommerce SET Cliente = @Cliente WHERE Codigo = @Codigo",
                                    new SqlParameter("@Cliente", fSqlValue(vIDCliente)),
                                    new SqlParameter("@Codigo", fSqlValue(i.id)));
                            }
                        }
                    }

                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Downloads the provider's product list and upserts each product into ProdutosECommerce,
        /// keyed by the provider's codigo, storing the resolved local product code in Produto. An
        /// empty reply writes nothing. A Status other than 1 throws before anything is written.
        /// </summary>
        public void SearchProdutos()
        {
            string vSql = "";

            LoadEmpresa();

            Models.eCommerce.OprGetProdutosReq Req = new Models.eCommerce.OprGetProdutosReq();
            Req.Provider = vProvider;
            Req.Login = vLogin;
            Req.Senha = vSenha;
            Req.Token = vToken;

            using (SqlConnection conn = new SqlConnection(fGetConnectionString()))
            {
                conn.Open();

                string vResult = WebServices.SendPost(JsonConvert.SerializeObject(Req), (HostRest + "Produtos"));

                if (!UtilsString.IsEmpty(vResult))
                {
                    Models.eCommerce.OprGetProdutosResp Resp = JsonConvert.DeserializeObject<Models.eCommerce.OprGetProdutosResp>(vResult);
                    if (Resp.Status != 1)
                        throw new InvalidOperationException(Resp.Descricao);
                    else
                    {
                        // A foreach over a null Produtos array throws NullReferenceException,
                        // since there is no separate check here for a missing list.
                        foreach(Models.eCommerce.Produto i in Resp.Produtos)
                        {
                            string vProdCodigoProduto = "";
                            // The product-reference resolver is chosen by vToken, the same way
                            // SearchPedidos chooses it for order items.
                            if (vToken.ToUpper() == "DRABEREL")
                                vProdCodigoProduto = fGetCodigoProdutoDraberel(i.referencia, conn);
                            else
                                vProdCodigoProduto = fGetCodigoProduto(i.referencia, conn);

                            // Existence check keyed by the provider's codigo as text. Inserting
                            // just the key lets the UPDATE below serve both new and known
                            // products.
                            SqlCommand rs = new SqlCommand("SELECT Codigo FROM ProdutosECommerce WHERE Codigo = @Codigo", conn);
                            rs.Parameters.AddWithValue("@Codigo", fSqlString(i.codigo));
                            if (rs.ExecuteReader().HasRows == false)
                                fBDExecuteParams("INSERT INTO ProdutosECommerce (Codigo) VALUES (@Codigo)", new SqlParameter("@Codigo", fSqlString(i.codigo)));

                            List<SqlParameter> vParams = new List<SqlParameter>();
                            vSql = "";
                            vSql = vSql + "UPDATE ProdutosECommerce SET ";
                            vSql = vSql + "  Descricao  = @Descricao";
                            vParams.Add(new SqlParameter("@Descricao", fSqlString(i.descricao)));
                            vSql = vSql + " ,EAN = @EAN";
                            // The EAN passes through UtilsString.OnlyAlphaNumericChars before it
                            // is stored.
                            vParams.Add(new SqlParameter("@EAN", fSqlString(UtilsString.OnlyAlphaNumericChars(i.ean))));
                            vSql = vSql + " ,Estoque = @Estoque";
                            vParams.Add(new SqlParameter("@Estoque", fSqlValue(i.estoque)));
                            // A price is written only when it converts to more than zero, so a
                            // product sent with 0 or a missing price keeps its stored PrecoCusto
                            // or PrecoVenda. The raw value from the reply is what gets stored, not
                            // the converted decimal.
                            if(UtilsFormater.ToDecimal(i.precoCusto) > 0)
                            {
                                vSql = vSql + " ,PrecoCusto = @PrecoCusto";
                                vParams.Add(new SqlParameter("@PrecoCusto", fSqlValue(i.precoCusto)));
                            }
                            if (UtilsFormater.ToDecimal(i.precoVenda) > 0)
                            {
                                vSql = vSql + " ,PrecoVenda = @PrecoVenda";
                                vParams.Add(new SqlParameter("@PrecoVenda", fSqlValue(i.precoVenda)));
                            }
                            vSql = vSql + " ,Referencia = @Referencia";
                            vParams.Add(new SqlParameter("@Referencia", fSqlString(i.referencia)));
                            vSql = vSql + " ,Produto = @Produto";
                            vParams.Add(new SqlParameter("@Produto", fSqlValue(vProdCodigoProduto)));
                            vSql = vSql + "  WHERE Codigo = @Codigo";
                            vParams.Add(new SqlParameter("@Codigo", fSqlString(i.codigo)));

                            fBDExecuteParams(vSql, vParams.ToArray());
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Pushes local products not yet in ProdutosECommerce to the service, one POST to
        /// "produtoscadastra" per product. This method writes nothing back, so a product stays a
        /// candidate until ProdutosECommerce gains its reference, for example through
        /// SearchProdutos. The first reply with a Status other than 1 throws and stops the loop;
        /// products sent before it are already on the service.
        /// </summary>
        public void CreateProdutos()
        {
            LoadEmpresa();
            using (SqlConnection conn = new SqlConnection(fGetConnectionString()))
            {
                conn.Open();

                Models.eCommerce.OprPutProdutoReq Req = new Models.eCommerce.OprPutProdutoReq();

                // The candidate reader stays open for the whole loop while the image queries run
                // on the same connection, which MultipleActiveResultSets permits.
                SqlCommand cmd = new SqlCommand("SELECT Codigo,Referencia,Descricao,PrecoVendaECommerce,BD,EAN,QtdEstoque FROM vwProdutosECommerce WHERE Referencia NOT IN (SELECT Referencia FROM ProdutosECommerce)", conn);
                SqlDataReader rs = cmd.ExecuteReader();
                while (rs.Read())
                {
                    // Req and Produto are rebuilt for each row, so a product without images sends
                    // no imagens instead of the previous row's.
                    Req = new Models.eCommerce.OprPutProdutoReq();
                    Req.Provider = vProvider;
                    Req.Login = vLogin;
                    Req.Senha = vSenha;
                    Req.Token = vToken;
                    Models.eCommerce.Produto Produto = new Models.eCommerce.Produto();
                    Produto.codigo = rs["Codigo"].ToString();
                    // The column is selected as EAN but read as "ean"; the SqlDataReader indexer
                    // falls back to a case-insensitive name match.
                    Produto.ean = rs["ean"].ToString();
                    // Stock is formatted with nDecimais: 0 and sent as text. The price uses the
                    // formatter's default decimals.
                    Produto.estoque = UtilsFormater.FormatDecimalENUS(rs["QtdEstoque"], nDecimais: 0).ToString();
                    Produto.descricao = rs["Descricao"].ToString();
                    Produto.referencia = rs["Referencia"].ToString();
                    Produto.precoVenda = UtilsFormater.FormatDecimalENUS(rs["PrecoVendaECommerce"]);

                    // The photo table name is prefixed with the row's BD value, so a BD of
                    // OTHER.dbo. reads OTHER.dbo.ProdutosFoto and an empty BD reads the current
                    // database. The product code is placed into the query text.
                    SqlCommand cmdImg = new SqlCommand(string.Format("SELECT dbo.fGetBase64Binary(F.Arq) as Imagem FROM {0}ProdutosFoto F WHERE F.Produto = {1}", rs["BD"].ToString(), rs["Codigo"].ToString()), conn);
                    SqlDataReader rsImg = cmdImg.ExecuteReader();
                    // With no photos, imagens stays unset on the product.
                    if (rsImg.HasRows)
                    {
                        List<Models.eCommerce.ProdutoImagem> Imagens = new List<Models.eCommerce.ProdutoImagem>();
                        while (rsImg.Read())
                        {
                            Models.eCommerce.ProdutoImagem Imagem = new Models.eCommerce.ProdutoImagem();
                            Imagem.imagem = rsImg["Imagem"].ToString();
                            // Every image is labelled image/jpeg, whatever format is actually
                            // stored.
                            Imagem.tipo = "image/jpeg";
                            Imagens.Add(Imagem);
                        }

                        Produto.imagens = Imagens.ToArray();
                    }

                    Req.Produto = Produto;

                    string vResult = WebServices.SendPost(JsonConvert.SerializeObject(Req), (HostRest + "produtoscadastra"));

                    // An empty reply counts as success and moves on to the next product.
                    if (!UtilsString.IsEmpty(vResult))
                    {
                        Models.eCommerce.OprPutProdutoResp Resp = JsonConvert.DeserializeObject<Models.eCommerce.OprPutProdutoResp>(vResult);
                        if (Resp.Status != 1)
                            throw new InvalidOperationException(Resp.Descricao);
                    }
                }

            }

        }
        /// <summary>
        /// Sends one product's cost and sale price to "atprecos". All request data comes from
        /// LoadEmpresa and the produto, precoCusto and precoVenda properties, which the caller must
        /// set first; no table is read.
        /// </summary>
        public void UpdatePrecos()
        {
            LoadEmpresa();
            using (SqlConnection conn = new SqlConnection(fGetConnectionString()))
            {
                conn.Open();

                Models.eCommerce.OprPutPrecosReq Req = new Models.eCommerce.OprPutPrecosReq();
                Req.Provider = vProvider;
                Req.Login = vLogin;
                Req.Senha = vSenha;
                Req.Token = vToken;
                Req.Produto = produto;

                Models.eCommerce.Precos Precos = new Models.eCommerce.Precos();
                Precos.custo = UtilsFormater.ToDecimal(precoCusto);
                Precos.preco = UtilsFormater.ToDecimal(precoVenda);

                Req.Precos = Precos;

                string vResult = WebServices.SendPost(JsonConvert.SerializeObject(Req), (HostRest + "atprecos"));

                if (!UtilsString.IsEmpty(vResult))
                {
                    Models.eCommerce.OprPutPrecosResp Resp = JsonConvert.DeserializeObject<Models.eCommerce.OprPutPrecosResp>(vResult);
                    if (Resp.Status != 1)
                        throw new InvalidOperationException(Resp.Descricao);
                }
            }
        }
        /// <summary>
        /// Sends one product's stock quantity to "atestoque". Like UpdatePrecos, it takes its data
        /// only from the caller-set produto and qtdEstoque.
        /// </summary>
        public void UpdateEstoque()
        {
            LoadEmpresa();
            using (SqlConnection conn = new SqlConnection(fGetConnectionString()))
            {
                conn.Open();

                Models.eCommerce.OprPutEstoqueReq Req = new Models.eCommerce.OprPutEstoqueReq();
                Req.Provider = vProvider;
                Req.Login = vLogin;
                Req.Senha = vSenha;
                Req.Token = vToken;
                Req.Produto = produto;

                Models.eCommerce.Estoque Precos = new Models.eCommerce.Estoque();
                Precos.estoque = Utils.ToInt16(qtdEstoque);

                Req.Estoque = Precos;

                string vResult = WebServices.SendPost(JsonConvert.SerializeObject(Req), (HostRest + "atestoque"));

                if (!UtilsString.IsEmpty(vResult))
                {
                    Models.eCommerce.OprPutEstoqueResp Resp = JsonConvert.DeserializeObject<Models.eCommerce.OprPutEstoqueResp>(vResult);
                    if (Resp.Status != 1)
                        throw new InvalidOperationException(Resp.Descricao);
                }
            }
        }
        /// <summary>
        /// Reports a cancellation for idPedido to "pedidocancelado", sending the MotivoCancelado
        /// stored on the VendasECommerce row. Throws InvalidOperationException when no row has that
        /// code. The reply is read as OprPutPrecosResp, and only Status and Descricao are used.
        /// </summary>
        public void PedidoCancelado()
        {
            LoadEmpresa();
            using (SqlConnection conn = new SqlConnection(fGetConnectionString()))
            {
                conn.Open();

                Models.eCommerce.OprPutPedidoCanceladoReq Req = new Models.eCommerce.OprPutPedidoCanceladoReq();
                Req.Provider = vProvider;
                Req.Login = vLogin;
                Req.Senha = vSenha;
                Req.Token = vToken;
                Req.IdPedido = idPedido;

                SqlCommand cmdVendas = new SqlCommand("SELECT MotivoCancelado FROM VendasECommerce WHERE Codigo = @Codigo", conn);
                cmdVendas.Parameters.AddWithValue("@Codigo", idPedido);
                SqlDataReader rsVendas = cmdVendas.ExecuteReader();

                if (rsVendas.HasRows == false)
                {
                    throw new InvalidOperationException("Pedido não localizado !");
                }

                rsVendas.Read();

                Models.eCommerce.PutPedidoCancelado PedidoCancelado = new Models.eCommerce.PutPedidoCancelado();
                // A NULL column is returned as DBNull, whose ToString is "". The ?. only guards
                // against a null reference, so a missing reason is sent as an empty string.
                PedidoCancelado.Motivo = rsVendas["MotivoCancelado"]?.ToString();
                Req.PedidoCancelado = PedidoCancelado;

                string vResult = WebServices.SendPost(JsonConvert.SerializeObject(Req), (HostRest + "pedidocancelado"));

                if (!UtilsString.IsEmpty(vResult))
                {
                    Models.eCommerce.OprPutPrecosResp Resp = JsonConvert.DeserializeObject<Models.eCommerce.OprPutPrecosResp>(vResult);
                    if (Resp.Status != 1)
                        throw new InvalidOperationException(Resp.Descricao);
                }
            }
        }
        /// <summary>
        /// Reports payment for idPedido to "pedidoPago", sending the payment code, conference,
        /// observation and XML from the env* columns of VendasECommerce. Throws when the order row
        /// is missing.
        /// </summary>
        public void PedidoPago()
        {
            LoadEmpresa();
            using (SqlConnection conn = new SqlConnection(fGetConnectionString()))
            {
                conn.Open();

                Models.eCommerce.OprPutPedidoPagoReq Req = new Models.eCommerce.OprPutPedidoPagoReq();
                Req.Provider = vProvider;
                Req.Login = vLogin;
                Req.Senha = vSenha;
                Req.Token = vToken;
                Req.IdPedido = idPedido;

                SqlCommand cmdVendas = new SqlCommand("SELECT envCodigo_Pagamento,envConferencia_Pagamento,envObs_Pagamento,envNFEXML FROM VendasECommerce WHERE Codigo = @Codigo", conn);
                cmdVendas.Parameters.AddWithValue("@Codigo", idPedido);
                SqlDataReader rsVendas = cmdVendas.ExecuteReader();

                if (rsVendas.HasRows == false)
                {
                    throw new InvalidOperationException("Pedido não localizado !");
                }

                rsVendas.Read();

                Models.eCommerce.PutPedidoPago PedidoPago = new Models.eCommerce.PutPedidoPago();
                PedidoPago.codigo_pagamento = rsVendas["envCodigo_Pagamento"]?.ToString();
                PedidoPago.conferencia = rsVendas["envConferencia_Pagamento"]?.ToString();
                PedidoPago.obs = rsVendas["envObs_Pagamento"]?.ToString();
                PedidoPago.xml = rsVendas["envNFEXML"]?.ToString();
                Req.PedidoPago = PedidoPago;

                string vResult = WebServices.SendPost(JsonConvert.SerializeObject(Req), (HostRest + "pedidoPago"));

                if (!UtilsString.IsEmpty(vResult))
                {
                    Models.eCommerce.OprPutPrecosResp Resp = JsonConvert.DeserializeObject<Models.eCommerce.OprPutPrecosResp>(vResult);
                    if (Resp.Status != 1)
                        throw new InvalidOperationException(Resp.Descricao);
                }
            }
        }
        /// <summary>
        /// Reports separation for idPedido to "pedidoSeparacao", sending the NF key, the issue date
        /// formatted by UtilsFormater.FormatDateUS, and the XML. It reads the same columns as
        /// PedidoNFe and differs only in request type and endpoint.
        /// </summary>
        public void PedidoSeparacao()
        {
            LoadEmpresa();
            using (SqlConnection conn = new SqlConnection(fGetConnectionString()))
            {
                conn.Open();

                Models.eCommerce.OprPutPedidoSeparacaoReq Req = new Models.eCommerce.OprPutPedidoSeparacaoReq();
                Req.Provider = vProvider;
                Req.Login = vLogin;
                Req.Senha = vSenha;
                Req.Token = vToken;
                Req.IdPedido = idPedido;

                SqlCommand cmdVendas = new SqlCommand("SELECT envNFeChave,envNFEmissao,envNFEXML FROM VendasECommerce WHERE Codigo = @Codigo", conn);
                cmdVendas.Parameters.AddWithValue("@Codigo", idPedido);
                SqlDataReader rsVendas = cmdVendas.ExecuteReader();

                if (rsVendas.HasRows == false)
                {
                    throw new InvalidOperationException("Pedido não localizado !");
                }

                rsVendas.Read();

                Models.eCommerce.PutPedidoSeparacao PedidoSeparacao = new Models.eCommerce.PutPedidoSeparacao();
                PedidoSeparacao.nf_chave = rsVendas["envNFeChave"]?.ToString();
                PedidoSeparacao.nf_emissao = UtilsFormater.FormatDateUS(rsVendas["envNFEmissao"]);
                PedidoSeparacao.xml = rsVendas["envNFEXML"]?.ToString();
                Req.PedidoSeparacao = PedidoSeparacao;

                string vResult = WebServices.SendPost(JsonConvert.SerializeObject(Req), (HostRest + "pedidoSeparacao"));

                if (!UtilsString.IsEmpty(vResult))
                {
                    Models.eCommerce.OprPutPrecosResp Resp = JsonConvert.DeserializeObject<Models.eCommerce.OprPutPrecosResp>(vResult);
                    if (Resp.Status != 1)
                        throw new InvalidOperationException(Resp.Descricao);
                }
            }
        }
        /// <summary>
        /// Reports the NF for idPedido to "pedidoNFe", using the same three env columns as
        /// PedidoSeparacao. Throws when the order row is missing.
        /// </summary>
        public void PedidoNFe()
        {
            LoadEmpresa();
            using (SqlConnection conn = new SqlConnection(fGetConnectionString()))
            {
                conn.Open();

                Models.eCommerce.OprPutPedidoNFeReq Req = new Models.eCommerce.OprPutPedidoNFeReq();
                Req.Provider = vProvider;
                Req.Login = vLogin;
                Req.Senha = vSenha;
                Req.Token = vToken;
                Req.IdPedido = idPedido;

                SqlCommand cmdVendas = new SqlCommand("SELECT envNFeChave,envNFEmissao,envNFEXML FROM VendasECommerce WHERE Codigo = @Codigo", conn);
                cmdVendas.Parameters.AddWithValue("@Codigo", idPedido);
                SqlDataReader rsVendas = cmdVendas.ExecuteReader();

                if (rsVendas.HasRows == false)
                {
                    throw new InvalidOperationException("Pedido não localizado !");
                }

                rsVendas.Read();

                Models.eCommerce.PutPedidoNFe PedidoNFe = new Models.eCommerce.PutPedidoNFe();
                PedidoNFe.nf_chave = rsVendas["envNFeChave"]?.ToString();
                PedidoNFe.nf_emissao = UtilsFormater.FormatDateUS(rsVendas["envNFEmissao"]);
                PedidoNFe.xml = rsVendas["envNFEXML"]?.ToString();
                Req.PedidoNFe = PedidoNFe;

                string vResult = WebServices.SendPost(JsonConvert.SerializeObject(Req), (HostRest + "pedidoNFe"));

                if (!UtilsString.IsEmpty(vResult))
                {
                    Models.eCommerce.OprPutPrecosResp Resp = JsonConvert.DeserializeObject<Models.eCommerce.OprPutPrecosResp>(vResult);
                    if (Resp.Status != 1)
                        throw new InvalidOperationException(Resp.Descricao);
                }
            }
        }
        /// <summary>
        /// Reports shipment for idPedido to "pedidoEntrega", sending the tracking code stored in
        /// envFreteRastreio.
        /// </summary>
        public void PedidoEntrega()
        {
            LoadEmpresa();
            using (SqlConnection conn = new SqlConnection(fGetConnectionString()))
            {
                conn.Open();

                Models.eCommerce.OprPutPedidoEntregaReq Req = new Models.eCommerce.OprPutPedidoEntregaReq();
                Req.Provider = vProvider;
                Req.Login = vLogin;
                Req.Senha = vSenha;
                Req.Token = vToken;
                Req.IdPedido = idPedido;

                SqlCommand cmdVendas = new SqlCommand("SELECT envFreteRastreio FROM VendasECommerce WHERE Codigo = @Codigo", conn);
                cmdVendas.Parameters.AddWithValue("@Codigo", idPedido);
                SqlDataReader rsVendas = cmdVendas.ExecuteReader();

                if (rsVendas.HasRows == false)
                {
                    throw new InvalidOperationException("Pedido não localizado !");
                }

                rsVendas.Read();

                Models.eCommerce.PutPedidoEntrega PedidoEntrega = new Models.eCommerce.PutPedidoEntrega();
                PedidoEntrega.codigo_rastreamento = rsVendas["envFreteRastreio"]?.ToString();
                Req.PedidoEntrega = PedidoEntrega;

                string vResult = WebServices.SendPost(JsonConvert.SerializeObject(Req), (HostRest + "pedidoEntrega"));

                if (!UtilsString.IsEmpty(vResult))
                {
                    Models.eCommerce.OprPutPrecosResp Resp = JsonConvert.DeserializeObject<Models.eCommerce.OprPutPrecosResp>(vResult);
                    if (Resp.Status != 1)
                        throw new InvalidOperationException(Resp.Descricao);
                }
            }
        }
        /// <summary>
        /// Reports completion for idPedido to "pedidoConcluido". The local query only confirms the
        /// order exists, and the request carries just the credentials and IdPedido.
        /// </summary>
        public void PedidoConcluido()
        {
            LoadEmpresa();
            using (SqlConnection conn = new SqlConnection(fGetConnectionString()))
            {
                conn.Open();

                Models.eCommerce.OprPutPedidoConcluidoReq Req = new Models.eCommerce.OprPutPedidoConcluidoReq();
                Req.Provider = vProvider;
                Req.Login = vLogin;
                Req.Senha = vSenha;
                Req.Token = vToken;
                Req.IdPedido = idPedido;

                SqlCommand cmdVendas = new SqlCommand("SELECT Codigo FROM VendasECommerce WHERE Codigo = @Codigo", conn);
                cmdVendas.Parameters.AddWithValue("@Codigo", idPedido);
                SqlDataReader rsVendas = cmdVendas.ExecuteReader();

                if (rsVendas.HasRows == false)
                {
                    throw new InvalidOperationException("Pedido não localizado !");
                }

                rsVendas.Read();


                string vResult = WebServices.SendPost(JsonConvert.SerializeObject(Req), (HostRest + "pedidoConcluido"));

                if (!UtilsString.IsEmpty(vResult))
                {
                    Models.eCommerce.OprPutPrecosResp Resp = JsonConvert.DeserializeObject<Models.eCommerce.OprPutPrecosResp>(vResult);
                    if (Resp.Status != 1)
                        throw new InvalidOperationException(Resp.Descricao);
                }
            }
        }

        /// <summary>
        /// Maps an e-commerce reference to a local Produtos.Codigo, returning it as a string, or
        /// "0" when the reference is empty or nothing matches. It first compares the reference with
        /// Numero as quoted text escaped by fSqlText. With no match it queries Codigo using the
        /// reference passed through UtilsString.OnlyNumericChars. A null reference throws at the
        /// Length check; unlike fGetCodigoProdutoDraberel, this method does not turn null into "".
        /// </summary>
        public string fGetCodigoProduto(string pReferencia, SqlConnection connProd)
        { 
            string strCodigoProduto = "0";
            if (pReferencia.Length > 0)
            {
                SqlCommand cmdProd = new SqlCommand(string.Format("SELECT Codigo FROM Produtos WHERE Numero = '{0}'", fSqlText(pReferencia)), connProd);
                SqlDataReader rsProd = cmdProd.ExecuteReader();

                // A match on Numero takes priority, and the Codigo fallback runs only when the
                // first query returns no rows.
                if (rsProd.HasRows)
                {
                    rsProd.Read();
                    strCodigoProduto = rsProd["Codigo"].ToString();
                }
                else
                {
                    SqlCommand cmdProdCodigo = new SqlCommand(string.Format("SELECT Codigo FROM Produtos WHERE Codigo = {0}", UtilsString.OnlyNumericChars(pReferencia)), connProd);
                    SqlDataReader rsProdCodigo = cmdProdCodigo.ExecuteReader();

                    if (rsProdCodigo.HasRows)
                    {
                        rsProdCodigo.Read();
                        strCodigoProduto = rsProdCodigo["Codigo"].ToString();
                    }
                    
                }
            }

            return strCodigoProduto;
        }

        /// <summary>
        /// Resolves references of the form prefix.code, where the numeric prefix chooses which
        /// database's Produtos table is searched. Returns "0" when there is no dot, when either
        /// part is not numeric, or when no row matches. Example: "3.42" splits into "3" and "42",
        /// prefix 3 selects one fixed database prefix, prefix 4 another, and any other number
        /// searches the current database for Codigo 42.
        /// </summary>
        public string fGetCodigoProdutoDraberel(string pReferencia, SqlConnection connProd)
        {
            string vBD = "";
            SqlCommand cmdEmpBD = new SqlCommand("SELECT Codigo,BD FROM EmpresasInter Order By Codigo", connProd);
            SqlDataReader rsEmpBD = cmdEmpBD.ExecuteReader();
            rsEmpBD.Read();

            string vProdCodigoProduto = "0";

            // Null or empty references become "" so that Contains and Split below cannot throw.
            if (UtilsString.IsEmpty(pReferencia))
                pReferencia = "";

            if (pReferencia.Contains("."))
            {
                // Only the first two segments are used, so "3.42.7" looks up code 42 under prefix
                // 3.
                string[] vRefSplit = pReferencia.Split('.');
                vRefSplit[1] = UtilsString.OnlyNumericChars(vRefSplit[1]);

                if (Utils.IsNumeric(vRefSplit[0]) && Utils.IsNumeric(vRefSplit[1]))
                {
                    vBD = "";
                    if (Utils.ToInt16(vRefSplit[0]) == 3)
                        vBD = "DALVATO.dbo.";

                    if (Utils.ToInt16(vRefSplit[0]) == 4)
                        vBD = "EVTANO.dbo.";

                    // vBD is empty unless prefix 3 or 4 matched, which leaves the table name
                    // unqualified.
                    SqlCommand cmdProd = new SqlCommand(string.Format("SELECT Codigo FROM {0}Produtos WHERE Codigo = {1}", vBD, UtilsString.OnlyNumericChars(vRefSplit[1])), connProd);
                    SqlDataReader rsProd = cmdProd.ExecuteReader();
                    if (rsProd.HasRows)
                    {
                        rsProd.Read();
                        vProdCodigoProduto = rsProd["Codigo"].ToString();
                    }
                }
            }

            return vProdCodigoProduto;
        }
        /// <summary>
        /// Builds the SQL Server connection string from bdServer, bdName and bdPassword, with a
        /// fixed login and an application name. MultipleActiveResultSets=True lets the methods
        /// above keep a reader open while issuing more commands on the same connection. Without it,
        /// those commands would fail with an InvalidOperationException about an already open
        /// DataReader.
        /// </summary>
        public string fGetConnectionString()
        {
            string vConnectionString;

            vConnectionString = string.Format("Server={0};Database={1};User Id=sa;Password={2};Application Name=SafeVeltatecNFUtils;MultipleActiveResultSets=True", bdServer, bdName, bdPassword);

            return vConnectionString;
        }
        /// <summary>
        /// Runs one statement without parameters on a new connection, inside a ReadUncommitted
        /// transaction that is committed right away. Returns true on success and passes any
        /// exception on to the caller.
        /// </summary>
        public bool fBDExecute(string pSQL)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(fGetConnectionString()))
                {
                    conn.Open();
                    SqlCommand cmd = conn.CreateCommand();

                    // If ExecuteNonQuery throws, Commit is skipped, and disposing the connection
                    // ends the transaction without committing it.
                    var tran = conn.BeginTransaction(System.Data.IsolationLevel.ReadUncommitted);
                    cmd.Transaction = tran;

                    cmd.CommandText = pSQL;
                    cmd.ExecuteNonQuery();

                    tran.Commit();
                }

                return true;
            }
            catch(Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Returns the first column of the first row as a string, using the caller's connection. No
        /// rows, a NULL value and any exception all return "", so callers cannot tell a failure
        /// from an empty result. The reader is closed before the method returns.
        /// </summary>
        public string fBDGetValue(string pSQL, SqlConnection connection)
        {
            string vResult = "";


            try
            {
                SqlCommand cmd = new SqlCommand(pSQL, connection);
                SqlDataReader rs = cmd.ExecuteReader();

                if (rs.HasRows)
                {
                    rs.Read();
                    vResult = rs[0].ToString();
                }

                rs.Close();
            }
            catch
            {
                vResult = "";
            }

            return vResult;
        }

        /// <summary>
        /// Doubles single quotes for values placed inside a quoted SQL literal, so O'Neil becomes
        /// O''Neil. A null input returns null.
        /// </summary>
        private string fSqlText(object pValue)
        {
            return pValue?.ToString().Replace("'", "''");
        }

        /// <summary>
        /// Parameter value for text columns: null becomes "", and any other object its ToString().
        /// </summary>
        private string fSqlString(object pValue)
        {
            return pValue?.ToString() ?? "";
        }

        /// <summary>
        /// Keeps the object as it is but maps null to DBNull.Value, because SqlClient treats a
        /// parameter whose Value is null as not supplied.
        /// </summary>
        private static object fSqlValue(object pValue)
        {
            return pValue ?? DBNull.Value;
        }

        /// <summary>
        /// Executes one parameterized statement on its own new connection and transaction and
        /// commits before returning, so later reads on the caller's connection see the change. It
        /// always returns true when it returns; failures come out as exceptions. Callers create
        /// fresh SqlParameter instances for each call, since AddRange rejects a parameter already
        /// held by another command's collection.
        /// </summary>
        private bool fBDExecuteParams(string pSQL, params SqlParameter[] pParams)
        {
            using (SqlConnection conn = new SqlConnection(fGetConnectionString()))
            {
                conn.Open();
                SqlCommand cmd = conn.CreateCommand();

                var tran = conn.BeginTransaction(System.Data.IsolationLevel.ReadUncommitted);
                cmd.Transaction = tran;

                cmd.CommandText = pSQL;
                cmd.Parameters.AddRange(pParams);
                cmd.ExecuteNonQuery();

                tran.Commit();
            }

            return true;
        }

    }
}
