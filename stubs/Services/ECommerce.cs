// Stand-in (not the real thing) for the e-commerce platforms' gateway that SafeECommerce posts to at HostRest: each
// store of data/ecommerce.json (provider, login, password, token) has its orders and products, kept in memory for the
// run. Every call must carry a store's four values; products are kept, priced and stocked, orders are listed from a
// date and moved through payment, picking, invoice, delivery, conclusion or cancellation.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Web.Script.Serialization;

namespace Services
{
    public class ECommerce
    {
        readonly List<Dictionary<string, object>> fLojas;

        public ECommerce(string pasta)
        {
            fLojas = ((object[])Servicos.LerDados(pasta, "ecommerce.json")).Cast<Dictionary<string, object>>().ToList();
            foreach (var loja in fLojas)
            {
                loja["pedidos"] = ((object[])loja["pedidos"]).Cast<Dictionary<string, object>>().ToList();
                loja["produtos"] = ((object[])loja["produtos"]).Cast<Dictionary<string, object>>().ToList();
            }
        }

        static Resposta Status(int status, string descricao, string campo = null, object valor = null)
        {
            var r = new Dictionary<string, object> { ["Status"] = status, ["Descricao"] = descricao };
            if (campo != null) r[campo] = valor;
            return Resposta.Json(r);
        }

        static string Texto(Dictionary<string, object> d, string campo) => d != null && d.TryGetValue(campo, out object v) ? Convert.ToString(v, CultureInfo.InvariantCulture) : null;

        static string Agora() => DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);

        /// <summary>Confere a loja (Provider, Login, Senha, Token) e chama a operação com ela e o pedido recebido.</summary>
        public Func<Pedido, Resposta> Operacao(Func<Dictionary<string, object>, Dictionary<string, object>, Resposta> operacao)
        {
            return p =>
            {
                var req = new JavaScriptSerializer().DeserializeObject(p.Corpo) as Dictionary<string, object>;
                var loja = fLojas.FirstOrDefault(l => new[] { "Provider", "Login", "Senha", "Token" }.All(c => Texto(l, c) == Texto(req, c)));
                if (loja == null) return Status(0, "Acesso negado: provedor, login, senha ou token inválido");
                lock (loja) return operacao(loja, req);
            };
        }

        static List<Dictionary<string, object>> Lista(Dictionary<string, object> loja, string nome) => (List<Dictionary<string, object>>)loja[nome];

        /// <summary>Os pedidos feitos a partir de DataInicio (yyyy-MM-dd); pedidos nulo quando não há.</summary>
        public static Resposta Pedidos(Dictionary<string, object> loja, Dictionary<string, object> req)
        {
            string inicio = Texto(req, "DataInicio") ?? "";
            var pedidos = Lista(loja, "pedidos").Where(p => string.CompareOrdinal(Texto(p, "data_pedido"), inicio) >= 0).ToList();
            return Status(1, pedidos.Count + " pedido(s)", "Pedidos", new Dictionary<string, object> { ["pedidos"] = pedidos.Count > 0 ? pedidos : null });
        }

        public static Resposta Produtos(Dictionary<string, object> loja, Dictionary<string, object> req) => Status(1, "OK", "Produtos", Lista(loja, "produtos"));

        /// <summary>Guarda o produto enviado (substitui o de mesmo código).</summary>
        public static Resposta Cadastrar(Dictionary<string, object> loja, Dictionary<string, object> req)
        {
            var produto = req["Produto"] as Dictionary<string, object>;
            if (string.IsNullOrEmpty(Texto(produto, "codigo"))) return Status(0, "Produto sem código");
            Lista(loja, "produtos").RemoveAll(p => Texto(p, "codigo") == Texto(produto, "codigo"));
            Lista(loja, "produtos").Add(produto);
            return Status(1, "Produto " + Texto(produto, "codigo") + " cadastrado");
        }

        /// <summary>Muda campos do produto de código Produto: preços (atprecos) ou estoque (atestoque).</summary>
        public static Func<Dictionary<string, object>, Dictionary<string, object>, Resposta> Atualizar(string carga, params string[] campos)
        {
            return (loja, req) =>
            {
                var produto = Lista(loja, "produtos").FirstOrDefault(p => Texto(p, "codigo") == Texto(req, "Produto"));
                if (produto == null) return Status(0, "Produto " + Texto(req, "Produto") + " não localizado");
                var valores = req[carga] as Dictionary<string, object>;
                for (int i = 0; i < campos.Length; i += 2)
                {
                    produto[campos[i + 1]] = Convert.ToDecimal(valores[campos[i]], CultureInfo.InvariantCulture).ToString(campos[i] == "estoque" ? "0" : "0.00", CultureInfo.InvariantCulture);
                }
                return Status(1, "Produto " + Texto(produto, "codigo") + " atualizado");
            };
        }

        static readonly Dictionary<string, string> vRenomear = new Dictionary<string, string> { ["Motivo"] = "motivo_cancelamento", ["nf_chave"] = "nf", ["codigo_rastreamento"] = "frete_rastreio" };

        /// <summary>Passa o pedido IdPedido à fase, com a data dela agora e os dados da carga (os mesmos nomes que a lista de pedidos traz).</summary>
        public static Func<Dictionary<string, object>, Dictionary<string, object>, Resposta> Fase(string carga, string fase, string data)
        {
            return (loja, req) =>
            {
                var pedido = Lista(loja, "pedidos").FirstOrDefault(p => Texto(p, "id") == Texto(req, "IdPedido"));
                if (pedido == null) return Status(0, "Pedido " + Texto(req, "IdPedido") + " não localizado");
                if (Texto(pedido, "data_cancelado") != "0000-00-00 00:00:00") return Status(0, "Pedido " + Texto(req, "IdPedido") + " está cancelado");
                if (carga != null && req.TryGetValue(carga, out object valores) && valores is Dictionary<string, object> campos)
                {
                    foreach (var c in campos) pedido[vRenomear.TryGetValue(c.Key, out string nome) ? nome : c.Key] = c.Value;
                }
                pedido["fase_atual"] = fase;
                if (data != null) pedido[data] = Agora();
                return Status(1, "Pedido " + Texto(pedido, "id") + ": " + fase);
            };
        }
    }
}
