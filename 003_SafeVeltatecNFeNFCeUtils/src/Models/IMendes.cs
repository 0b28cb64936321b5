/*
 * Plain classes for the JSON of the fiscal rules service, with no logic and no shared state.
 * Regions group them per service: SaneamentoEnv goes out and SaneamentoRet comes back with Grupo
 * entries, each holding Piscofins, Ipi and per-UF Regra data. HISTORICOACESSORet, ALTERADOSRet,
 * DESCRPRODUTOSRet and the REMOVEDEVOLVIDOS classes carry the other services' data. Every numeric
 * field is a non-nullable int or decimal, so a value missing from the JSON reads as 0.
 */
namespace SafeVeltatecNFeNFCeUtils.Models
{
    // JSON do serviço de regras fiscais (SafeIMendes): toda resposta vem em Resp, com o resultado em Json (outro JSON em texto)
    public class Resp
    {
        public int Status { get; set; }

        public string Descricao { get; set; }

        /// <summary>
        /// Being text, Json needs a second deserialization; for instance, a HistoricoAcesso reply's
        /// Json becomes HISTORICOACESSORet.
        /// </summary>
        public string Json { get; set; }
    }

    // HistoricoAcesso, Alterados, DescrProdutos e RemoveDevolvidos: o nome do serviço e os dados em texto
    public class EnviaRecebeDados
    {
        public string nomeServico { get; set; }

        public string Dados { get; set; }
    }

    #region "RegrasFiscais"

    public class SaneamentoEnv
    {
        public envCabecalho cabecalho { get; set; }

        /// <summary>
        /// The order here sets the order of Grupo.regra: with uf SP then RJ, regra[0] is the SP
        /// rule and regra[1] the RJ rule.
        /// </summary>
        public string[] uf { get; set; }

        /// <summary>
        /// Each envProduto.codigo sent comes back inside the produto array of some Grupo, which is
        /// how reply groups are matched to the items sent.
        /// </summary>
        public envProduto[] produto { get; set; }
    }

    public class envCabecalho
    {
        /// <summary>
        /// cnpj and cnae are strings, so digit codes keep their leading zeros, which an integer
        /// would drop.
        /// </summary>
        public string cnpj { get; set; }

        public string cnae { get; set; }

        /// <summary>
        /// crt, amb and contribuinte are int codes; one left unset holds 0.
        /// </summary>
        public int crt { get; set; }

        public string regimeTrib { get; set; }

        public int amb { get; set; }

        public int contribuinte { get; set; }
    }

    public class envProduto
    {
        public string codigo { get; set; }

        public string codIMendes { get; set; }

        public int tipoCodigo { get; set; }

        public string descricao { get; set; }

        public string refeicao { get; set; }
    }

    public class SaneamentoRet
    {
        public retCabecalho cabecalho { get; set; }

        public Grupo[] grupo { get; set; }
    }

    public class retCabecalho
    {
        public string mensagem { get; set; }
    }

    // Uma classe tributária: os produtos do pedido que caem nela (produto: os códigos enviados, codIMendes: os do serviço)
    // e uma regra por UF, na ordem das UFs do pedido
    public class Grupo
    {
        public string codigo { get; set; }

        public string ncm { get; set; }

        public string cest { get; set; }

        /// <summary>
        /// Piscofins and Ipi are one per Grupo, so every product in the group shares them, while
        /// ICMS data varies per UF through regra.
        /// </summary>
        public Piscofins piscofins { get; set; }

        public Ipi ipi { get; set; }

        public Regra[] regra { get; set; }

        public string[] produto { get; set; }

        public string[] codIMendes { get; set; }
    }

    public class Piscofins
    {
        public string cstEnt { get; set; }

        public string cstSai { get; set; }

        /// <summary>
        /// Decimal rates keep values such as 1.65 exact rather than as binary approximations.
        /// </summary>
        public decimal aliqPis { get; set; }

        public decimal aliqCofins { get; set; }

        public string nri { get; set; }
    }

    public class Ipi
    {
        public string cstEnt { get; set; }

        public string cstSai { get; set; }

        public decimal aliqipi { get; set; }

        public string codenq { get; set; }
    }

    public class Regra
    {
        public string cfopVenda { get; set; }

        public string cfopCompra { get; set; }

        /// <summary>
        /// Both cst and csosn are carried; which one applies is left to the caller.
        /// </summary>
        public string cst { get; set; }

        public string csosn { get; set; }

        /// <summary>
        /// A rate absent from the JSON reads as 0 here, the same as a real zero rate.
        /// </summary>
        public decimal aliqicms { get; set; }

        public decimal reducaobcicms { get; set; }

        public decimal iva { get; set; }

        public decimal aliqicmsst { get; set; }
    }

    #endregion

    #region "HistoricoAcesso"

    /// <summary>
    /// Three independent parts; Resumo, detalhes or prodDevolvidos is null when the JSON leaves it
    /// out.
    /// </summary>
    public class HISTORICOACESSORet
    {
        public Resumo resumo { get; set; }

        public Detalhe[] detalhes { get; set; }

        public Proddevolvido[] prodDevolvidos { get; set; }
    }

    public class Resumo
    {
        /// <summary>
        /// Dates stay as received text; the three produtosPendentes_ counts are ints.
        /// </summary>
        public string dataPrimeiroConsumo { get; set; }

        public string dataUltimoConsumo { get; set; }

        public string produtosPendentes_DataInicio { get; set; }

        public int produtosPendentes_Devolvidos { get; set; }

        public int produtosPendentes_EAN { get; set; }

        public int produtosPendentes_Interno { get; set; }
    }

    public class Detalhe
    {
        public string data { get; set; }

        /// <summary>
        /// enviados, requisicoes and retornados are int counts; data is kept as text.
        /// </summary>
        public int enviados { get; set; }

        public string metodo { get; set; }

        public string msg { get; set; }

        public int requisicoes { get; set; }

        public int retornados { get; set; }
    }

    public class Proddevolvido
    {
        /// <summary>
        /// All six fields are text, id and both dates included, so nothing is parsed on read.
        /// </summary>
        public string codigo { get; set; }

        public string descricao { get; set; }

        public string dtdevolucao { get; set; }

        public string dtinclusao { get; set; }

        public string id { get; set; }

        public string motivodevolucao { get; set; }
    }

    #endregion

    #region "Alterados, DescrProdutos e RemoveDevolvidos"

    public class ALTERADOSRet
    {
        public retCabecalhoProdutos cabecalho { get; set; }

        public Produto[] produto { get; set; }
    }

    // mesma forma que ALTERADOSRet
    public class DESCRPRODUTOSRet : ALTERADOSRet
    {
    }

    public class retCabecalhoProdutos
    {
        /// <summary>
        /// Nothing here ties produtosRetornados to the length of the produto array.
        /// </summary>
        public int produtosRetornados { get; set; }
    }

    // Produto do serviço de regras fiscais (o do e-commerce é Models.eCommerce.Produto)
    public class Produto
    {
        /// <summary>
        /// Shared by ALTERADOSRet, DESCRPRODUTOSRet and REMOVEDEVOLVIDOSItens, so a product read
        /// from one reply fits the removal request as is.
        /// </summary>
        public string codigo { get; set; }

        public string dtultcons { get; set; }

        public string dtrev { get; set; }

        public string id { get; set; }

        public string descricao { get; set; }

        public string ean { get; set; }
    }

    public class REMOVEDEVOLVIDOSItens
    {
        public string cnpj { get; set; }

        public Produto[] produtos { get; set; }
    }

    public class REMOVEDEVOLVIDOSRet
    {
        /// <summary>
        /// sucesso is a bool, so a reply without it reads as false.
        /// </summary>
        public bool sucesso { get; set; }

        public string mensagem { get; set; }
    }

    #endregion
}
