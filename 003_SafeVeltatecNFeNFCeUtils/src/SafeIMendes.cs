/*
 * Sends product and company data to a tax-rules REST endpoint under HostRest and writes the
 * replies into SQL Server tables, and COM callers can reach it. Callers first set bdServer,
 * bdName, bdPassword and HostRest, then set the inputs a call needs (Produtos, TipoCodigo, ufDest,
 * Contribuinte) and invoke one Search method. Each Search method reads the first vwEmpresa row,
 * builds a request, posts it through SendPost and unpacks the reply. A Resp whose Status is not 1
 * becomes an InvalidOperationException carrying its Descricao, and an empty reply leaves the
 * database untouched. Reads share one connection per method, but every write goes through
 * fBDExecute on a connection and transaction of its own.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Linq;
using System.Runtime.InteropServices;
using Dapper;
using DraveMex;
using Newtonsoft.Json;
using SafeVeltatecNFeNFCeUtils.Models;

namespace SafeVeltatecNFeNFCeUtils
{
    /// <summary>
    /// ComVisible with ClassInterfaceType.None exposes no generated class interface, so COM clients
    /// reach the members only through ISafeIMendes, and they create the object by the ProgId
    /// string.
    /// </summary>
    [ComVisible(true)]
    [ProgId("SafeVeltatecNFeNFCeUtils.SafeIMendes")]
    [ClassInterface(ClassInterfaceType.None)]
    public class SafeIMendes : ISafeIMendes
    {
        /// <summary>
        /// Endpoint names such as "RegrasFiscais" are appended to this value with no separator, so
        /// it must already end with whatever the URL needs before them.
        /// </summary>
        public string HostRest { get; set; }

        /// <summary>
        /// These three values are read only by fGetConnectionString, on every call, so a change
        /// affects the next connection any method opens.
        /// </summary>
        public string bdServer { get; set; }
        public string bdName { get; set; }
        public string bdPassword { get; set; }

        /// <summary>
        /// Passed unchanged into the request header's contribuinte field by SearchRegra.
        /// </summary>
        public int Contribuinte { get; set; }
        /// <summary>
        /// When non-empty, SearchRegra sends it as a second UF after the company's own and then
        /// reads regra[1] of every returned group, so the reply must carry a second rule per group.
        /// </summary>
        public string ufDest { get; set; }
        /// <summary>
        /// In SearchRegra, 0 means each Produtos entry is an EAN, looked up by the EAN column and
        /// matched back through EANNUM. Any other value looks products up by Codigo and is sent on
        /// as the request's tipoCodigo.
        /// </summary>
        public int TipoCodigo { get; set; }
        /// <summary>
        /// Used as the Codigo query value when TipoCodigo is not 0, and as the product that
        /// receives the returned class in SearchRegra's non-EAN branch.
        /// </summary>
        public string ProdutoCodigo { get; set; }
        /// <summary>
        /// Its meaning depends on the method: a '|'-separated code list in SearchRegra, text
        /// appended after the CNPJ in SearchDescrProdutos, and one whole id in
        /// SearchRemoveDevolvidos.
        /// </summary>
        public string Produtos { get; set; }

        /// <summary>
        /// Builds one request from the company row and the local Produtos rows, posts it to
        /// RegrasFiscais, and for each returned group with rules upserts a row in the class table
        /// and copies the same column values into every product linked to that class.
        /// </summary>
        public void SearchRegra()
        {
            // Checked before any connection opens, so an empty list never reaches the database or
            // the service.
            if (UtilsString.IsEmpty(Produtos)) throw new InvalidOperationException("Lista de produtos está vazia !");

            string sSQL = "";
            string sWhere = "";

            SaneamentoEnv saneamentoEnv = new SaneamentoEnv();

            // conn stays open for the whole method, and readers opened on it are left open while
            // later commands run on it; the MultipleActiveResultSets option in
            // fGetConnectionString allows this.
            using (SqlConnection conn = new SqlConnection(fGetConnectionString()))
            {
                conn.Open();

                sSQL = "";
                sSQL += "SELECT * FROM vwEmpresa ";

                SqlCommand command = new SqlCommand(sSQL, conn);
                // Only the first row of vwEmpresa is read, and it must exist or the method stops
                // here.
                SqlDataReader dr = command.ExecuteReader();
                if (!dr.HasRows) throw new InvalidOperationException("Empresa não Cadastrada !");
                dr.Read();

                saneamentoEnv.cabecalho = new envCabecalho();
                saneamentoEnv.cabecalho.cnpj = dr["CNPJ"].ToString();
                saneamentoEnv.cabecalho.cnae = dr["CNAE"].ToString();
                // The regime text is compared in upper case, so "Regime Normal" becomes "REGIME
                // NORMAL" and maps to crt 3. Text matching none of the four strings leaves crt
                // unassigned by this code.
                if (dr["RegimeTributario"].ToString().ToUpper() == "SIMPLES NACIONAL") saneamentoEnv.cabecalho.crt = 1;
                if (dr["RegimeTributario"].ToString().ToUpper() == "Simples Nacional - excesso de sublimite de receita bruta".ToUpper()) saneamentoEnv.cabecalho.crt = 2;
                if (dr["RegimeTributario"].ToString().ToUpper() == "REGIME NORMAL") saneamentoEnv.cabecalho.crt = 3;
                if (dr["RegimeTributario"].ToString().ToUpper() == "MEI - MICROEMPREENDEDOR INDIVIDUAL") saneamentoEnv.cabecalho.crt = 4;
                saneamentoEnv.cabecalho.regimeTrib = dr["ModIMendesRegimeTrib"].ToString();
                // A direct cast, so the column must hold an int; a database NULL here raises
                // InvalidCastException.
                saneamentoEnv.cabecalho.amb = (int)dr["ModIMendesAmb"];
                saneamentoEnv.cabecalho.contribuinte = this.Contribuinte;

                // The company's UF always comes first and ufDest second. The reply handling relies
                // on that order, reading regra[0] for the home-state columns and regra[1] for the
                // OutrasUF columns.
                List<string> ufs = new List<string>();
                ufs.Add(dr["UF"].ToString());
                if (!UtilsString.IsEmpty(this.ufDest))
                {
                    ufs.Add(this.ufDest);
                }
                saneamentoEnv.uf = ufs.ToArray();

                List<envProduto> envProdutos = new List<envProduto>();
                // Empty entries are skipped, so "A||B|" yields lookups for "A" and "B" only.
                string[] codigos = this.Produtos.Split('|');
                foreach (string w in codigos)
                {
                    if (!UtilsString.IsEmpty(w))
                    {
                        sSQL = "";
                        sSQL += "SELECT ";
                        sSQL += "  Descricao ";
                        sSQL += "  ,NCM ";
                        // ISNULL turns a missing stored code into 0, which sends the product down
                        // the branch that uses the caller's code instead.
                        sSQL += "  ,ISNULL(CodIMendes,0) AS CodIMendes ";
                        object codigoParam;
                        if (this.TipoCodigo == 0)
                        {
                            sSQL += " FROM Produtos WHERE EAN = @Codigo";
                            codigoParam = w;
                        }
                        else
                        {
                            sSQL += " FROM Produtos WHERE Codigo = @Codigo";
                            // With a non-zero TipoCodigo every entry's query uses ProdutoCodigo,
                            // or DBNull when it is null, while the entry w is what gets sent.
                            codigoParam = this.ProdutoCodigo ?? (object)DBNull.Value;
                        }

                        SqlCommand cmdProduto = new SqlCommand(sSQL, conn);
                        cmdProduto.Parameters.AddWithValue("@Codigo", codigoParam);
                        SqlDataReader drProduto = cmdProduto.ExecuteReader();
                        // A code with no matching product row is dropped from the request without
                        // any error.
                        if (drProduto.HasRows)
                        {
                            drProduto.Read();
                            envProduto envProduto = new envProduto();
                            envProduto.codigo = "";
                            // A stored code above 0 takes precedence: the product is sent by that
                            // code with tipoCodigo 2, whatever TipoCodigo says. Otherwise the EAN
                            // goes in codigo when TipoCodigo is 0, or w goes in codIMendes for any
                            // other type.
                            if (UtilsFormater.ToDecimal(drProduto["CodIMendes"]) > 0)
                            {
                                envProduto.codIMendes = Utils.ToInt32(drProduto["CodIMendes"].ToString()).ToString();
                                envProduto.tipoCodigo = 2;
                            }
                            else
                            {
                                envProduto.tipoCodigo = this.TipoCodigo;
                                if (this.TipoCodigo == 0)
                                {
                                    envProduto.codigo = w;
                                }
                                else
                                {
                                    envProduto.codIMendes = w;
                                }
                            }
                            envProduto.descricao = "";
                            envProduto.descricao = drProduto["Descricao"].ToString();
                            // Every product is sent with refeicao "N".
                            envProduto.refeicao = "N";
                            envProdutos.Add(envProduto);
                        }
                    }
                }

                saneamentoEnv.produto = envProdutos.ToArray();

                // The serialized request is also written to a local text file before it is posted.
                string sJson = Newtonsoft.Json.JsonConvert.SerializeObject(saneamentoEnv);
                Files.SaveFileTxt(@"C:\Alpha\NFe\requestImendes.json", sJson, true);

                // The 60000 ms value is handed to SendPost as its timeout.
                string sRetWS = SendPost(sJson, this.HostRest + "RegrasFiscais", 60000);
                if (!UtilsString.IsEmpty(sRetWS))
                {
                    Resp resp = JsonConvert.DeserializeObject<Resp>(sRetWS);
                    Files.SaveFileTxt(@"C:\Alpha\NFe\responseImendes.json", Newtonsoft.Json.JsonConvert.SerializeObject(resp), true);

                    // Once this check passes, Status is 1, so the block below always runs.
                    if (resp.Status != 1) throw new InvalidOperationException(resp.Descricao);

                    if (resp.Status == 1)
                    {
                        // resp.Json holds a second JSON document, so the body is deserialized
                        // twice: first the envelope, then the rules.
                        SaneamentoRet saneamentoRet = JsonConvert.DeserializeObject<SaneamentoRet>(resp.Json);

                        // The header message must be exactly "OK"; any other text, even an empty
                        // one, aborts before anything is written.
                        if (saneamentoRet.cabecalho.mensagem != "OK") throw new InvalidOperationException(saneamentoRet.cabecalho.mensagem);

                        foreach (Grupo grupo in saneamentoRet.grupo.ToList())
                        {
                            // A group with no rules is skipped entirely, including the linking of
                            // its products.
                            if (grupo.regra.Count() > 0)
                            {
                                // Checks for the class row and inserts it when missing, so the
                                // UPDATE built below always has a row to hit.
                                SqlCommand classeTributariaIMendes = new SqlCommand("SELECT Codigo FROM ClasseTributariaIMendes WHERE Codigo = @Codigo", conn);
                                classeTributariaIMendes.Parameters.Add(fParam("@Codigo", grupo.codigo));

                                if (classeTributariaIMendes.ExecuteReader().HasRows == false)
                                {
                                    // A new row starts with empty NCM and EX; NCM is then
                                    // overwritten by the UPDATE below.
                                    fBDExecute("INSERT INTO ClasseTributariaIMendes (Codigo,NCM,EX) VALUES (@Codigo,'','')", fParam("@Codigo", grupo.codigo));
                                }

                                sSQL = "";
                                sWhere = "";
                                // From here sSQL holds only the SET list, with no table name, and
                                // setValues holds the matching parameter values. The same pair is
                                // reused for the class table and the Produtos table, so both must
                                // have every column listed.
                                Dictionary<string, object> setValues = new Dictionary<string, object>();

                                sWhere += "UPDATE ClasseTributariaIMendes SET ";

                                sSQL += " NCM = @NCM";
                                setValues["@NCM"] = UtilsString.OnlyAlphaNumericChars(grupo.ncm) ?? "";
                                sSQL += " ,CEST = @CEST";
                                setValues["@CEST"] = UtilsString.OnlyAlphaNumericChars(grupo.cest) ?? "";
                                //Coloca 49 quando não for regime normal e CST diferente de 04/05
                                if (saneamentoEnv.cabecalho.crt != 3)
                                {
                                    if (grupo.piscofins.cstSai != "04" && grupo.piscofins.cstSai != "05")
                                    {
                                        grupo.piscofins.cstSai = "49";
                                    }
                                    grupo.piscofins.aliqPis = 0;
                                    grupo.piscofins.aliqCofins = 0;
                                    grupo.regra[0].aliqicms = 0;
                                }
                                // The exit CST (cstSai) feeds both CSTPIS and CSTCOFINS, and the
                                // entry CST (cstEnt) feeds both entry columns.
                                sSQL += " ,CSTPIS = @CSTPIS";
                                setValues["@CSTPIS"] = grupo.piscofins.cstSai ?? "";
                                sSQL += " ,CSTPISE = @CSTPISE";
                                setValues["@CSTPISE"] = grupo.piscofins.cstEnt ?? "";
                                sSQL += " ,PIS = @PIS";
                                // PIS and PISE both come from aliqPis, and COFINS and COFINSE
                                // below both come from aliqCofins.
                                setValues["@PIS"] = UtilsFormater.FormatDecimalENUS(grupo.piscofins.aliqPis, 2, true);
                                sSQL += " ,PISE = @PISE";
                                setValues["@PISE"] = UtilsFormater.FormatDecimalENUS(grupo.piscofins.aliqPis, 2, true);
                                sSQL += " ,CSTCOFINS = @CSTCOFINS";
                                setValues["@CSTCOFINS"] = grupo.piscofins.cstSai ?? "";
                                sSQL += " ,CSTCOFINSE = @CSTCOFINSE";
                                setValues["@CSTCOFINSE"] = grupo.piscofins.cstEnt ?? "";
                                sSQL += " ,COFINS = @COFINS";
                                setValues["@COFINS"] = UtilsFormater.FormatDecimalENUS(grupo.piscofins.aliqCofins, 2, true);
                                sSQL += " ,COFINSE = @COFINSE";
                                setValues["@COFINSE"] = UtilsFormater.FormatDecimalENUS(grupo.piscofins.aliqCofins, 2, true);
                                // An empty nri is replaced by "0" before conversion, so
                                // CodReceitaPISCOFINS receives 0.
                                if (UtilsString.IsEmpty(grupo.piscofins.nri))
                                {
                                    grupo.piscofins.nri = "0";
                                }
                                sSQL += " ,CodReceitaPISCOFINS = @CodReceitaPISCOFINS";
                                setValues["@CodReceitaPISCOFINS"] = Utils.ToInt32(grupo.piscofins.nri);

                                sSQL += " ,CSTIPI = @CSTIPI";
                                setValues["@CSTIPI"] = grupo.ipi.cstSai ?? "";
                                sSQL += " ,CSTIPIE = @CSTIPIE";
                                setValues["@CSTIPIE"] = grupo.ipi.cstEnt ?? "";
                                sSQL += " ,IPISaidaEnquadramento = @IPISaidaEnquadramento";
                                setValues["@IPISaidaEnquadramento"] = grupo.ipi.codenq ?? "";
                                sSQL += " ,IPIE = @IPIE";
                                setValues["@IPIE"] = UtilsFormater.FormatDecimalENUS(grupo.ipi.aliqipi, 2, true);

                                // Only the last two characters of the CST count: "060" becomes
                                // "60", and its ICMS rate is zeroed. The same two characters are
                                // stored as CodAliquota below.
                                if (UtilsString.Right(grupo.regra[0].cst, 2) == "40" || (UtilsString.Right(grupo.regra[0].cst, 2) == "60"))
                                {
                                    grupo.regra[0].aliqicms = 0;
                                }

                                sSQL += " ,CFOP = @CFOP";
                                // The sale CFOP fills CFOP and the purchase CFOP fills CFOPE. Both
                                // come from regra[0], which is the company's own UF.
                                setValues["@CFOP"] = grupo.regra[0].cfopVenda;
                                sSQL += " ,CFOPE = @CFOPE";
                                setValues["@CFOPE"] = grupo.regra[0].cfopCompra;
                                sSQL += " ,CodAliquota = @CodAliquota";
                                setValues["@CodAliquota"] = UtilsString.Right(grupo.regra[0].cst, 2) ?? "";
                                sSQL += " ,AliquotaICMS = @AliquotaICMS";
                                setValues["@AliquotaICMS"] = UtilsFormater.FormatDecimalENUS(grupo.regra[0].aliqicms, 2, true);
                                // CSOSN is set only outside regime normal, so for crt 3 the stored
                                // CSOSN keeps whatever value it had.
                                if (saneamentoEnv.cabecalho.crt != 3)
                                {
                                    sSQL += " ,CSOSN = @CSOSN";
                                    setValues["@CSOSN"] = grupo.regra[0].csosn ?? "";
                                }
                                sSQL += " ,ReducaoICMSNF = @ReducaoICMSNF";
                                setValues["@ReducaoICMSNF"] = UtilsFormater.FormatDecimalENUS(grupo.regra[0].reducaobcicms, 2, true);
                                sSQL += " ,IVA = @IVA";
                                setValues["@IVA"] = UtilsFormater.FormatDecimalENUS(grupo.regra[0].iva, 2, true);
                                sSQL += " ,AliqIVA = @AliqIVA";
                                setValues["@AliqIVA"] = UtilsFormater.FormatDecimalENUS(grupo.regra[0].aliqicmsst, 2, true);

                                // The OutrasUF columns appear only when ufDest was sent, and they
                                // come from regra[1], the second UF in the request.
                                if (!UtilsString.IsEmpty(this.ufDest))
                                {
                                    sSQL += " ,CFOP_OutrasUF = @CFOP_OutrasUF";
                                    setValues["@CFOP_OutrasUF"] = grupo.regra[1].cfopVenda;
                                    sSQL += " ,CSTICMSOutrasUF = @CSTICMSOutrasUF";
                                    setValues["@CSTICMSOutrasUF"] = UtilsString.Right(grupo.regra[1].cst, 2) ?? "";
                                    sSQL += " ,ICMSOutrasUF = @ICMSOutrasUF";
                                    setValues["@ICMSOutrasUF"] = UtilsFormater.FormatDecimalENUS(grupo.regra[1].aliqicms, 2, true);
                                    sSQL += " ,CSOSN_OutrasUF = @CSOSN_OutrasUF";
                                    setValues["@CSOSN_OutrasUF"] = grupo.regra[1].csosn ?? "";
                                    sSQL += " ,ReducaoICMSNFOutrasUF = @ReducaoICMSNFOutrasUF";
                                    setValues["@ReducaoICMSNFOutrasUF"] = UtilsFormater.FormatDecimalENUS(grupo.regra[1].reducaobcicms, 2, true);
                                    sSQL += " ,IVAOutrasUF = @IVAOutrasUF";
                                    setValues["@IVAOutrasUF"] = UtilsFormater.FormatDecimalENUS(grupo.regra[1].iva, 2, true);
                                    sSQL += " ,AliqIVAOutrasUF = @AliqIVAOutrasUF";
                                    setValues["@AliqIVAOutrasUF"] = UtilsFormater.FormatDecimalENUS(grupo.regra[1].aliqicmsst, 2, true);
                                }

                                // The full statement now reads "UPDATE ClasseTributariaIMendes SET
                                // NCM = @NCM ,CEST = @CEST ... WHERE Codigo = @ClasseTributaria".
                                sWhere += sSQL + " WHERE Codigo = @ClasseTributaria";

                                // fToParameters builds fresh SqlParameter objects on every call,
                                // because ADO.NET rejects a parameter already added to another
                                // command's collection.
                                fBDExecute(sWhere, fToParameters(setValues, fParam("@ClasseTributaria", grupo.codigo)));

                                // The EAN branch runs only when the group returned a product list.
                                // Otherwise control falls to the ProdutoCodigo branch, even when
                                // TipoCodigo is 0.
                                if (this.TipoCodigo == 0 && grupo.produto != null)
                                {
                                    foreach (string prd in grupo.produto)
                                    {

                                        // Leading zeros are stripped before matching EANNUM, so
                                        // "00789" matches "789", and the product is pointed at
                                        // this group's class.
                                        fBDExecute("UPDATE Produtos SET ClasseTributariaIMendes = @ClasseTributaria WHERE EANNUM = @EANNUM", fParam("@ClasseTributaria", grupo.codigo), fParam("@EANNUM", prd.TrimStart('0')));

                                        sWhere = "";
                                        sWhere += "UPDATE Produtos SET ";
                                        sWhere += sSQL + "  WHERE ClasseTributariaIMendes = @ClasseTributaria";

                                        // Copies the class values into every product linked to the
                                        // class. It runs once per returned EAN, repeating the same
                                        // update over the whole linked set.
                                        fBDExecute(sWhere, fToParameters(setValues, fParam("@ClasseTributaria", grupo.codigo)));
                                    }
                                }
                                else
                                {
                                    // The product is tagged only when ProdutoCodigo is set, and it
                                    // gets the first returned code.
                                    if (this.ProdutoCodigo != null)
                                    {
                                        fBDExecute("UPDATE Produtos SET ClasseTributariaIMendes = @ClasseTributaria,CodIMendes = @CodIMendes WHERE Codigo = @Codigo", fParam("@ClasseTributaria", grupo.codigo), fParam("@CodIMendes", grupo.codIMendes[0]), new SqlParameter("@Codigo", this.ProdutoCodigo));
                                    }

                                    sWhere = "";
                                    sWhere += "UPDATE Produtos SET ";
                                    sWhere += sSQL + "  WHERE ClasseTributariaIMendes = @ClasseTributaria";

                                    // Runs even when ProdutoCodigo is null, refreshing products
                                    // already linked to the class.
                                    fBDExecute(sWhere, fToParameters(setValues, fParam("@ClasseTributaria", grupo.codigo)));
                                }
                            }
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Asks HistoricoAcesso for the company's usage history and stores one summary row, plus
        /// detail and returned-product rows that all share the summary's new Codigo.
        /// </summary>
        public void SearchHistoricoAcesso()
        {
            string sSQL = "";

            EnviaRecebeDados envio = new EnviaRecebeDados();

            using (SqlConnection conn = new SqlConnection(fGetConnectionString()))
            {
                // The connection serves only to read the company CNPJ, and it is closed before the
                // post.
                conn.Open();

                sSQL = "";
                sSQL += "SELECT * FROM vwEmpresa ";

                SqlCommand command = new SqlCommand(sSQL, conn);
                SqlDataReader dr = command.ExecuteReader();
                if (!dr.HasRows) throw new InvalidOperationException("Empresa não Cadastrada !");
                dr.Read();

                envio.nomeServico = "HISTORICOACESSO";
                envio.Dados = dr["CNPJ"].ToString();

            }

            string sRetWS = "";
            sRetWS = SendPost(Newtonsoft.Json.JsonConvert.SerializeObject(envio), this.HostRest + "HistoricoAcesso", 60000);

            if (!UtilsString.IsEmpty(sRetWS))
            {
                Resp resp = JsonConvert.DeserializeObject<Resp>(sRetWS);

                if (resp.Status != 1) throw new InvalidOperationException(resp.Descricao);

                if (resp.Status == 1)
                {
                    HISTORICOACESSORet historicoAcessoRet = JsonConvert.DeserializeObject<HISTORICOACESSORet>(resp.Json);

                    // The next key is computed from the current maximum: a MAX of 41 gives 42, and
                    // an empty table gives ISNULL(NULL,0)+1 = 1. It is read on its own connection,
                    // separately from the inserts that use it.
                    int proxID = Utils.ToInt32(fBDGetValue("SELECT ISNULL(MAX(Codigo),0)+1 FROM IMendesHistoricoAcessoResumo"));

                    sSQL = "";
                    sSQL += "INSERT INTO IMendesHistoricoAcessoResumo (";
                    sSQL += "Codigo,";
                    sSQL += "dataPrimeiroConsumo,";
                    sSQL += "dataUltimoConsumo,";
                    sSQL += "produtosPendentes_DataInicio,";
                    sSQL += "produtosPendentes_Devolvidos,";
                    sSQL += "produtosPendentes_EAN,";
                    sSQL += "produtosPendentes_Interno )";
                    sSQL += " VALUES ( ";
                    sSQL += "@Codigo,";
                    sSQL += "@dataPrimeiroConsumo,";
                    sSQL += "@dataUltimoConsumo,";
                    sSQL += "@produtosPendentes_DataInicio,";
                    sSQL += "@produtosPendentes_Devolvidos,";
                    sSQL += "@produtosPendentes_EAN,";
                    sSQL += "@produtosPendentes_Interno";
                    sSQL += " ) ";

                    // The date text "NULL" in any case becomes "1900-01-01", and a missing value
                    // becomes an empty string.
                    fBDExecute(sSQL,
                        fParam("@Codigo", proxID),
                        fParam("@dataPrimeiroConsumo", (historicoAcessoRet.resumo.dataPrimeiroConsumo?.ToUpper() == "NULL" ? "1900-01-01" : historicoAcessoRet.resumo.dataPrimeiroConsumo) ?? ""),
                        fParam("@dataUltimoConsumo", (historicoAcessoRet.resumo.dataUltimoConsumo?.ToUpper() == "NULL" ? "1900-01-01" : historicoAcessoRet.resumo.dataUltimoConsumo) ?? ""),
                        fParam("@produtosPendentes_DataInicio", (historicoAcessoRet.resumo.produtosPendentes_DataInicio?.ToUpper() == "NULL" ? "1900-01-01" : historicoAcessoRet.resumo.produtosPendentes_DataInicio) ?? ""),
                        fParam("@produtosPendentes_Devolvidos", historicoAcessoRet.resumo.produtosPendentes_Devolvidos),
                        fParam("@produtosPendentes_EAN", historicoAcessoRet.resumo.produtosPendentes_EAN),
                        fParam("@produtosPendentes_Interno", historicoAcessoRet.resumo.produtosPendentes_Interno));

                    //Detalhes
                    foreach (Detalhe detalhe in historicoAcessoRet.detalhes.ToList())
                    {
                        sSQL = "";

                        sSQL += "INSERT INTO IMendesHistoricoAcessoDetalhes (";
                        sSQL += "Codigo,";
                        sSQL += "Data,";
                        sSQL += "enviados,";
                        sSQL += "metodo,";
                        sSQL += "msg,";
                        sSQL += "requisicoes,";
                        sSQL += "retornados )";
                        sSQL += " VALUES ( ";
                        sSQL += "@Codigo,";
                        sSQL += "@Data,";
                        sSQL += "@enviados,";
                        sSQL += "@metodo,";
                        sSQL += "@msg,";
                        sSQL += "@requisicoes,";
                        sSQL += "@retornados";
                        sSQL += " ) ";

                        // data has ToUpper called on it directly, so every detail must carry a
                        // non-null date. Each row reuses proxID to tie it to the summary.
                        fBDExecute(sSQL,
                            fParam("@Codigo", proxID),
                            fParam("@Data", detalhe.data.ToUpper() == "NULL" ? "1900-01-01" : detalhe.data),
                            fParam("@enviados", detalhe.enviados),
                            fParam("@metodo", detalhe.metodo ?? ""),
                            fParam("@msg", detalhe.msg ?? ""),
                            fParam("@requisicoes", detalhe.requisicoes),
                            fParam("@retornados", detalhe.retornados));
                    }

                    //Produtos devolvidos
                    foreach (Proddevolvido proddevolvido in historicoAcessoRet.prodDevolvidos.ToList())
                    {
                        sSQL = "";

                        sSQL += "INSERT INTO IMendesHistoricoProdDevolvidos (";
                        sSQL += "Codigo,";
                        sSQL += "CodigoRet,";
                        sSQL += "Descricao,";
                        sSQL += "dtDevolucao,";
                        sSQL += "dtInclusao,";
                        sSQL += "ID,";
                        sSQL += "motivoDevolucao )";
                        sSQL += " VALUES ( ";
                        sSQL += "@Codigo,";
                        sSQL += "@CodigoRet,";
                        sSQL += "@Descricao,";
                        sSQL += "@dtDevolucao,";
                        sSQL += "@dtInclusao,";
                        sSQL += "@ID,";
                        sSQL += "@motivoDevolucao";
                        sSQL += " ) ";

                        // dtdevolucao and dtinclusao are read the same direct way and must be
                        // non-null. The service's own codigo goes in CodigoRet, because Codigo
                        // holds the summary key.
                        fBDExecute(sSQL,
                            fParam("@Codigo", proxID),
                            fParam("@CodigoRet", proddevolvido.codigo),
                            fParam("@Descricao", proddevolvido.descricao ?? ""),
                            fParam("@dtDevolucao", proddevolvido.dtdevolucao.ToUpper() == "NULL" ? "1900-01-01" : proddevolvido.dtdevolucao),
                            fParam("@dtInclusao", proddevolvido.dtinclusao.ToUpper() == "NULL" ? "1900-01-01" : proddevolvido.dtinclusao),
                            fParam("@ID", proddevolvido.id),
                            fParam("@motivoDevolucao", proddevolvido.motivodevolucao ?? ""));
                    }
                }
            }
        }

        /// <summary>
        /// Requests the company's changed products from Alterados and appends one row per product
        /// to the changed-products table, with its last-consultation and revision dates.
        /// </summary>
        public void SearchAlterados()
        {
            string sSQL = "";

            EnviaRecebeDados envio = new EnviaRecebeDados();

            using (SqlConnection conn = new SqlConnection(fGetConnectionString()))
            {
                conn.Open();

                sSQL = "";
                sSQL += "SELECT * FROM vwEmpresa ";

                SqlCommand command = new SqlCommand(sSQL, conn);
                SqlDataReader dr = command.ExecuteReader();
                if (!dr.HasRows) throw new InvalidOperationException("Empresa não Cadastrada !");
                dr.Read();

                envio.nomeServico = "ALTERADOS";
                // Dados is CNPJ, UF and the fixed field 100, each joined by '|'.
                envio.Dados = dr["CNPJ"].ToString() + "|" + dr["UF"].ToString() + "|100";
            }

            string sRetWS = "";
            sRetWS = SendPost(Newtonsoft.Json.JsonConvert.SerializeObject(envio), this.HostRest + "Alterados", 60000);

            if (!UtilsString.IsEmpty(sRetWS))
            {
                Resp resp = JsonConvert.DeserializeObject<Resp>(sRetWS);

                if (resp.Status != 1) throw new InvalidOperationException(resp.Descricao);

                if (resp.Status == 1)
                {
                    ALTERADOSRet alteradosRet = JsonConvert.DeserializeObject<ALTERADOSRet>(resp.Json);
                    // A count of zero skips the loop. Rows are only inserted, never cleared, so
                    // repeated calls add to what earlier calls stored.
                    if (alteradosRet.cabecalho.produtosRetornados != 0)
                    {
                        foreach (Produto prd in alteradosRet.produto.ToList())
                        {
                            sSQL = "";

                            sSQL += "INSERT INTO IMendesHistoricoProdAlterados (";
                            sSQL += "Codigo,";
                            sSQL += "dtUltCons,";
                            sSQL += "dtRev )";
                            sSQL += " VALUES ( ";
                            sSQL += "@Codigo,";
                            sSQL += "@dtUltCons,";
                            sSQL += "@dtRev";
                            sSQL += " ) ";

                            fBDExecute(sSQL,
                                fParam("@Codigo", prd.codigo),
                                fParam("@dtUltCons", prd.dtultcons.ToUpper() == "NULL" ? "1900-01-01" : prd.dtultcons),
                                fParam("@dtRev", prd.dtrev.ToUpper() == "NULL" ? "1900-01-01" : prd.dtrev));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sends the CNPJ and Produtos to DescrProdutos and stores each returned description,
        /// replacing any earlier row with the same ID.
        /// </summary>
        public void SearchDescrProdutos()
        {
            string sSQL = "";

            EnviaRecebeDados envio = new EnviaRecebeDados();

            using (SqlConnection conn = new SqlConnection(fGetConnectionString()))
            {
                conn.Open();

                sSQL = "";
                sSQL += "SELECT * FROM vwEmpresa ";

                SqlCommand command = new SqlCommand(sSQL, conn);
                SqlDataReader dr = command.ExecuteReader();
                if (!dr.HasRows) throw new InvalidOperationException("Empresa não Cadastrada !");
                dr.Read();

                envio.nomeServico = "DESCRPRODUTOS";
                // Produtos must be set here, since Trim is called on it directly; it is sent after
                // the CNPJ and a '|'.
                envio.Dados = dr["CNPJ"].ToString() + "|" + Produtos.Trim();
            }

            string sRetWS = "";
            sRetWS = SendPost(Newtonsoft.Json.JsonConvert.SerializeObject(envio), this.HostRest + "DescrProdutos", 60000);

            if (!UtilsString.IsEmpty(sRetWS))
            {
                Resp resp = JsonConvert.DeserializeObject<Resp>(sRetWS);

                if (resp.Status != 1)
                {
                    // A failure whose text contains "ERRO" or "PATH" after its first character is
                    // reported as a generic no-description message. Because the test is > 0, a
                    // match at position 0 does not count.
                    if (resp.Descricao.ToUpper().IndexOf("ERRO") > 0 || resp.Descricao.ToUpper().IndexOf("PATH") > 0)
                    {
                        resp.Descricao = "Nenhuma descrição localizada !";
                    }
                    throw new InvalidOperationException(resp.Descricao);
                    
                }

                if (resp.Status == 1)
                {
                    DESCRPRODUTOSRet descrProdutoRet = JsonConvert.DeserializeObject<DESCRPRODUTOSRet>(resp.Json);
                    // A null deserialized result or a zero count writes nothing.
                    if (!(descrProdutoRet is null) && descrProdutoRet.cabecalho.produtosRetornados != 0)
                    {
                        foreach (Produto prd in descrProdutoRet.produto.ToList())
                        {
                            // The delete and the insert run in separate transactions, so a failed
                            // insert leaves that ID deleted.
                            fBDExecute("DELETE FROM IMendesHistoricoProdDescricao WHERE ID = @ID", fParam("@ID", prd.id));

                            sSQL = "";
                                sSQL += "INSERT INTO IMendesHistoricoProdDescricao (";
                                sSQL += "ID,";
                                sSQL += "Descricao,";
                                sSQL += "EAN )";
                                sSQL += " VALUES ( ";
                                sSQL += "@ID,";
                                sSQL += "@Descricao,";
                                sSQL += "@EAN";
                                sSQL += " ) ";

                            fBDExecute(sSQL,
                                fParam("@ID", prd.id),
                                fParam("@Descricao", prd.descricao ?? ""),
                                fParam("@EAN", prd.ean ?? ""));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Asks RemoveDevolvidos to remove the id held in Produtos. It returns false when the reply
        /// is empty, true when the reply's sucesso flag is true, and throws with the reply's
        /// mensagem when the flag is false.
        /// </summary>
        public bool SearchRemoveDevolvidos()
        {
            string sSQL = "";

            EnviaRecebeDados envio = new EnviaRecebeDados();

            using (SqlConnection conn = new SqlConnection(fGetConnectionString()))
            {
                conn.Open();

                sSQL = "";
                sSQL += "SELECT * FROM vwEmpresa ";

                SqlCommand command = new SqlCommand(sSQL, conn);
                SqlDataReader dr = command.ExecuteReader();
                if (!dr.HasRows) throw new InvalidOperationException("Empresa não Cadastrada !");
                dr.Read();

                REMOVEDEVOLVIDOSItens saneamentoEnv = new REMOVEDEVOLVIDOSItens();

                List<Produto> produtos = new List<Produto>();
                Produto produto = new Produto();
                // The whole Produtos string becomes one id, with no splitting on '|'.
                produto.id = this.Produtos;
                produtos.Add(produto);
                
                saneamentoEnv.cnpj = dr["CNPJ"].ToString();
                saneamentoEnv.produtos = produtos.ToArray();

                envio.nomeServico = "REMOVEDEVOLVIDOS";
                // The inner object is serialized into Dados, and the envelope is serialized again
                // at the post, so the service receives JSON nested inside a JSON string.
                envio.Dados = Newtonsoft.Json.JsonConvert.SerializeObject(saneamentoEnv);
            }

            string sRetWS = "";
            sRetWS = SendPost(Newtonsoft.Json.JsonConvert.SerializeObject(envio), this.HostRest + "RemoveDevolvidos", 60000);

            if (!UtilsString.IsEmpty(sRetWS))
            {
                Resp resp = JsonConvert.DeserializeObject<Resp>(sRetWS);

                if (resp.Status != 1) throw new InvalidOperationException(resp.Descricao);

                if (resp.Status == 1)
                {
                    REMOVEDEVOLVIDOSRet removedevolvidosRet = JsonConvert.DeserializeObject<REMOVEDEVOLVIDOSRet>(resp.Json);
                    if (removedevolvidosRet.sucesso == true)
                    {
                        return true;
                    }
                    else
                    {
                        throw new InvalidOperationException(removedevolvidosRet.mensagem);
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Rebuilt on every call from the current properties. MultipleActiveResultSets lets
        /// SearchRegra keep readers open on its connection while it runs further commands there.
        /// </summary>
        public string fGetConnectionString()
        {
            return string.Format
            (
                "Server={0};Database={1};User Id=sa;Password={2};Application Name=SafeVeltatecNFUtils;MultipleActiveResultSets=True",
                bdServer,
                bdName,
                bdPassword
            );
        }

        /// <summary>
        /// Runs raw SQL text with no parameters on a new connection, inside a ReadUncommitted
        /// transaction committed right after. It returns true on success and otherwise rethrows the
        /// exception.
        /// </summary>
        public bool fBDExecute(string pSQL)
        {
            try
            {
                using (SqlConnection cnnAlpha = new SqlConnection(fGetConnectionString()))
                {
                    cnnAlpha.Open();
                    SqlCommand sqlCommand = cnnAlpha.CreateCommand();
                    SqlTransaction sqlTransaction = cnnAlpha.BeginTransaction(IsolationLevel.ReadUncommitted);
                    sqlCommand.Transaction = sqlTransaction;
                    sqlCommand.CommandText = pSQL;
                    sqlCommand.ExecuteNonQuery();
                    sqlTransaction.Commit();
                }
                return true;
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }

        /// <summary>
        /// Every write in this class passes through here, each on its own connection and
        /// transaction. Statements from separate calls therefore never roll back together: a
        /// failure partway through SearchRegra keeps the rows already written.
        /// </summary>
        private bool fBDExecute(string pSQL, params SqlParameter[] pParams)
        {
            using (SqlConnection cnnAlpha = new SqlConnection(fGetConnectionString()))
            {
                cnnAlpha.Open();
                SqlCommand sqlCommand = cnnAlpha.CreateCommand();
                SqlTransaction sqlTransaction = cnnAlpha.BeginTransaction(IsolationLevel.ReadUncommitted);
                sqlCommand.Transaction = sqlTransaction;
                sqlCommand.CommandText = pSQL;
                sqlCommand.Parameters.AddRange(pParams);
                // If this throws, Commit is skipped, and disposing the connection rolls the open
                // transaction back.
                sqlCommand.ExecuteNonQuery();
                sqlTransaction.Commit();
            }
            return true;
        }

        /// <summary>
        /// A null value becomes DBNull.Value, because SqlClient treats a parameter whose Value is
        /// null as not supplied and fails the command.
        /// </summary>
        private static SqlParameter fParam(string pName, object pValue)
        {
            return new SqlParameter(pName, pValue ?? DBNull.Value);
        }

        /// <summary>
        /// Places the dictionary entries first and the extra parameters after them, with new
        /// objects each call, so one setValues dictionary can serve several commands.
        /// </summary>
        private static SqlParameter[] fToParameters(Dictionary<string, object> pValues, params SqlParameter[] pExtra)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            foreach (KeyValuePair<string, object> item in pValues)
            {
                parameters.Add(fParam(item.Key, item.Value));
            }
            parameters.AddRange(pExtra);
            return parameters.ToArray();
        }

        /// <summary>
        /// Returns the first column of the first row as text. It returns "" when there are no rows
        /// and also when any exception occurs, so callers cannot tell an empty result from a
        /// failure.
        /// </summary>
        public string fBDGetValue(string pSQL)
        {
            string msRet = "";
            try
            {
                using (SqlConnection cnnAlpha = new SqlConnection(this.fGetConnectionString()))
                {
                    cnnAlpha.Open();
                    SqlCommand sqlCommand = cnnAlpha.CreateCommand();
                    SqlDataReader drAux;
                    SqlTransaction sqlTransaction = cnnAlpha.BeginTransaction(IsolationLevel.ReadUncommitted);
                    sqlCommand.Transaction = sqlTransaction;
                    sqlCommand.CommandText = pSQL;
                    drAux = sqlCommand.ExecuteReader();
                    if (drAux.HasRows)
                    {
                        drAux.Read();
                        msRet = drAux[0].ToString();
                    }
                    drAux.Close();
                }
            }
            catch
            {
                msRet = "";
            }
            return msRet;
        }

        /// <summary>
        /// Passes the body, URL and timeout to WebServices.Post and returns its reply text. Any
        /// exception is rethrown to the calling Search method.
        /// </summary>
        public static string SendPost(string Json, string url, int timeOut = 60000)
        {
            try
            {
                return WebServices.Post(url, Json, timeOut, false);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
