/*
 * Request and response classes for the e-commerce gateway, with no logic. Requests form an
 * inheritance chain rooted at OprReq; order updates go through OprPutPedidoReq, which adds
 * IdPedido, and each subclass then adds one nested object for its step. Responses derive from
 * OprResp with Status and Descricao; the Get responses add a payload and the Put responses add
 * nothing. Pedido, Iten and Cliente describe orders read back, and Produto with ProdutoImagem is
 * the catalogue item both sent and received.
 */
using System.Collections.Generic;

namespace SafeVeltatecNFeNFCeUtils.Models.eCommerce
{
    // JSON do gateway das plataformas de e-commerce (SafeECommerce): cada pedido leva o provedor e o acesso da empresa

    #region "Pedidos ao gateway"

    public class OprReq
    {
        public string Provider { get; set; }

        public string Login { get; set; }

        public string Senha { get; set; }

        public string Token { get; set; }
    }

    public class OprGetPedidosReq : OprReq
    {
        /// <summary>
        /// DataInicio is plain text; nothing here checks its format.
        /// </summary>
        public string DataInicio { get; set; }
    }

    public class OprGetProdutosReq : OprReq
    {
    }

    public class OprPutProdutoReq : OprReq
    {
        /// <summary>
        /// Sends a whole Produto object, whereas the price and stock requests below name the
        /// product with a string property also called Produto.
        /// </summary>
        public Produto Produto { get; set; }
    }

    public class OprPutPrecosReq : OprReq
    {
        public string Produto { get; set; }

        public Precos Precos { get; set; }
    }

    /// <summary>
    /// Estoque.estoque is an int here, while Produto.estoque is text and Iten.estoque_atual a
    /// decimal.
    /// </summary>
    public class OprPutEstoqueReq : OprReq
    {
        public string Produto { get; set; }

        public Estoque Estoque { get; set; }
    }

    public class OprPutPedidoReq : OprReq
    {
        /// <summary>
        /// IdPedido names the order; each subclass adds one object under its own key, for example
        /// PedidoPago or PedidoNFe.
        /// </summary>
        public string IdPedido { get; set; }
    }

    public class OprPutPedidoCanceladoReq : OprPutPedidoReq
    {
        public PutPedidoCancelado PedidoCancelado { get; set; }
    }

    public class OprPutPedidoPagoReq : OprPutPedidoReq
    {
        public PutPedidoPago PedidoPago { get; set; }
    }

    /// <summary>
    /// PedidoSeparacao and PedidoNFe have identical contents and differ only in their JSON key.
    /// </summary>
    public class OprPutPedidoSeparacaoReq : OprPutPedidoReq
    {
        public PutPedidoSeparacao PedidoSeparacao { get; set; }
    }

    public class OprPutPedidoNFeReq : OprPutPedidoReq
    {
        public PutPedidoNFe PedidoNFe { get; set; }
    }

    public class OprPutPedidoEntregaReq : OprPutPedidoReq
    {
        public PutPedidoEntrega PedidoEntrega { get; set; }
    }

    /// <summary>
    /// Adds nothing: the credentials and IdPedido form the whole request.
    /// </summary>
    public class OprPutPedidoConcluidoReq : OprPutPedidoReq
    {
    }

    /// <summary>
    /// custo and preco are decimals, unlike Produto's precoCusto and precoVenda, which are text.
    /// </summary>
    public class Precos
    {
        public decimal custo { get; set; }

        public decimal preco { get; set; }
    }

    public class Estoque
    {
        public int estoque { get; set; }
    }

    public class PutPedidoCancelado
    {
        public string Motivo { get; set; }
    }

    public class PutPedidoPago
    {
        public string codigo_pagamento { get; set; }

        public string conferencia { get; set; }

        public string obs { get; set; }

        public string xml { get; set; }
    }

    public class PutPedidoNFe
    {
        public string nf_chave { get; set; }

        public string nf_emissao { get; set; }

        public string xml { get; set; }
    }

    // a separação leva a mesma NF-e
    public class PutPedidoSeparacao : PutPedidoNFe
    {
    }

    public class PutPedidoEntrega
    {
        public string codigo_rastreamento { get; set; }
    }

    #endregion

    #region "Respostas"

    public class OprResp
    {
        public int Status { get; set; }

        public string Descricao { get; set; }
    }

    public class OprGetPedidosResp : OprResp
    {
        /// <summary>
        /// The JSON nests twice, {"Pedidos":{"pedidos":[...]}}, read as
        /// OprGetPedidosResp.Pedidos.pedidos; the two names differ only in case.
        /// </summary>
        public Pedidos Pedidos { get; set; }
    }

    public class OprGetProdutosResp : OprResp
    {
        public List<Produto> Produtos { get; set; }
    }

    /// <summary>
    /// The Put responses add no fields; Status and Descricao are the whole reply.
    /// </summary>
    public class OprPutProdutoResp : OprResp
    {
    }

    public class OprPutPrecosResp : OprResp
    {
    }

    public class OprPutEstoqueResp : OprResp
    {
    }

    public class Pedidos
    {
        public List<Pedido> pedidos { get; set; }
    }

    // As datas vêm como texto ("0000-00-00 00:00:00" quando não houve)
    public class Pedido
    {
        public int id { get; set; }

        public string codigo { get; set; }

        public string numero_controle { get; set; }

        public string fase_atual { get; set; }

        /// <summary>
        /// The date fields are strings; DateTime.Parse throws on the zero form, so check for it
        /// before converting.
        /// </summary>
        public string data_pedido { get; set; }

        public string data_pagamento { get; set; }

        public string data_separacao { get; set; }

        public string data_enviado { get; set; }

        public string data_concluido { get; set; }

        public string data_cancelado { get; set; }

        public string frete_tipo { get; set; }

        /// <summary>
        /// Money fields are decimals here, while Produto keeps its prices as text.
        /// </summary>
        public decimal frete_valor { get; set; }

        public string frete_rastreio { get; set; }

        public string frete_prazo { get; set; }

        public string observacao_cliente { get; set; }

        public decimal valor_desconto { get; set; }

        public decimal valor_desconto_cupom { get; set; }

        public decimal juros { get; set; }

        public decimal valor_total { get; set; }

        public string nf { get; set; }

        public string nf_emissao { get; set; }

        public string forma_pagamento { get; set; }

        public int parcelas { get; set; }

        /// <summary>
        /// itens and cliente are null when the JSON leaves them out.
        /// </summary>
        public List<Iten> itens { get; set; }

        public Cliente cliente { get; set; }
    }

    public class Iten
    {
        public string referencia { get; set; }

        public string ean { get; set; }

        /// <summary>
        /// A decimal quantidade keeps fractional amounts such as 1.5.
        /// </summary>
        public decimal quantidade { get; set; }

        public string sku { get; set; }

        public decimal valor { get; set; }

        public decimal desconto { get; set; }

        public decimal valor_final { get; set; }

        public decimal estoque_atual { get; set; }
    }

    public class Cliente
    {
        /// <summary>
        /// All text, so cep keeps a leading zero: 01001000 stays as written, where an integer would
        /// give 1001000.
        /// </summary>
        public string doc { get; set; }

        public string nome { get; set; }

        public string email { get; set; }

        public string celular { get; set; }

        public string telefone { get; set; }

        public string data_nascimento { get; set; }

        public string cep { get; set; }

        public string codigo_ibge { get; set; }

        public string endereco { get; set; }

        public string numero { get; set; }

        public string complemento { get; set; }

        public string referencia { get; set; }

        public string bairro { get; set; }

        public string cidade { get; set; }

        public string estado { get; set; }
    }

    #endregion

    // Produto da plataforma: enviado por CreateProdutos, recebido por SearchProdutos (valores em texto, ponto decimal)
    public class Produto
    {
        public string codigo { get; set; }

        public string ean { get; set; }

        public string estoque { get; set; }

        public string descricao { get; set; }

        public string referencia { get; set; }

        /// <summary>
        /// Write these with CultureInfo.InvariantCulture: under pt-BR, 12.5m.ToString("0.00") gives
        /// 12,50, while the invariant culture gives 12.50.
        /// </summary>
        public string precoCusto { get; set; }

        public string precoVenda { get; set; }

        /// <summary>
        /// imagens is null when the JSON has no images.
        /// </summary>
        public ProdutoImagem[] imagens { get; set; }
    }

    public class ProdutoImagem
    {
        public string imagem { get; set; }

        public string tipo { get; set; }
    }
}
