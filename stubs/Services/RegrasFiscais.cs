// Stand-in (not the real thing) for the tax-rule service that SafeIMendes posts to at HostRest: for the client
// companies of data/regrasfiscais.json (by CNPJ) it answers the tax class of each product it knows (by EAN or by its
// own code) with one rule per UF asked, keeps a log of the consultations (the access history), lists the products
// whose rule changed since the company last consulted them, gives product descriptions, and keeps each company's
// returned (rejected) products until they are removed. The answer is always {Status, Descricao, Json}; state is in
// memory for the run.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Web.Script.Serialization;

namespace Services
{
    public class RegrasFiscais
    {
        readonly Dictionary<string, object> fClientes, fProdutos, fGrupos;
        readonly object fTrava = new object();

        public RegrasFiscais(string pasta)
        {
            var dados = (Dictionary<string, object>)Servicos.LerDados(pasta, "regrasfiscais.json");
            fClientes = (Dictionary<string, object>)dados["clientes"];
            fProdutos = (Dictionary<string, object>)dados["produtos"];
            fGrupos = (Dictionary<string, object>)dados["grupos"];
            foreach (Dictionary<string, object> c in fClientes.Values)
            {
                c["acessos"] = ((object[])c["acessos"]).Cast<Dictionary<string, object>>().ToList();
                c["devolvidos"] = ((object[])c["devolvidos"]).Cast<Dictionary<string, object>>().ToList();
            }
        }

        static readonly JavaScriptSerializer vJson = new JavaScriptSerializer();

        static Dictionary<string, object> D(object o) => (Dictionary<string, object>)o;

        static string Hoje() => DateTime.Now.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

        static Resposta Resp(int status, string descricao, object json = null) =>
            Resposta.Json(new Dictionary<string, object> { ["Status"] = status, ["Descricao"] = descricao, ["Json"] = json == null ? null : vJson.Serialize(json) });

        /// <summary>Lê o pedido, acha a empresa pelo CNPJ e chama o serviço com ela; empresa desconhecida é recusada.</summary>
        public Func<Pedido, Resposta> Servico(Func<Dictionary<string, object>, Dictionary<string, object>, string[], Resposta> servico)
        {
            return p =>
            {
                var req = D(vJson.DeserializeObject(p.Corpo));
                // RegrasFiscais traz o CNPJ no cabeçalho; os de EnviaRecebeDados, em Dados: "cnpj|..." ou um JSON com cnpj
                string texto = req.ContainsKey("Dados") ? Convert.ToString(req["Dados"]) : null;
                string[] dados = texto == null ? new[] { Convert.ToString(D(req["cabecalho"])["cnpj"]) }
                    : texto.StartsWith("{") ? new[] { Convert.ToString(D(vJson.DeserializeObject(texto))["cnpj"]), texto } : texto.Split('|');
                lock (fTrava)
                {
                    if (!fClientes.TryGetValue(dados[0], out object cliente)) return Resp(0, "Erro: CNPJ " + dados[0] + " não é cliente do serviço");
                    return servico(D(cliente), req, dados);
                }
            };
        }

        /// <summary>A classe de cada produto conhecido (codigo = EAN com tipoCodigo 0, senão codIMendes = código do serviço), uma regra por UF.</summary>
        public Resposta Regras(Dictionary<string, object> cliente, Dictionary<string, object> req, string[] dados)
        {
            var ufs = ((object[])req["uf"]).Cast<string>().ToArray();
            // (o código como veio, o EAN do cadastro, o produto)
            var achados = new List<Tuple<string, string, Dictionary<string, object>>>();
            var enviados = (object[])req["produto"] ?? new object[0];
            foreach (Dictionary<string, object> env in enviados)
            {
                string ean = Convert.ToInt32(env["tipoCodigo"]) == 0 ? Convert.ToString(env["codigo"]) : null;
                var achado = fProdutos.FirstOrDefault(pr => ean != null ? pr.Key.TrimStart('0') == ean.TrimStart('0') : Convert.ToString(D(pr.Value)["id"]) == Convert.ToString(env["codIMendes"]));
                if (achado.Value != null) achados.Add(Tuple.Create(ean ?? achado.Key, achado.Key, D(achado.Value)));
            }
            var consultas = D(cliente["consultas"]);
            var grupos = new List<object>();
            foreach (var g in achados.GroupBy(a => (string)a.Item3["grupo"]))
            {
                var grupo = D(fGrupos[g.Key]);
                var regras = D(grupo["regras"]);
                grupos.Add(new Dictionary<string, object>
                {
                    ["codigo"] = g.Key, ["ncm"] = grupo["ncm"], ["cest"] = grupo["cest"], ["piscofins"] = grupo["piscofins"], ["ipi"] = grupo["ipi"],
                    ["regra"] = ufs.Where(regras.ContainsKey).Select(uf => regras[uf]).ToArray(),
                    ["produto"] = g.Select(a => a.Item1).ToArray(),
                    ["codIMendes"] = g.Select(a => a.Item3["id"]).ToArray(),
                });
                foreach (var a in g) consultas[a.Item2] = Hoje();
            }
            // cada consulta de regras é um consumo, que o histórico de acesso mostra
            ((List<Dictionary<string, object>>)cliente["acessos"]).Add(new Dictionary<string, object> { ["data"] = Hoje(), ["metodo"] = "SANEAMENTO", ["enviados"] = enviados.Length, ["retornados"] = achados.Count });
            string mensagem = achados.Count > 0 ? "OK" : "Nenhum produto localizado";
            return Resp(1, mensagem, new Dictionary<string, object> { ["cabecalho"] = new Dictionary<string, object> { ["mensagem"] = mensagem }, ["grupo"] = grupos });
        }

        /// <summary>O primeiro e o último consumo, as consultas por dia e serviço, e os produtos devolvidos da empresa.</summary>
        public Resposta Historico(Dictionary<string, object> cliente, Dictionary<string, object> req, string[] dados)
        {
            var acessos = (List<Dictionary<string, object>>)cliente["acessos"];
            var devolvidos = (List<Dictionary<string, object>>)cliente["devolvidos"];
            var datas = acessos.Select(a => (string)a["data"]).OrderBy(d => d, StringComparer.Ordinal).ToList();
            var resumo = new Dictionary<string, object>
            {
                ["dataPrimeiroConsumo"] = datas.FirstOrDefault() ?? "NULL",
                ["dataUltimoConsumo"] = datas.LastOrDefault() ?? "NULL",
                ["produtosPendentes_DataInicio"] = cliente["pendentesDesde"] ?? "NULL",
                ["produtosPendentes_Devolvidos"] = devolvidos.Count,
                ["produtosPendentes_EAN"] = cliente["pendentesEAN"],
                ["produtosPendentes_Interno"] = cliente["pendentesInterno"],
            };
            var detalhes = acessos.GroupBy(a => (string)a["data"] + "|" + a["metodo"]).Select(g => new Dictionary<string, object>
            {
                ["data"] = g.First()["data"], ["metodo"] = g.First()["metodo"], ["msg"] = "",
                ["requisicoes"] = g.Count(), ["enviados"] = g.Sum(a => Convert.ToInt32(a["enviados"])), ["retornados"] = g.Sum(a => Convert.ToInt32(a["retornados"])),
            }).ToList();
            return Resp(1, "OK", new Dictionary<string, object> { ["resumo"] = resumo, ["detalhes"] = detalhes, ["prodDevolvidos"] = devolvidos });
        }

        /// <summary>Dados = cnpj|UF|máximo: os produtos consultados cuja regra na UF foi revista depois da última consulta.</summary>
        public Resposta Alterados(Dictionary<string, object> cliente, Dictionary<string, object> req, string[] dados)
        {
            var alterados = new List<object>();
            foreach (var c in D(cliente["consultas"]).OrderBy(c => c.Key, StringComparer.Ordinal))
            {
                var regras = D(D(fGrupos[(string)D(fProdutos[c.Key])["grupo"]])["regras"]);
                if (dados.Length > 1 && regras.TryGetValue(dados[1], out object regra) && string.CompareOrdinal((string)D(regra)["dtrev"], (string)c.Value) > 0)
                    alterados.Add(new Dictionary<string, object> { ["codigo"] = c.Key, ["dtultcons"] = c.Value, ["dtrev"] = D(regra)["dtrev"] });
            }
            int maximo = dados.Length > 2 && int.TryParse(dados[2], out int m) ? m : alterados.Count;
            alterados = alterados.Take(maximo).ToList();
            return Resp(1, "OK", new Dictionary<string, object> { ["cabecalho"] = new Dictionary<string, object> { ["produtosRetornados"] = alterados.Count }, ["produto"] = alterados });
        }

        /// <summary>Dados = cnpj|EAN|EAN...: a descrição e o código do serviço de cada EAN conhecido.</summary>
        public Resposta Descricoes(Dictionary<string, object> cliente, Dictionary<string, object> req, string[] dados)
        {
            var produtos = dados.Skip(1).Select(e => e.Trim()).Where(fProdutos.ContainsKey).Distinct()
                .Select(e => new Dictionary<string, object> { ["id"] = D(fProdutos[e])["id"], ["descricao"] = D(fProdutos[e])["descricao"], ["ean"] = e }).ToList();
            return Resp(1, "OK", new Dictionary<string, object> { ["cabecalho"] = new Dictionary<string, object> { ["produtosRetornados"] = produtos.Count }, ["produto"] = produtos });
        }

        /// <summary>Dados = {cnpj, produtos: [{id}]}: tira esses produtos dos devolvidos da empresa.</summary>
        public Resposta RemoverDevolvidos(Dictionary<string, object> cliente, Dictionary<string, object> req, string[] dados)
        {
            var ids = ((object[])D(vJson.DeserializeObject(dados[1]))["produtos"]).Select(p => Convert.ToString(D(p)["id"])).ToList();
            int removidos = ((List<Dictionary<string, object>>)cliente["devolvidos"]).RemoveAll(d => ids.Contains(Convert.ToString(d["id"])));
            return Resp(1, "OK", new Dictionary<string, object>
            {
                ["sucesso"] = removidos > 0,
                ["mensagem"] = removidos > 0 ? removidos + " produto(s) removido(s) dos devolvidos" : "Produto " + string.Join(",", ids) + " não está entre os devolvidos",
            });
        }
    }
}
