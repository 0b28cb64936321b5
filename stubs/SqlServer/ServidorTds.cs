// Stand-in for Microsoft SQL Server, not the real thing: a TDS 7.4 server on 127.0.0.1 with just what the managed
// System.Data.SqlClient of Mono sends (PRELOGIN without encryption, LOGIN7 of user sa, SQL batch, RPC sp_executesql,
// transaction-manager requests, attention, and the SMP session layer of MARS), answering from BancoSqlite.
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SqlServer
{
    public class ServidorTds : IDisposable
    {
        readonly TcpListener vListener;
        readonly List<TcpClient> vClientes = new List<TcpClient>();
        public readonly string Senha, Pasta;

        /// <summary>
        /// Escuta em 127.0.0.1:pPorta (0 = uma porta livre) com a senha do sa e a pasta dos arquivos .db
        /// </summary>
        public ServidorTds(int pPorta, string pSenha, string pPasta, string pEsquema = null)
        {
            Senha = pSenha;
            Pasta = pPasta;
            Directory.CreateDirectory(pPasta);
            BancoSqlite.fCarregarEsquema(pEsquema ?? Path.Combine(Path.GetDirectoryName(new Uri(typeof(ServidorTds).Assembly.CodeBase).LocalPath), "schema.sql"));
            vListener = new TcpListener(IPAddress.Loopback, pPorta);
            vListener.Start();
            new Thread(fAceitar) { IsBackground = true }.Start();
        }

        public int Porta => ((IPEndPoint)vListener.LocalEndpoint).Port;

        void fAceitar()
        {
            while (true)
            {
                TcpClient cliente;
                try { cliente = vListener.AcceptTcpClient(); }
                catch { return; }
                lock (vClientes) { vClientes.Add(cliente); }
                new Thread(() => new ConexaoTds(this, cliente).fExecutar()) { IsBackground = true }.Start();
            }
        }

        public void Dispose()
        {
            vListener.Stop();
            lock (vClientes) { vClientes.ForEach(c => c.Close()); }
        }
    }

    class ConexaoTds
    {
        class Sessao
        {
            public ushort Id;
            public uint Enviados, Recebidos;
            public byte[] Pendente = new byte[0];
            public MemoryStream Mensagem = new MemoryStream();
            public byte Tipo;
        }

        static readonly byte[] vCollation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };   // SQL_Latin1_General_CP1_CI_AS

        readonly ServidorTds vServidor;
        readonly TcpClient vCliente;
        readonly Stream vRede;
        readonly Dictionary<ushort, Sessao> vSessoes = new Dictionary<ushort, Sessao>();
        bool vMars;
        int vTamPacote = 4096;
        long vTransacao;
        BancoSqlite vBanco;

        public ConexaoTds(ServidorTds pServidor, TcpClient pCliente)
        {
            vServidor = pServidor;
            vCliente = pCliente;
            vCliente.NoDelay = true;
            vRede = pCliente.GetStream();
            vSessoes[0] = new Sessao();
        }

        public void fExecutar()
        {
            try
            {
                if (fLogin())
                {
                    for (Sessao s = fProximaMensagem(); s != null; s = fProximaMensagem()) { fAtender(s); }
                }
            }
            catch (Exception) { }
            finally
            {
                vBanco?.Dispose();
                vCliente.Close();
            }
        }

        #region "Login"

        bool fLogin()
        {
            // PRELOGIN: sem criptografia; MARS como o cliente pediu
            Sessao s = fProximaMensagem();
            byte[] pre = s.Mensagem.ToArray();
            bool mars = false;
            for (int i = 0; pre[i] != 0xFF; i += 5)
            {
                if (pre[i] == 4) { mars = pre[(pre[i + 1] << 8) | pre[i + 2]] == 1; }
            }
            fEnviar(s, new byte[] { 0, 0, 21, 0, 6, 1, 0, 27, 0, 1, 2, 0, 28, 0, 1, 4, 0, 29, 0, 1, 0xFF, 12, 0, 0x07, 0xD0, 0, 0, 2, 0, (byte)(mars ? 1 : 0) });

            // LOGIN7
            s = fProximaMensagem();
            byte[] l = s.Mensagem.ToArray();
            Func<int, string> campo = p => Encoding.Unicode.GetString(l, BitConverter.ToUInt16(l, p), BitConverter.ToUInt16(l, p + 2) * 2);
            byte[] senha = l.Skip(BitConverter.ToUInt16(l, 44)).Take(BitConverter.ToUInt16(l, 46) * 2).Select(b => (byte)(((b ^ 0xA5) << 4 | (b ^ 0xA5) >> 4) & 0xFF)).ToArray();
            string usuario = campo(40), banco = campo(68);
            vTamPacote = Math.Max(512, Math.Min(32767, BitConverter.ToInt32(l, 8)));

            MemoryStream r = new MemoryStream();
            BinaryWriter w = new BinaryWriter(r);
            // Only the login sa with the configured password gets in, so integrated security and
            // every other login fail with 18456, while SQL Server accepts any login defined on it.
            if (!string.Equals(usuario, "sa", StringComparison.OrdinalIgnoreCase) || Encoding.Unicode.GetString(senha) != vServidor.Senha)
            {
                fErro(w, 18456, 14, $"Login failed for user '{usuario}'.");
                fDone(w, 0xFD, 0x02, 0, 0);
                fEnviar(s, r.ToArray());
                return false;
            }
            if (banco == "") { banco = "master"; }
            vBanco = new BancoSqlite(vServidor.Pasta, banco);

            fEnvChange(w, 1, fBVarChar(banco), fBVarChar("master"));
            fEnvChange(w, 7, new[] { (byte)vCollation.Length }.Concat(vCollation).ToArray(), new byte[] { 0 });
            byte[] programa = fBVarChar("SQL Server stand-in");
            w.Write((byte)0xAD);
            w.Write((ushort)(1 + 4 + programa.Length + 4));
            w.Write(new byte[] { 1, 0x74, 0x00, 0x00, 0x04 });
            w.Write(programa);
            w.Write(new byte[] { 12, 0, 0x07, 0xD0 });
            fEnvChange(w, 4, fBVarChar(vTamPacote.ToString()), fBVarChar("4096"));
            fDone(w, 0xFD, 0, 0, 0);
            fEnviar(s, r.ToArray());
            vMars = mars;
            return true;
        }

        #endregion

        #region "Pedidos"

        void fAtender(Sessao s)
        {
            MemoryStream r = new MemoryStream();
            BinaryWriter w = new BinaryWriter(r);
            BinaryReader m = new BinaryReader(new MemoryStream(s.Mensagem.ToArray()), Encoding.Unicode);
            if (s.Tipo == 6)
            {
                // Requests are answered whole before the next is read, so an attention cancels
                // nothing and only gets the DONE with the attention bit; SQL Server stops the
                // running request.
                fDone(w, 0xFD, 0x20, 0, 0);   // attention: os resultados já foram todos
            }
            else
            {
                try
                {
                    // Bulk load and any other request type get an error here, where SQL Server
                    // handles them.
                    if (s.Tipo != 1 && s.Tipo != 3 && s.Tipo != 14) { throw new NotSupportedException("Pedido TDS " + s.Tipo + " não suportado"); }
                    m.ReadBytes(m.ReadInt32() - 4);   // ALL_HEADERS
                    if (s.Tipo == 1) { fResultados(w, vBanco.fExecutar(new string(m.ReadChars((int)(m.BaseStream.Length - m.BaseStream.Position) / 2)), null), false); }
                    else if (s.Tipo == 3) { fRpc(w, m); }
                    else { fTransacao(w, m.ReadUInt16()); }
                }
                catch (Exception ex)
                {
                    // A failed request is reported as error 50000, severity 16, with the SQLite or
                    // .NET message, so SqlException.Number never carries SQL Server's own numbers
                    // such as 2627 for a duplicate key.
                    fErro(w, 50000, 16, ex.Message);
                    fDone(w, 0xFD, 0x02, 0, 0);
                }
            }
            fEnviar(s, r.ToArray());
        }

        /// <summary>
        /// RPC: só sp_executesql (ProcID 10), com @stmt, @params e os valores
        /// </summary>
        void fRpc(BinaryWriter w, BinaryReader m)
        {
            ushort tam = m.ReadUInt16();
            string proc = tam == 0xFFFF ? (m.ReadUInt16() == 10 ? "sp_executesql" : "?") : new string(m.ReadChars(tam));
            if (!string.Equals(proc, "sp_executesql", StringComparison.OrdinalIgnoreCase)) { throw new NotSupportedException($"Could not find stored procedure '{proc}'."); }
            m.ReadUInt16();
            List<KeyValuePair<string, object>> parametros = new List<KeyValuePair<string, object>>();
            while (m.BaseStream.Position < m.BaseStream.Length)
            {
                string nome = new string(m.ReadChars(m.ReadByte()));
                // The status byte is skipped, so output parameters never get a value back, while
                // SQL Server returns them in RETURNVALUE tokens.
                m.ReadByte();
                parametros.Add(new KeyValuePair<string, object>(nome, fLerValor(m)));
            }
            // The @params declarations are not read: each value keeps the TDS type the client
            // sent, where SQL Server converts each value to its declared type.
            fResultados(w, vBanco.fExecutar((string)parametros[0].Value, parametros.Skip(2).ToList()), true);
        }

        void fTransacao(BinaryWriter w, ushort pTipo)
        {
            byte[] id = BitConverter.GetBytes(vTransacao);
            // The isolation level and name of a begin request are not read, and save points and
            // other requests fail, where SQL Server supports them.
            if (pTipo == 5)
            {
                vBanco.fIniciar();
                id = BitConverter.GetBytes(++vTransacao);
                fEnvChange(w, 8, new byte[] { 8 }.Concat(id).ToArray(), new byte[] { 0 });
            }
            else if (pTipo == 7 || pTipo == 8)
            {
                if (pTipo == 7) { vBanco.fConfirmar(); } else { vBanco.fDesfazer(); }
                fEnvChange(w, (byte)(pTipo == 7 ? 9 : 10), new byte[] { 0 }, new byte[] { 8 }.Concat(id).ToArray());
            }
            else { throw new NotSupportedException("Pedido de transação " + pTipo + " não suportado"); }
            fDone(w, 0xFD, 0, 0, 0);
        }

        /// <summary>
        /// Lê TYPE_INFO e valor de um parâmetro RPC, nos tipos que o SqlClient escolhe pelo valor (string, byte[],
        /// decimal, inteiros, bool, double, DateTime)
        /// </summary>
        static object fLerValor(BinaryReader m)
        {
            byte tipo = m.ReadByte();
            switch (tipo)
            {
                case 0xE7: case 0xA5:
                    // nvarchar / varbinary: até 8000 bytes com tamanho, ou (max) em PLP
                    ushort max = m.ReadUInt16();
                    if (tipo == 0xE7) { m.ReadBytes(5); }
                    byte[] dados;
                    if (max == 0xFFFF)
                    {
                        if (m.ReadUInt64() == ulong.MaxValue) { return DBNull.Value; }
                        MemoryStream plp = new MemoryStream();
                        for (int n = m.ReadInt32(); n > 0; n = m.ReadInt32()) { plp.Write(m.ReadBytes(n), 0, n); }
                        dados = plp.ToArray();
                    }
                    else
                    {
                        ushort n = m.ReadUInt16();
                        if (n == 0xFFFF) { return DBNull.Value; }
                        dados = m.ReadBytes(n);
                    }
                    return tipo == 0xE7 ? Encoding.Unicode.GetString(dados) : (object)dados;
                case 0x6A: case 0x6C:
                    m.ReadByte();
                    byte precisao = m.ReadByte(), escala = m.ReadByte(), tamanho = m.ReadByte();
                    if (tamanho == 0) { return DBNull.Value; }
                    bool positivo = m.ReadByte() == 1;
                    int[] partes = new int[4];
                    for (int i = 0; i < (tamanho - 1) / 4; i++) { partes[i] = m.ReadInt32(); }
                    return new SqlDecimal(precisao, escala, positivo, partes).Value;
                case 0x26: case 0x68: case 0x6D: case 0x6F:
                    m.ReadByte();
                    byte len = m.ReadByte();
                    if (len == 0) { return DBNull.Value; }
                    if (tipo == 0x68) { return m.ReadByte() != 0; }
                    if (tipo == 0x6D) { return len == 4 ? m.ReadSingle() : m.ReadDouble(); }
                    if (tipo == 0x6F) { return new SqlDateTime(m.ReadInt32(), m.ReadInt32()).Value; }
                    return len == 1 ? m.ReadByte() : len == 2 ? m.ReadInt16() : len == 4 ? m.ReadInt32() : m.ReadInt64();
                default:
                    throw new NotSupportedException($"Tipo TDS 0x{tipo:X2} não suportado");
            }
        }

        #endregion

        #region "Tokens"

        /// <summary>
        /// COLMETADATA, ROW e DONE de cada instrução; ERROR se uma falhou. No RPC: DONEINPROC, RETURNSTATUS e DONEPROC.
        /// </summary>
        void fResultados(BinaryWriter w, List<Resultado> pResultados, bool pRpc)
        {
            for (int i = 0; i < pResultados.Count; i++)
            {
                Resultado res = pResultados[i];
                ushort mais = (ushort)(pRpc || i < pResultados.Count - 1 ? 0x01 : 0);
                if (res.Erro != null)
                {
                    fErro(w, 50000, 16, res.Erro);
                    if (!pRpc) { fDone(w, 0xFD, 0x02, 0, 0); }
                    break;
                }
                if (res.Colunas != null)
                {
                    fColMetadata(w, res.Colunas);
                    foreach (object[] linha in res.Linhas)
                    {
                        w.Write((byte)0xD1);
                        for (int c = 0; c < linha.Length; c++) { fValor(w, res.Colunas[c], linha[c]); }
                    }
                    res.Afetadas = res.Linhas.Count;
                }
                fDone(w, (byte)(pRpc ? 0xFF : 0xFD), (ushort)(mais | (res.Afetadas >= 0 ? 0x10 : 0)), res.Comando, Math.Max(0, res.Afetadas));
            }
            if (pRpc)
            {
                w.Write((byte)0x79);
                w.Write(0);
                fDone(w, 0xFE, (ushort)(pResultados.Any(x => x.Erro != null) ? 0x02 : 0), 0, 0);
            }
            else if (pResultados.Count == 0) { fDone(w, 0xFD, 0, 0, 0); }
        }

        static void fColMetadata(BinaryWriter w, Coluna[] pColunas)
        {
            w.Write((byte)0x81);
            w.Write((ushort)pColunas.Length);
            foreach (Coluna c in pColunas)
            {
                w.Write(0);
                // Every column is flagged nullable and carries no table or identity information,
                // where SQL Server reports NOT NULL columns and sends fixed-length types for them.
                w.Write((ushort)0x0001);
                switch (c.Tipo)
                {
                    case TipoColuna.Bit: w.Write(new byte[] { 0x68, 1 }); break;
                    case TipoColuna.Int1: w.Write(new byte[] { 0x26, 1 }); break;
                    case TipoColuna.Int2: w.Write(new byte[] { 0x26, 2 }); break;
                    case TipoColuna.Int4: w.Write(new byte[] { 0x26, 4 }); break;
                    case TipoColuna.Int8: w.Write(new byte[] { 0x26, 8 }); break;
                    case TipoColuna.Float: w.Write(new byte[] { 0x6D, 8 }); break;
                    case TipoColuna.DataHora: w.Write(new byte[] { 0x6F, 8 }); break;
                    case TipoColuna.Decimal: w.Write(new byte[] { 0x6A, 17, c.Precisao, c.Escala }); break;
                    // Binary columns of any declared type and length all go out as varbinary(max).
                    case TipoColuna.Binario: w.Write(new byte[] { 0xA5, 0xFF, 0xFF }); break;
                    // Every text column, char, varchar or nvarchar of any length, goes out as
                    // nvarchar(max) with one collation, so column size and type in the schema
                    // differ from SQL Server's.
                    default: w.Write(new byte[] { 0xE7, 0xFF, 0xFF }); w.Write(vCollation); break;
                }
                w.Write(fBVarChar(c.Nome));
            }
        }

        static void fValor(BinaryWriter w, Coluna c, object v)
        {
            if (c.Tipo == TipoColuna.Texto || c.Tipo == TipoColuna.Binario)
            {
                // nvarchar(max)/varbinary(max): PLP
                if (v == null) { w.Write(ulong.MaxValue); return; }
                byte[] dados = v as byte[] ?? Encoding.Unicode.GetBytes((string)v);
                w.Write((ulong)dados.Length);
                if (dados.Length > 0) { w.Write(dados.Length); w.Write(dados); }
                w.Write(0);
                return;
            }
            if (v == null) { w.Write((byte)0); return; }
            switch (c.Tipo)
            {
                case TipoColuna.Bit: w.Write((byte)1); w.Write((bool)v); break;
                case TipoColuna.Int1: w.Write((byte)1); w.Write((byte)(long)v); break;
                case TipoColuna.Int2: w.Write((byte)2); w.Write((short)(long)v); break;
                case TipoColuna.Int4: w.Write((byte)4); w.Write((int)(long)v); break;
                case TipoColuna.Int8: w.Write((byte)8); w.Write((long)v); break;
                case TipoColuna.Float: w.Write((byte)8); w.Write((double)v); break;
                case TipoColuna.DataHora:
                    // date, datetime2 and smalldatetime values go out as datetime, losing
                    // precision below 1/300 s, and a date before 1753 throws in SqlDateTime, while
                    // SQL Server keeps each type.
                    SqlDateTime d = new SqlDateTime((DateTime)v);
                    w.Write((byte)8); w.Write(d.DayTicks); w.Write(d.TimeTicks);
                    break;
                case TipoColuna.Decimal:
                    SqlDecimal n = SqlDecimal.ConvertToPrecScale(new SqlDecimal((decimal)v), c.Precisao, c.Escala);
                    w.Write((byte)17); w.Write((byte)(n.IsPositive ? 1 : 0));
                    foreach (int parte in n.Data) { w.Write(parte); }
                    break;
            }
        }

        static void fDone(BinaryWriter w, byte pToken, ushort pStatus, ushort pComando, long pLinhas)
        {
            w.Write(pToken);
            w.Write(pStatus);
            w.Write(pComando);
            w.Write(pLinhas);
        }

        static void fErro(BinaryWriter w, int pNumero, byte pClasse, string pMensagem)
        {
            byte[] msg = Encoding.Unicode.GetBytes(pMensagem), servidor = fBVarChar("127.0.0.1");
            w.Write((byte)0xAA);
            w.Write((ushort)(4 + 1 + 1 + 2 + msg.Length + servidor.Length + 1 + 4));
            w.Write(pNumero);
            w.Write((byte)1);
            w.Write(pClasse);
            w.Write((ushort)pMensagem.Length);
            w.Write(msg);
            w.Write(servidor);
            w.Write((byte)0);
            w.Write(1);
        }

        static void fEnvChange(BinaryWriter w, byte pTipo, byte[] pNovo, byte[] pAntigo)
        {
            w.Write((byte)0xE3);
            w.Write((ushort)(1 + pNovo.Length + pAntigo.Length));
            w.Write(pTipo);
            w.Write(pNovo);
            w.Write(pAntigo);
        }

        static byte[] fBVarChar(string s) => new[] { (byte)s.Length }.Concat(Encoding.Unicode.GetBytes(s)).ToArray();

        #endregion

        #region "Pacotes TDS e sessões SMP (MARS)"

        byte[] fLer(int pTamanho)
        {
            byte[] b = new byte[pTamanho];
            for (int lidos = 0, n; lidos < pTamanho; lidos += n)
            {
                if ((n = vRede.Read(b, lidos, pTamanho - lidos)) == 0) { throw new EndOfStreamException(); }
            }
            return b;
        }

        /// <summary>
        /// Devolve a sessão com uma mensagem TDS completa (Tipo, Status e Mensagem), ou null quando o cliente fecha
        /// </summary>
        Sessao fProximaMensagem()
        {
            while (true)
            {
                foreach (Sessao s in vSessoes.Values)
                {
                    while (s.Pendente.Length >= 8 && s.Pendente.Length >= ((s.Pendente[2] << 8) | s.Pendente[3]))
                    {
                        int tam = (s.Pendente[2] << 8) | s.Pendente[3];
                        if (s.Mensagem.Length == 0 && s.Tipo == 0) { s.Tipo = s.Pendente[0]; }
                        s.Mensagem.Write(s.Pendente, 8, tam - 8);
                        bool fim = (s.Pendente[1] & 0x01) != 0;
                        s.Pendente = s.Pendente.Skip(tam).ToArray();
                        if (fim) { return s; }
                    }
                }
                byte[] cab;
                try { cab = fLer(vMars ? 16 : 8); }
                catch (Exception) { return null; }
                if (!vMars)
                {
                    vSessoes[0].Pendente = vSessoes[0].Pendente.Concat(cab).Concat(fLer(((cab[2] << 8) | cab[3]) - 8)).ToArray();
                    continue;
                }
                ushort id = BitConverter.ToUInt16(cab, 2);
                if (cab[1] == 0x01) { vSessoes[id] = new Sessao { Id = id }; }
                else if (cab[1] == 0x04) { vSessoes.Remove(id); }
                else if (cab[1] == 0x08)
                {
                    Sessao s = vSessoes[id];
                    s.Recebidos = BitConverter.ToUInt32(cab, 8);
                    s.Pendente = s.Pendente.Concat(fLer(BitConverter.ToInt32(cab, 4) - 16)).ToArray();
                    fSmp(s, 0x02, new byte[0]);   // ACK: a janela do cliente anda
                }
            }
        }

        /// <summary>
        /// Envia uma resposta (tipo 4) em pacotes do tamanho combinado; no MARS cada pacote vai num DATA da sessão
        /// </summary>
        void fEnviar(Sessao s, byte[] pDados)
        {
            s.Tipo = 0;
            s.Mensagem = new MemoryStream();
            int max = vTamPacote - 8;
            byte id = 1;
            for (int i = 0; i == 0 || i < pDados.Length; i += max, id++)
            {
                int n = Math.Min(max, pDados.Length - i);
                byte[] pacote = new byte[] { 4, (byte)(i + n >= pDados.Length ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 0x33, id, 0 }.Concat(pDados.Skip(i).Take(n)).ToArray();
                if (vMars) { fSmp(s, 0x08, pacote); } else { vRede.Write(pacote, 0, pacote.Length); }
            }
            vRede.Flush();
        }

        void fSmp(Sessao s, byte pFlags, byte[] pDados)
        {
            if (pFlags == 0x08) { s.Enviados++; }
            MemoryStream b = new MemoryStream();
            BinaryWriter w = new BinaryWriter(b);
            w.Write((byte)0x53);
            w.Write(pFlags);
            w.Write(s.Id);
            w.Write(16 + pDados.Length);
            w.Write(s.Enviados);
            w.Write(s.Recebidos + 4);
            w.Write(pDados);
            vRede.Write(b.ToArray(), 0, (int)b.Length);
        }

        #endregion
    }
}
