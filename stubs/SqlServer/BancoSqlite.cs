// Stand-in for the ERP's SQL Server database, not the real thing: one SQLite file per database name, created from
// schema.sql, running the T-SQL that the code sends after translating the few forms SQLite does not read.
using Mono.Data.Sqlite;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServer
{
    public enum TipoColuna { Bit, Int1, Int2, Int4, Int8, Decimal, Float, DataHora, Texto, Binario }

    public class Coluna
    {
        public string Nome;
        public TipoColuna Tipo;
        public byte Precisao, Escala;
    }

    /// <summary>
    /// O resultado de uma instrução: colunas e linhas (SELECT), linhas afetadas (INSERT/UPDATE/DELETE) ou erro
    /// </summary>
    public class Resultado
    {
        public Coluna[] Colunas;
        public List<object[]> Linhas;
        public int Afetadas = -1;
        public ushort Comando;
        public string Erro;
    }

    public class BancoSqlite : IDisposable
    {
        #region "Esquema e funções"

        static readonly object vTrava = new object();
        static readonly Dictionary<string, KeyValuePair<string[], string>> vProcedimentos = new Dictionary<string, KeyValuePair<string[], string>>(StringComparer.OrdinalIgnoreCase);
        static string vEsquema;

        /// <summary>
        /// Lê o schema.sql: os CREATE PROCEDURE ficam guardados (EXEC os executa), o resto cria cada banco novo
        /// </summary>
        public static void fCarregarEsquema(string pArquivo)
        {
            lock (vTrava)
            {
                if (vEsquema != null) { return; }
                SqliteFunction.RegisterFunction(typeof(FApenasNumeros));
                SqliteFunction.RegisterFunction(typeof(FGetBase64Binary));
                // A procedure's body runs from AS only to the first semicolon that ends a line,
                // where SQL Server keeps every statement of the CREATE PROCEDURE batch.
                vEsquema = Regex.Replace(File.ReadAllText(pArquivo), @"^CREATE\s+PROCEDURE\s+(?:dbo\.)?(\w+)(.*?)\bAS\b(.*?);[ \t]*$", m =>
                {
                    string[] parametros = Regex.Matches(m.Groups[2].Value, @"@\w+").Cast<Match>().Select(p => p.Value).ToArray();
                    vProcedimentos[m.Groups[1].Value] = new KeyValuePair<string[], string>(parametros, m.Groups[3].Value);
                    return "";
                }, RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.Multiline);
            }
        }

        [SqliteFunction(Name = "fApenasNumeros", Arguments = 1, FuncType = FunctionType.Scalar)]
        class FApenasNumeros : SqliteFunction
        {
            public override object Invoke(object[] args) => args[0] is DBNull ? args[0] : new string(Convert.ToString(args[0], CultureInfo.InvariantCulture).Where(char.IsDigit).ToArray());
        }

        [SqliteFunction(Name = "fGetBase64Binary", Arguments = 1, FuncType = FunctionType.Scalar)]
        class FGetBase64Binary : SqliteFunction
        {
            public override object Invoke(object[] args) => args[0] is byte[] b ? Convert.ToBase64String(b) : args[0];
        }

        #endregion

        readonly SqliteConnection vConexao;
        readonly string vPasta, vNome;
        readonly HashSet<string> vAnexados = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        public bool EmTransacao;

        public BancoSqlite(string pPasta, string pNome)
        {
            vPasta = pPasta;
            vNome = pNome;
            vConexao = fAbrir(pNome);
        }

        /// <summary>
        /// Any character other than a letter, digit or _ becomes _, so database names such as a-b
        /// and a_b share one file, where SQL Server keeps them apart.
        /// </summary>
        static string fSeguro(string pNome) => Regex.Replace(pNome ?? "", @"[^\w]", "_");

        SqliteConnection fAbrir(string pNome)
        {
            string arquivo = Path.Combine(vPasta, fSeguro(pNome) + ".db");
            lock (vTrava)
            {
                // A database name with no file yet gets a new one built from the schema, where SQL
                // Server answers a login or reference to an unknown database with an error.
                bool novo = !File.Exists(arquivo);
                // WAL: quem lê não trava quem grava (o provedor pede o modo a cada abertura; o padrão dele é Delete)
                SqliteConnection con = new SqliteConnection("Data Source=" + arquivo + ";Journal Mode=WAL");
                con.Open();
                if (novo) { fExecutarTexto(con, vEsquema); }
                return con;
            }
        }

        static void fExecutarTexto(SqliteConnection pCon, string pSql)
        {
            using (SqliteCommand cmd = pCon.CreateCommand())
            {
                cmd.CommandText = pSql;
                cmd.ExecuteNonQuery();
            }
        }

        public void Dispose() => vConexao.Dispose();

        #region "Transações"

        public void fIniciar() { fExecutarTexto(vConexao, "BEGIN"); EmTransacao = true; }

        public void fConfirmar() { fExecutarTexto(vConexao, "COMMIT"); EmTransacao = false; }

        public void fDesfazer()
        {
            if (EmTransacao) { fExecutarTexto(vConexao, "ROLLBACK"); }
            EmTransacao = false;
        }

        #endregion

        #region "Tradução do T-SQL"

        static readonly Regex vRxTraducao = new Regex(@"'(?:[^']|'')*'|\[[^\]]*\]|\b(\w+)\.dbo\.|\bdbo\.|\bISNULL\s*\(", RegexOptions.IgnoreCase);

        /// <summary>
        /// ISNULL( vira IFNULL(, o prefixo dbo. sai e BANCO.dbo.Tabela lê o arquivo daquele banco (ATTACH)
        /// </summary>
        string fTraduzir(string pSql) => vRxTraducao.Replace(pSql, m =>
        {
            if (m.Value[0] == '\'' || m.Value[0] == '[') { return m.Value; }
            if (m.Groups[1].Success) { return fAnexar(m.Groups[1].Value) + "."; }
            return m.Value.StartsWith("dbo", StringComparison.OrdinalIgnoreCase) ? "" : "IFNULL(";
        });

        string fAnexar(string pBanco)
        {
            if (string.Equals(pBanco, vNome, StringComparison.OrdinalIgnoreCase)) { return "main"; }
            if (vAnexados.Add(pBanco))
            {
                fAbrir(pBanco).Dispose();
                using (SqliteCommand cmd = vConexao.CreateCommand())
                {
                    cmd.CommandText = "ATTACH DATABASE @arquivo AS [" + fSeguro(pBanco) + "]";
                    cmd.Parameters.Add(new SqliteParameter("@arquivo", Path.Combine(vPasta, fSeguro(pBanco) + ".db")));
                    cmd.ExecuteNonQuery();
                }
            }
            return "[" + fSeguro(pBanco) + "]";
        }

        /// <summary>
        /// Troca por '_' o que está dentro de literais, colchetes e parênteses, deixando à vista o nível zero
        /// </summary>
        static string fMascara(string s)
        {
            char[] c = s.ToCharArray();
            int nivel = 0;
            char fim = '\0';
            for (int i = 0; i < c.Length; i++)
            {
                char ch = s[i];
                if (fim != '\0') { if (ch == fim) { fim = '\0'; } c[i] = '_'; }
                else if (ch == '\'' || ch == '[') { fim = ch == '[' ? ']' : '\''; c[i] = '_'; }
                else if (ch == '(') { if (nivel++ > 0) { c[i] = '_'; } }
                else if (ch == ')') { if (--nivel > 0) { c[i] = '_'; } }
                else if (nivel > 0) { c[i] = '_'; }
            }
            return new string(c);
        }

        /// <summary>
        /// Divide o texto nos separadores de nível zero
        /// </summary>
        static List<string> fDividir(string pSql, char pSeparador)
        {
            List<string> partes = new List<string>();
            string mascara = fMascara(pSql);
            int inicio = 0;
            for (int i = 0; i <= pSql.Length; i++)
            {
                if (i == pSql.Length || mascara[i] == pSeparador)
                {
                    partes.Add(pSql.Substring(inicio, i - inicio));
                    inicio = i + 1;
                }
            }
            return partes;
        }

        #endregion

        #region "Execução"

        /// <summary>
        /// Executa um lote (uma ou mais instruções), parando no primeiro erro
        /// </summary>
        public List<Resultado> fExecutar(string pSql, List<KeyValuePair<string, object>> pParametros)
        {
            List<Resultado> resultados = new List<Resultado>();
            try
            {
                // Statements are split only at semicolons outside strings, brackets and
                // parentheses; SQL Server needs no separator, so two statements on separate lines
                // without one reach SQLite as one text.
                foreach (string instrucao in fDividir(fTraduzir(pSql), ';'))
                {
                    if (instrucao.Trim() == "") { continue; }
                    Match exec = Regex.Match(instrucao, @"^\s*EXEC(?:UTE)?\s+(\w+)\s*(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                    if (!exec.Success)
                    {
                        resultados.Add(fInstrucao(instrucao, pParametros));
                        continue;
                    }
                    if (!vProcedimentos.TryGetValue(exec.Groups[1].Value, out KeyValuePair<string[], string> proc))
                    {
                        throw new InvalidOperationException($"Could not find stored procedure '{exec.Groups[1].Value}'.");
                    }
                    List<string> argumentos = exec.Groups[2].Value.Trim() == "" ? new List<string>() : fDividir(exec.Groups[2].Value, ',');
                    // Arguments bind by position only and a missing one becomes NULL; SQL Server
                    // also takes named @p = value arguments and raises an error when a parameter
                    // without a default is not supplied.
                    List<KeyValuePair<string, object>> parametros = proc.Key.Select((p, i) => new KeyValuePair<string, object>(p, i < argumentos.Count ? fLiteral(argumentos[i].Trim()) : DBNull.Value)).ToList();
                    resultados.AddRange(fExecutar(proc.Value, parametros));
                }
            }
            catch (Exception ex)
            {
                string msg = ex.Message;
                resultados.Add(new Resultado { Erro = msg.StartsWith("SQLite error") ? msg.Substring(12).Trim() : msg });
            }
            return resultados;
        }

        static object fLiteral(string pTexto)
        {
            if (pTexto.StartsWith("'")) { return pTexto.Substring(1, pTexto.Length - 2).Replace("''", "'"); }
            if (string.Equals(pTexto, "NULL", StringComparison.OrdinalIgnoreCase)) { return DBNull.Value; }
            if (long.TryParse(pTexto, NumberStyles.Integer, CultureInfo.InvariantCulture, out long n)) { return n; }
            // An EXEC argument must be a string, NULL or number literal: a variable or expression
            // ends in a parse error here, while SQL Server accepts variables.
            return double.Parse(pTexto, CultureInfo.InvariantCulture);
        }

        SqliteCommand fComando(string pSql, List<KeyValuePair<string, object>> pParametros)
        {
            SqliteCommand cmd = vConexao.CreateCommand();
            cmd.CommandText = pSql;
            foreach (KeyValuePair<string, object> p in pParametros ?? new List<KeyValuePair<string, object>>())
            {
                cmd.Parameters.Add(new SqliteParameter(p.Key, p.Value ?? DBNull.Value));
            }
            return cmd;
        }

        Resultado fInstrucao(string pSql, List<KeyValuePair<string, object>> pParametros)
        {
            string verbo = Regex.Match(pSql, @"^\s*(\w+)").Groups[1].Value.ToUpperInvariant();
            using (SqliteCommand cmd = fComando(pSql, pParametros))
            using (SqliteDataReader r = cmd.ExecuteReader())
            {
                if (r.FieldCount == 0)
                {
                    ushort comando = (ushort)(verbo == "INSERT" ? 0xC3 : verbo == "DELETE" ? 0xC4 : verbo == "UPDATE" ? 0xC5 : 0);
                    return new Resultado { Comando = comando, Afetadas = comando == 0 ? -1 : r.RecordsAffected };
                }
                Resultado res = new Resultado { Comando = 0xC1, Linhas = new List<object[]>(), Colunas = new Coluna[r.FieldCount] };
                while (r.Read())
                {
                    object[] linha = new object[r.FieldCount];
                    for (int i = 0; i < linha.Length; i++)
                    {
                        // uma data fora do formato ISO (ex.: '01/31/2024', como o SQL Server aceita) vem como texto
                        try { linha[i] = r.GetValue(i); }
                        catch (FormatException) { linha[i] = r.GetString(i); }
                    }
                    res.Linhas.Add(linha);
                }
                for (int i = 0; i < res.Colunas.Length; i++)
                {
                    string tipo = r.GetDataTypeName(i);
                    if (string.IsNullOrEmpty(tipo)) { tipo = fTipoIsNull(pSql, i, res.Colunas.Length, pParametros); }
                    res.Colunas[i] = fColuna(r.GetName(i), tipo, res.Linhas.Select(l => l[i]));
                    foreach (object[] linha in res.Linhas) { linha[i] = fConverter(linha[i], res.Colunas[i].Tipo); }
                }
                return res;
            }
        }

        /// <summary>
        /// ISNULL(coluna, valor) tem no SQL Server o tipo da coluna (ex.: bit): lê o tipo declarado dela
        /// </summary>
        string fTipoIsNull(string pSql, int pIndice, int pTotal, List<KeyValuePair<string, object>> pParametros)
        {
            Match m = Regex.Match(fMascara(pSql), @"^\s*SELECT\s+(.*?)\bFROM\b", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (!m.Success) { return ""; }
            List<string> itens = fDividir(pSql.Substring(m.Groups[1].Index, m.Groups[1].Length), ',');
            Match arg = Regex.Match(itens.Count == pTotal ? itens[pIndice] : "", @"^\s*IFNULL\s*\(\s*([\w\.\[\]]+)\s*,", RegexOptions.IgnoreCase);
            if (!arg.Success) { return ""; }
            using (SqliteCommand cmd = fComando("SELECT " + arg.Groups[1].Value + " " + pSql.Substring(m.Index + m.Length - 4), pParametros))
            using (SqliteDataReader r = cmd.ExecuteReader(CommandBehavior.SchemaOnly))
            {
                return r.GetDataTypeName(0);
            }
        }

        #endregion

        #region "Tipos"

        static Coluna fColuna(string pNome, string pTipo, IEnumerable<object> pValores)
        {
            Coluna c = new Coluna { Nome = pNome };
            Match m = Regex.Match(pTipo.ToUpperInvariant(), @"^\s*(\w*)\s*(?:\(\s*(\d+)\s*(?:,\s*(\d+))?)?");
            switch (m.Groups[1].Value)
            {
                case "BIT": c.Tipo = TipoColuna.Bit; break;
                case "TINYINT": c.Tipo = TipoColuna.Int1; break;
                case "SMALLINT": c.Tipo = TipoColuna.Int2; break;
                case "INT": case "INTEGER": c.Tipo = TipoColuna.Int4; break;
                case "BIGINT": c.Tipo = TipoColuna.Int8; break;
                case "DECIMAL": case "NUMERIC":
                    c.Tipo = TipoColuna.Decimal;
                    c.Precisao = m.Groups[2].Success ? byte.Parse(m.Groups[2].Value) : (byte)18;
                    c.Escala = m.Groups[3].Success ? byte.Parse(m.Groups[3].Value) : (byte)0;
                    break;
                case "MONEY": c.Tipo = TipoColuna.Decimal; c.Precisao = 19; c.Escala = 4; break;
                case "SMALLMONEY": c.Tipo = TipoColuna.Decimal; c.Precisao = 10; c.Escala = 4; break;
                case "FLOAT": case "REAL": case "DOUBLE": c.Tipo = TipoColuna.Float; break;
                case "DATETIME": case "DATE": case "SMALLDATETIME": case "DATETIME2": c.Tipo = TipoColuna.DataHora; break;
                case "VARBINARY": case "BINARY": case "IMAGE": case "BLOB": c.Tipo = TipoColuna.Binario; break;
                // A computed column is typed from the rows it returns, not from its expression as
                // in SQL Server: with no rows or only NULLs it is int, and whole numbers beyond
                // the int range make it bigint.
                case "":
                    // coluna calculada: o tipo sai dos valores (COUNT(*) é int)
                    List<object> valores = pValores.Where(v => !(v is DBNull)).ToList();
                    if (valores.Any(v => v is string)) { c.Tipo = TipoColuna.Texto; }
                    else if (valores.Any(v => v is byte[])) { c.Tipo = TipoColuna.Binario; }
                    else if (valores.Any(v => v is double)) { c.Tipo = TipoColuna.Float; }
                    else { c.Tipo = valores.All(v => Convert.ToInt64(v) >= int.MinValue && Convert.ToInt64(v) <= int.MaxValue) ? TipoColuna.Int4 : TipoColuna.Int8; }
                    break;
                default: c.Tipo = TipoColuna.Texto; break;
            }
            return c;
        }

        static object fConverter(object pValor, TipoColuna pTipo)
        {
            if (pValor == null || pValor is DBNull) { return null; }
            CultureInfo inv = CultureInfo.InvariantCulture;
            switch (pTipo)
            {
                case TipoColuna.Bit: return pValor is string s ? s == "1" || string.Equals(s, "true", StringComparison.OrdinalIgnoreCase) : Convert.ToBoolean(pValor, inv);
                case TipoColuna.Int1: case TipoColuna.Int2: case TipoColuna.Int4: case TipoColuna.Int8: return Convert.ToInt64(pValor, inv);
                case TipoColuna.Decimal: return Convert.ToDecimal(pValor, inv);
                case TipoColuna.Float: return Convert.ToDouble(pValor, inv);
                case TipoColuna.DataHora: return pValor is string d ? DateTime.Parse(d, inv) : Convert.ToDateTime(pValor, inv);
                case TipoColuna.Binario: return pValor is byte[] b ? b : Encoding.UTF8.GetBytes(Convert.ToString(pValor, inv));
                default: return pValor is DateTime dt ? dt.ToString("yyyy-MM-dd HH:mm:ss.fff", inv) : Convert.ToString(pValor, inv);
            }
        }

        #endregion
    }
}
