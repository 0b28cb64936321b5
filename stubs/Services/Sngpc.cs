// Stand-in (not the real thing) for the SNGPC web service (SOAP), where a pharmacy sends its bookkeeping of
// controlled drugs: it checks the user and password against data/sngpc.json, unzips the file it is sent,
// checks the MD5 the sender computed over the XML text without CR/LF/TAB, keeps the file for the run and
// answers a receipt; ConsultaDadosArquivoSNGPC answers for a hash it keeps or says it has none.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace Services
{
    public class Sngpc
    {
        const string ErroLogin = "ERRO - Usuário ou senha inválidos";

        class Arquivo { public string Usuario, Cnpj; public DateTime Recebido; public int Tamanho; }

        readonly Dictionary<string, object> fUsuarios;
        readonly Dictionary<string, Arquivo> fArquivos = new Dictionary<string, Arquivo>(StringComparer.OrdinalIgnoreCase);

        public Sngpc(string pasta)
        {
            fUsuarios = (Dictionary<string, object>)Servicos.LerDados(pasta, "sngpc.json");
        }

        public Resposta Atender(Pedido p)
        {
            Soap soap;
            try { soap = Soap.Ler(p); }
            catch (Exception ex) { return Soap.Falha("Pedido SOAP inválido: " + ex.Message); }
            string[] a = soap.Parametros;
            switch (soap.Operacao.LocalName)
            {
                case "ValidarUsuario":
                    return soap.Responder("ValidarUsuarioResult", Login(a[0], a[1]) == null ? ErroLogin : "Usuário validado com sucesso");
                case "EnviaArquivoSNGPC":
                    return soap.Responder("EnviaArquivoSNGPCResult", Enviar(a[0], a[1], a[2], a[3]));
                case "ConsultaDadosArquivoSNGPC":
                    return soap.Responder("ConsultaDadosArquivoSNGPCResult", Consultar(a[0], a[1], a[2], a[3]));
                default:
                    return Soap.Falha("Operação desconhecida: " + soap.Operacao.LocalName);
            }
        }

        /// <summary>O cadastro do usuário quando a senha confere; senão null.</summary>
        Dictionary<string, object> Login(string usuario, string senha)
        {
            return fUsuarios.TryGetValue(usuario ?? "", out object u) && (string)((Dictionary<string, object>)u)["senha"] == senha ? (Dictionary<string, object>)u : null;
        }

        string Enviar(string usuario, string senha, string zipBase64, string hash)
        {
            var u = Login(usuario, senha);
            if (u == null) return ErroLogin;
            string xml;
            try
            {
                using (var zip = new ZipArchive(new MemoryStream(Convert.FromBase64String(zipBase64))))
                using (var leitor = new StreamReader(zip.Entries.First().Open(), Encoding.UTF8))
                {
                    xml = leitor.ReadToEnd();
                }
                new XmlDocument().LoadXml(xml);
            }
            catch (Exception ex)
            {
                return "ERRO - Arquivo inválido: " + ex.Message;
            }
            byte[] md5 = MD5.Create().ComputeHash(Encoding.ASCII.GetBytes(xml.Replace("\r", "").Replace("\n", "").Replace("\t", "")));
            string calculado = BitConverter.ToString(md5).Replace("-", "");
            if (!calculado.Equals(hash, StringComparison.OrdinalIgnoreCase))
            {
                return $"ERRO - O hash informado ({hash}) não confere com o do arquivo ({calculado})";
            }
            lock (fArquivos)
            {
                if (fArquivos.ContainsKey(calculado)) return $"ERRO - Arquivo já enviado (hash {calculado})";
                var arq = new Arquivo { Usuario = usuario, Cnpj = (string)u["cnpj"], Recebido = DateTime.Now, Tamanho = xml.Length };
                fArquivos[calculado] = arq;
                return $"Arquivo recebido com sucesso. Hash: {calculado}. CNPJ: {arq.Cnpj}. Recebido em {arq.Recebido:dd/MM/yyyy HH:mm:ss}";
            }
        }

        string Consultar(string usuario, string senha, string cnpj, string hash)
        {
            if (Login(usuario, senha) == null) return ErroLogin;
            string digitos = new string((cnpj ?? "").Where(char.IsDigit).ToArray());
            lock (fArquivos)
            {
                if (!fArquivos.TryGetValue(hash ?? "", out Arquivo arq) || arq.Cnpj != digitos)
                {
                    return $"ERRO - Nenhum arquivo com o hash {hash} para o CNPJ {cnpj}";
                }
                return $"Hash: {hash.ToUpperInvariant()}. CNPJ: {arq.Cnpj}. Usuário: {arq.Usuario}. Recebido em {arq.Recebido:dd/MM/yyyy HH:mm:ss}. Tamanho: {arq.Tamanho} caracteres. Situação: em análise";
            }
        }
    }
}
