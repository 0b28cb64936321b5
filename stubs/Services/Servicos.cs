// Stand-in (not the real thing) for the remote services the program calls: one process on 127.0.0.1 that is
// an HTTP proxy (absolute-URI requests, and CONNECT ended here with TLS by stubs/certs/server.pfx), a plain
// HTTP server for the URLs given by property, and an SMTP sink (Smtp.cs). Nothing is forwarded to the real
// hosts: each request is answered by the endpoint of the table in Rotas.cs for its host and path, from the
// data files (data/) and the state kept in memory for the run; an unknown one gets 404.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;
using System.Xml;

namespace Services
{
    public class Pedido
    {
        public string Metodo { get; set; }
        public string Host { get; set; }
        public string Caminho { get; set; }
        /// <summary>O que vem depois do prefixo da rota, já sem escapes.</summary>
        public string Resto { get; set; }
        public string Corpo { get; set; }
    }

    public class Resposta
    {
        public int Status { get; set; } = 200;
        public string Tipo { get; set; } = "application/json; charset=utf-8";
        public string Corpo { get; set; } = "";

        public static Resposta Json(object valor) => new Resposta { Corpo = valor as string ?? new JavaScriptSerializer().Serialize(valor) };
        public static Resposta Xml(string xml, int status = 200) => new Resposta { Status = status, Tipo = "text/xml; charset=utf-8", Corpo = xml };
        public static Resposta NaoEncontrado(string msg = "Não encontrado") => new Resposta { Status = 404, Tipo = "text/plain; charset=utf-8", Corpo = msg };
    }

    public class Rota
    {
        public string Host, Caminho;
        public Func<Pedido, Resposta> Tratar;
        public Rota(string host, string caminho, Func<Pedido, Resposta> tratar) { Host = host; Caminho = caminho; Tratar = tratar; }
    }

    /// <summary>Uma chamada SOAP (1.1 ou 1.2): a operação do Body e seus parâmetros em ordem.</summary>
    public class Soap
    {
        public XmlElement Operacao;
        public string[] Parametros;

        public static Soap Ler(Pedido p)
        {
            var doc = new XmlDocument();
            doc.LoadXml(p.Corpo);
            var body = doc.DocumentElement.ChildNodes.OfType<XmlElement>().First(e => e.LocalName == "Body");
            var op = body.ChildNodes.OfType<XmlElement>().First();
            return new Soap { Operacao = op, Parametros = op.ChildNodes.OfType<XmlElement>().Select(e => e.InnerText).ToArray() };
        }

        /// <summary>Responde no envelope, no namespace e na forma (qualificada ou não) em que foi chamado.</summary>
        public Resposta Responder(string nomeResultado, string valor)
        {
            string env = Operacao.OwnerDocument.DocumentElement.NamespaceURI;
            bool qualificado = Operacao.ChildNodes.OfType<XmlElement>().Any(e => e.NamespaceURI != "");
            string res = (qualificado ? "r:" : "") + nomeResultado;
            return new Resposta
            {
                Tipo = (env.Contains("2003/05") ? "application/soap+xml" : "text/xml") + "; charset=utf-8",
                Corpo = $"<?xml version=\"1.0\" encoding=\"utf-8\"?><s:Envelope xmlns:s=\"{env}\"><s:Body><r:{Operacao.LocalName}Response xmlns:r=\"{Operacao.NamespaceURI}\">" +
                        $"<{res}>{SecurityElement.Escape(valor)}</{res}></r:{Operacao.LocalName}Response></s:Body></s:Envelope>"
            };
        }

        public static Resposta Falha(string msg) => Resposta.Xml("<?xml version=\"1.0\" encoding=\"utf-8\"?><s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body><s:Fault>" +
            $"<faultcode>s:Client</faultcode><faultstring>{SecurityElement.Escape(msg)}</faultstring></s:Fault></s:Body></s:Envelope>", 500);
    }

    public class Servicos : IDisposable
    {
        public int PortaHttp { get; private set; }
        public int PortaSmtp { get; private set; }
        public string PastaEmail { get; private set; }
        public string PastaDados { get; private set; }

        readonly TcpListener fHttp;
        readonly Smtp fSmtp;
        readonly X509Certificate2 fCertificado;
        readonly List<Rota> fRotas;

        /// <summary>Cada pedido que chega, antes de ser atendido (quem acompanha o stand-in, como os testes, vê o que o programa enviou).</summary>
        public static event Action<Pedido> Recebido;

        /// <summary>Porta 0 escolhe uma porta livre; sem pasta de dados, usa a cópia de data/ ao lado do programa.</summary>
        public Servicos(int portaHttp, int portaSmtp, string pastaEmail, string pastaDados = null)
        {
            PastaDados = pastaDados ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ServicesData");
            PastaEmail = pastaEmail;
            fCertificado = new X509Certificate2(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "server.pfx"), "1234");
            fRotas = Rotas.Criar(PastaDados);

            fHttp = new TcpListener(IPAddress.Loopback, portaHttp);
            fHttp.Start();
            PortaHttp = ((IPEndPoint)fHttp.LocalEndpoint).Port;
            fSmtp = new Smtp(portaSmtp, pastaEmail);
            PortaSmtp = fSmtp.Porta;
            Aceitar(fHttp, Atender);
        }

        public static void Aceitar(TcpListener listener, Action<TcpClient> atender)
        {
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient cliente;
                    try { cliente = listener.AcceptTcpClient(); }
                    catch (Exception) { return; }
                    ThreadPool.QueueUserWorkItem(_ => { using (cliente) { try { atender(cliente); } catch (Exception ex) { Console.Error.WriteLine(ex.Message); } } });
                }
            }) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            fHttp.Stop();
            fSmtp.Dispose();
        }

        #region "HTTP"

        void Atender(TcpClient cliente)
        {
            Stream stream = cliente.GetStream();
            string[] linha = LerLinha(stream).Split(' ');
            string host = null;
            if (linha[0] == "CONNECT")
            {
                LerCabecalhos(stream);
                host = linha[1].Split(':')[0];
                Escrever(stream, "HTTP/1.1 200 Connection established\r\n\r\n");
                var ssl = new SslStream(stream, false);
                // The TLS handshake asks for no client certificate, so any caller gets through;
                // the real NF-e and MDF-e web services require the issuing company's digital
                // certificate as a client certificate in this handshake.
                ssl.AuthenticateAsServer(fCertificado, false, SslProtocols.Tls | SslProtocols.Tls11 | SslProtocols.Tls12, false);
                stream = ssl;
                linha = LerLinha(stream).Split(' ');
            }
            var cabecalhos = LerCabecalhos(stream);
            string alvo = linha[1], caminho = alvo;
            if (alvo.StartsWith("http://") || alvo.StartsWith("https://"))
            {
                var uri = new Uri(alvo);
                host = uri.Host;
                caminho = uri.PathAndQuery;
            }
            if (cabecalhos.TryGetValue("expect", out string expect) && expect.StartsWith("100"))
            {
                Escrever(stream, "HTTP/1.1 100 Continue\r\n\r\n");
            }
            // The body is read by Content-Length only, so a request sent with Transfer-Encoding:
            // chunked reaches the routes with an empty body, whereas an HTTP/1.1 server has to
            // accept chunked request bodies.
            byte[] corpo = new byte[cabecalhos.TryGetValue("content-length", out string tam) ? int.Parse(tam) : 0];
            for (int lido = 0, n; lido < corpo.Length; lido += n)
            {
                if ((n = stream.Read(corpo, lido, corpo.Length - lido)) == 0) break;
            }

            var pedido = new Pedido { Metodo = linha[0], Host = host ?? "127.0.0.1", Caminho = Uri.UnescapeDataString(caminho), Corpo = Encoding.UTF8.GetString(corpo) };
            Resposta resposta;
            Recebido?.Invoke(pedido);
            try { resposta = Rotear(pedido); }
            catch (Exception ex) { resposta = new Resposta { Status = 500, Tipo = "text/plain; charset=utf-8", Corpo = ex.Message }; }

            byte[] saida = Encoding.UTF8.GetBytes(resposta.Corpo);
            // Each connection serves a single request and then closes, with Connection: close;
            // HTTP/1.1 otherwise keeps the connection open for further requests.
            Escrever(stream, $"HTTP/1.1 {resposta.Status} {(HttpStatusCode)resposta.Status}\r\nContent-Type: {resposta.Tipo}\r\nContent-Length: {saida.Length}\r\nConnection: close\r\n\r\n");
            stream.Write(saida, 0, saida.Length);
            stream.Flush();
            stream.Close();
        }

        /// <summary>Pelo proxy, a rota é escolhida por host e caminho; direto (127.0.0.1/localhost), só pelo caminho.</summary>
        Resposta Rotear(Pedido p)
        {
            bool local = p.Host == "127.0.0.1" || p.Host == "localhost";
            foreach (var rota in fRotas)
            {
                if ((local || string.Equals(rota.Host, p.Host, StringComparison.OrdinalIgnoreCase)) && p.Caminho.StartsWith(rota.Caminho, StringComparison.OrdinalIgnoreCase))
                {
                    p.Resto = p.Caminho.Substring(rota.Caminho.Length);
                    return rota.Tratar(p);
                }
            }
            return Resposta.NaoEncontrado($"Sem serviço para {p.Host}{p.Caminho}");
        }

        /// <summary>Uma linha sem o CRLF; null no fim do stream.</summary>
        public static string LerLinha(Stream s)
        {
            var bytes = new List<byte>();
            int b;
            while ((b = s.ReadByte()) >= 0 && b != '\n')
            {
                if (b != '\r') bytes.Add((byte)b);
            }
            return b < 0 && bytes.Count == 0 ? null : Encoding.UTF8.GetString(bytes.ToArray());
        }

        static Dictionary<string, string> LerCabecalhos(Stream s)
        {
            var cabecalhos = new Dictionary<string, string>();
            for (string l; !string.IsNullOrEmpty(l = LerLinha(s));)
            {
                int i = l.IndexOf(':');
                if (i > 0) cabecalhos[l.Substring(0, i).Trim().ToLowerInvariant()] = l.Substring(i + 1).Trim();
            }
            return cabecalhos;
        }

        public static void Escrever(Stream s, string texto)
        {
            byte[] b = Encoding.UTF8.GetBytes(texto);
            s.Write(b, 0, b.Length);
            s.Flush();
        }

        #endregion

        /// <summary>Lê um arquivo JSON da pasta de dados (objetos viram Dictionary, listas viram object[]).</summary>
        public static object LerDados(string pasta, string arquivo) => new JavaScriptSerializer().DeserializeObject(File.ReadAllText(Path.Combine(pasta, arquivo), Encoding.UTF8));

        static void Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.Error.WriteLine("Uso: Services.exe <porta HTTP/proxy> <porta SMTP> <pasta de e-mail> [pasta de dados]");
                Environment.Exit(1);
            }
            Directory.CreateDirectory(args[2]);
            var servicos = new Servicos(int.Parse(args[0]), int.Parse(args[1]), args[2], args.Length > 3 ? args[3] : null);
            Console.WriteLine($"Proxy/HTTP em 127.0.0.1:{servicos.PortaHttp}, SMTP em 127.0.0.1:{servicos.PortaSmtp}, e-mails em {servicos.PastaEmail}");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
