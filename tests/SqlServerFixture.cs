using System;
using System.Data.SqlClient;
using System.IO;
using SqlServer;

namespace Tests
{
    /// <summary>
    /// Starts the SQL Server stand-in (stubs/SqlServer) in this process on a free port, its databases in a new temp folder
    /// (each created from schema.sql on first use), and stops it. Use it as IClassFixture&lt;SqlServerFixture&gt;.
    /// </summary>
    public class SqlServerFixture : IDisposable
    {
        public const string Senha = "Senha#123";
        readonly ServidorTds vServidor;

        public SqlServerFixture()
        {
            Pasta = Path.Combine(Path.GetTempPath(), "sqlserver-" + Guid.NewGuid().ToString("N"));
            vServidor = new ServidorTds(0, Senha, Pasta);
        }

        /// <summary>The folder of the .db files (one SQLite file per database name).</summary>
        public string Pasta { get; }

        /// <summary>The value of the code's bdServer property, e.g. "127.0.0.1,40123".</summary>
        public string bdServer => "127.0.0.1," + vServidor.Porta;

        /// <summary>The code's own connection string form (fGetConnectionString of the COM classes).</summary>
        public string ConnectionString(string pBanco = "ERP") =>
            $"Server={bdServer};Database={pBanco};User Id=sa;Password={Senha};Application Name=SafeVeltatecNFUtils;MultipleActiveResultSets=True";

        /// <summary>Runs seed SQL (T-SQL as the code writes it) and returns the rows affected.</summary>
        public int Executar(string pSql, string pBanco = "ERP")
        {
            using (SqlConnection con = new SqlConnection(ConnectionString(pBanco)))
            {
                con.Open();
                return new SqlCommand(pSql, con).ExecuteNonQuery();
            }
        }

        /// <summary>Reads back the first column of the first row.</summary>
        public object Escalar(string pSql, string pBanco = "ERP")
        {
            using (SqlConnection con = new SqlConnection(ConnectionString(pBanco)))
            {
                con.Open();
                return new SqlCommand(pSql, con).ExecuteScalar();
            }
        }

        public void Dispose()
        {
            SqlConnection.ClearAllPools();
            vServidor.Dispose();
            try { Directory.Delete(Pasta, true); } catch (IOException) { }
        }
    }
}
