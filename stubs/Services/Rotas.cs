// Stand-in (not the real thing): the endpoint table of the services stand-in (Servicos.cs), and the vendor's
// REST services it answers from the data files: CEP/CNPJ/CPF lookups, the NCM/CEST/drug lists, the licence
// server (always refuses) and the billing (open boletos: unpaid). Later services add their rows here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Text;
using System.Text.RegularExpressions;

namespace Services
{
    public static class Rotas
    {
        const string Fiscal = "app.fiscal-services.example";
        const string Erp = "app.erp-service.example";
        const string Local = "127.0.0.1";

        /// <summary>(host, prefixo do caminho) -> tratador; a primeira que casa atende.</summary>
        public static List<Rota> Criar(string pasta)
        {
            var sngpc = new Sngpc(pasta);
            var nfse = new NfseBetha(pasta);
            var loja = new ECommerce(pasta);
            var regras = new RegrasFiscais(pasta);
            var sefaz = new Sefaz(pasta);
            return new List<Rota>
            {
                new Rota(Fiscal, "/HubDev/api/cep/", Consulta(pasta, "cep.json", "CEP")),
                new Rota(Fiscal, "/HubDev/api/CNPJ/", Consulta(pasta, "cnpj.json", "CNPJ")),
                new Rota(Fiscal, "/HubDev/api/CPF/", Consulta(pasta, "cpf.json", "CPF")),
                new Rota(Fiscal, "/coreapi/api/CadEFDNCM", Lista(pasta, "ncm.json")),
                new Rota(Erp, "/erpapi/api/CadEFDCEST", Lista(pasta, "cest.json")),
                new Rota(Erp, "/erpapi/api/produtosguiafarm", Lista(pasta, "guiafarm.json")),
                // Servidor de licença (entrega o contrato do cliente): sempre recusa.
                new Rota(Erp, "/erpapi/api/cadclientes/", p => Resposta.Json("[]")),
                new Rota(Erp, "/erpapi/api/oprfinanceiroclientesboletos/", Boletos(pasta)),
                new Rota("sngpc.anvisa.gov.br", "/webservice/sngpc.asmx", sngpc.Atender),
                new Rota("e-gov.betha.com.br", "/e-nota-contribuinte-ws/nfseWS", nfse.Atender),
                // No HostRest (pelo caminho): o gateway de e-commerce e o serviço de regras fiscais. Um prefixo que
                // case com o começo de outro vem depois dele ("/pedidoSeparacao" casa com "/pedidos").
                new Rota(Local, "/produtoscadastra", loja.Operacao(ECommerce.Cadastrar)),
                new Rota(Local, "/Produtos", loja.Operacao(ECommerce.Produtos)),
                new Rota(Local, "/atprecos", loja.Operacao(ECommerce.Atualizar("Precos", "custo", "precoCusto", "preco", "precoVenda"))),
                new Rota(Local, "/atestoque", loja.Operacao(ECommerce.Atualizar("Estoque", "estoque", "estoque"))),
                new Rota(Local, "/pedidocancelado", loja.Operacao(ECommerce.Fase("PedidoCancelado", "cancelado", "data_cancelado"))),
                new Rota(Local, "/pedidoPago", loja.Operacao(ECommerce.Fase("PedidoPago", "pago", "data_pagamento"))),
                new Rota(Local, "/pedidoSeparacao", loja.Operacao(ECommerce.Fase("PedidoSeparacao", "em separação", "data_separacao"))),
                new Rota(Local, "/pedidoNFe", loja.Operacao(ECommerce.Fase("PedidoNFe", "faturado", null))),
                new Rota(Local, "/pedidoEntrega", loja.Operacao(ECommerce.Fase("PedidoEntrega", "enviado", "data_enviado"))),
                new Rota(Local, "/pedidoConcluido", loja.Operacao(ECommerce.Fase(null, "concluído", "data_concluido"))),
                new Rota(Local, "/pedidos", loja.Operacao(ECommerce.Pedidos)),
                new Rota(Local, "/RegrasFiscais", regras.Servico(regras.Regras)),
                new Rota(Local, "/HistoricoAcesso", regras.Servico(regras.Historico)),
                new Rota(Local, "/Alterados", regras.Servico(regras.Alterados)),
                new Rota(Local, "/DescrProdutos", regras.Servico(regras.Descricoes)),
                new Rota(Local, "/RemoveDevolvidos", regras.Servico(regras.RemoverDevolvidos)),
                // Busca das NF-e destinadas do fornecedor (pelo HostRest), que pede à autoridade fiscal
                new Rota(Local, "/BuscarDestinadas", sefaz.BuscarDestinadas),
                // Autoridade fiscal (NF-e, Ambiente Nacional, MDF-e): uma rota por endereço, em Sefaz.cs
            }.Concat(sefaz.Rotas()).ToList();
        }

        /// <summary>O registro do número (só dígitos) como &lt;xml&gt;&lt;campo&gt;valor&lt;/campo&gt;...&lt;/xml&gt; dentro do retorno; 404 se não houver.</summary>
        static Func<Pedido, Resposta> Consulta(string pasta, string arquivo, string nome)
        {
            var registros = (Dictionary<string, object>)Servicos.LerDados(pasta, arquivo);
            return p =>
            {
                string numero = p.Resto.Trim('/');
                if (!registros.TryGetValue(numero, out object registro))
                {
                    return Resposta.Xml($"<?xml version=\"1.0\" encoding=\"utf-8\"?><retorno><status>ERRO</status><mensagem>{nome} {SecurityElement.Escape(numero)} não encontrado</mensagem></retorno>", 404);
                }
                var campos = ((Dictionary<string, object>)registro).Select(c => $"<{c.Key}>{SecurityElement.Escape(Convert.ToString(c.Value))}</{c.Key}>");
                return Resposta.Xml($"<?xml version=\"1.0\" encoding=\"utf-8\"?><retorno><status>OK</status><xml>{string.Concat(campos)}</xml></retorno>");
            };
        }

        static Func<Pedido, Resposta> Lista(string pasta, string arquivo)
        {
            string json = File.ReadAllText(Path.Combine(pasta, arquivo), Encoding.UTF8);
            return p => Resposta.Json(json);
        }

        /// <summary>Os boletos em aberto (não pagos) do CNPJ na empresa cEmpresa; [] quando não há.</summary>
        static Func<Pedido, Resposta> Boletos(string pasta)
        {
            var boletos = ((object[])Servicos.LerDados(pasta, "boletos.json")).Cast<Dictionary<string, object>>().ToList();
            string[] campos = { "NossoNumero", "LinhaDigitavel", "DataVencimento", "Valor" };
            return p =>
            {
                var m = Regex.Match(p.Resto, @"cEmpresa=(\d+),.*\](\d+)$");
                var abertos = boletos.Where(b => m.Success && (string)b["CpfCnpj"] == m.Groups[2].Value && b["cEmpresa"].ToString() == m.Groups[1].Value && !(bool)b["Pago"]);
                return Resposta.Json(abertos.Select(b => campos.ToDictionary(c => c, c => b[c])).ToList());
            };
        }
    }
}
