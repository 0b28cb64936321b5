// Stand-in (not the real thing) for an SMTP server: a sink on 127.0.0.1 (no TLS, no AUTH) that accepts each
// message and writes it to the mail folder, one .eml file a message, headed by its envelope
// (X-Envelope-From: the MAIL FROM, one X-Envelope-To: for each RCPT TO, Bcc included). Nothing is delivered.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Services
{
    public class Smtp : IDisposable
    {
        public int Porta { get; private set; }

        readonly TcpListener fListener;
        readonly string fPasta;
        static int fContador;

        public Smtp(int porta, string pasta)
        {
            fPasta = pasta;
            fListener = new TcpListener(IPAddress.Loopback, porta);
            fListener.Start();
            Porta = ((IPEndPoint)fListener.LocalEndpoint).Port;
            Servicos.Aceitar(fListener, Atender);
        }

        public void Dispose() => fListener.Stop();

        void Atender(TcpClient cliente)
        {
            Stream s = cliente.GetStream();
            string de = null;
            var para = new List<string>();
            Servicos.Escrever(s, "220 127.0.0.1 SMTP stand-in\r\n");
            for (string linha; (linha = Servicos.LerLinha(s)) != null;)
            {
                string cmd = linha.Length >= 4 ? linha.Substring(0, 4).ToUpperInvariant() : linha.ToUpperInvariant();
                string arg = linha.IndexOf(':') > 0 ? linha.Substring(linha.IndexOf(':') + 1).Trim() : "";
                switch (cmd)
                {
                    case "EHLO":
                    // EHLO gets a single 250 line with no extension list, so a client sees no
                    // STARTTLS, AUTH, SIZE or 8BITMIME here, where an SMTP server lists the
                    // extensions it offers.
                    case "HELO": Servicos.Escrever(s, "250 127.0.0.1\r\n"); break;
                    case "MAIL": de = arg; para.Clear(); Servicos.Escrever(s, "250 OK\r\n"); break;
                    case "RCPT":
                        if (de == null) { Servicos.Escrever(s, "503 MAIL FROM primeiro\r\n"); break; }
                        // Any recipient is taken without a check of its address or domain, where
                        // an SMTP server can refuse one with a 5xx reply.
                        para.Add(arg); Servicos.Escrever(s, "250 OK\r\n"); break;
                    case "DATA":
                        if (para.Count == 0) { Servicos.Escrever(s, "503 RCPT TO primeiro\r\n"); break; }
                        Servicos.Escrever(s, "354 Termine com <CRLF>.<CRLF>\r\n");
                        var msg = new StringBuilder();
                        msg.Append("X-Envelope-From: ").Append(de).Append("\r\n");
                        foreach (var p in para) msg.Append("X-Envelope-To: ").Append(p).Append("\r\n");
                        for (string l; (l = Servicos.LerLinha(s)) != null && l != ".";)
                        {
                            msg.Append(l.StartsWith(".") ? l.Substring(1) : l).Append("\r\n");
                        }
                        string nome = $"{DateTime.Now:yyyyMMdd-HHmmss}-{Interlocked.Increment(ref fContador):0000}.eml";
                        File.WriteAllText(Path.Combine(fPasta, nome), msg.ToString(), new UTF8Encoding(false));
                        de = null; para.Clear();
                        Servicos.Escrever(s, "250 OK " + nome + "\r\n"); break;
                    case "RSET": de = null; para.Clear(); Servicos.Escrever(s, "250 OK\r\n"); break;
                    case "NOOP": Servicos.Escrever(s, "250 OK\r\n"); break;
                    case "QUIT": Servicos.Escrever(s, "221 Tchau\r\n"); return;
                    default: Servicos.Escrever(s, "502 Comando não implementado\r\n"); break;
                }
            }
        }

    }
}
