using System;
using System.Data;
using System.Data.SqlClient;
using Xunit;

namespace Tests
{
    // The SQL Server stand-in as the code reaches it: Mono's SqlClient with the code's connection string (MARS on).
    public class SqlServerTests : IClassFixture<SqlServerFixture>
    {
        readonly SqlServerFixture db;

        public SqlServerTests(SqlServerFixture pDb) => db = pDb;

        /// <summary>
        /// Opens a fresh connection. Callers own it and dispose it with using.
        /// </summary>
        SqlConnection Abrir()
        {
            SqlConnection con = new SqlConnection(db.ConnectionString());
            con.Open();
            return con;
        }

        [Fact]
        public void GravaEmLoteELeComParametros()
        {
            // Two INSERTs run in one batch, and ExecuteNonQuery reports their rows added together:
            // 1 + 1 = 2. The date literal is month first and must read back as the DateTime built
            // below.
            Assert.Equal(2, db.Executar("INSERT INTO Empr_PagF (NossoNumero,LinhaDigitavel,DataVencimento,Valor) VALUES ('L1','123','01/31/2024',10.5);" +
                                        " INSERT INTO Empr_PagF (NossoNumero,Valor) VALUES ('L2',3)"));
            using (SqlConnection con = Abrir())
            {
                SqlCommand cmd = new SqlCommand("SELECT LinhaDigitavel, DataVencimento, Valor FROM Empr_PagF WHERE NossoNumero = @Nosso", con);
                cmd.Parameters.AddWithValue("@Nosso", "L1");
                using (SqlDataReader dr = cmd.ExecuteReader())
                {
                    Assert.True(dr.Read());
                    Assert.Equal("123", dr["LinhaDigitavel"]);
                    Assert.Equal(new DateTime(2024, 1, 31), dr["DataVencimento"]);
                    Assert.Equal(10.5m, (decimal)dr["Valor"]);
                    Assert.False(dr.Read());
                }
            }
        }

        [Fact]
        public void LeitorAbertoEnquantoOutroComandoRoda()
        {
            db.Executar("INSERT INTO TbCad_EFD_NCM (NCM,Descricao) VALUES ('1','um'); INSERT INTO TbCad_EFD_NCM (NCM,Descricao) VALUES ('2','dois')");
            // The reader stays open across the UPDATE and the scalar query on the same connection,
            // which MARS allows. Its second Read must still return row 2.
            using (SqlConnection con = Abrir())
            using (SqlDataReader dr = new SqlCommand("SELECT NCM FROM TbCad_EFD_NCM ORDER BY NCM", con).ExecuteReader())
            {
                Assert.True(dr.Read());
                SqlCommand upd = new SqlCommand("UPDATE TbCad_EFD_NCM SET Descricao = @Descricao WHERE NCM = @NCM", con);
                upd.Parameters.AddWithValue("@Descricao", "alterado");
                upd.Parameters.AddWithValue("@NCM", dr["NCM"]);
                Assert.Equal(1, upd.ExecuteNonQuery());
                Assert.Equal("alterado", new SqlCommand("SELECT Descricao FROM TbCad_EFD_NCM WHERE NCM = '1'", con).ExecuteScalar());
                Assert.True(dr.Read());
                Assert.Equal("2", dr["NCM"]);
            }
        }

        [Fact]
        public void TransacaoConfirmadaDesfeitaOuAbandonada()
        {
            // The first pass commits Codigo 1. The second rolls back Codigo 2.
            foreach (bool confirma in new[] { true, false })
            {
                using (SqlConnection con = Abrir())
                {
                    SqlTransaction tran = con.BeginTransaction(IsolationLevel.ReadUncommitted);
                    new SqlCommand($"INSERT INTO Empresa (Codigo, ContratoKey) VALUES ({(confirma ? 1 : 2)}, 'k')", con, tran).ExecuteNonQuery();
                    if (confirma) { tran.Commit(); } else { tran.Rollback(); }
                }
            }
            // como DraveMex.Database: a transação fica aberta e a conexão volta ao pool
            using (SqlConnection con = Abrir())
            {
                // This transaction is neither committed nor rolled back before the connection is
                // disposed.
                new SqlCommand("INSERT INTO Empresa (Codigo) VALUES (3)", con, con.BeginTransaction(IsolationLevel.ReadUncommitted)).ExecuteNonQuery();
            }
            using (SqlConnection con = Abrir())
            {
                SqlTransaction tran = con.BeginTransaction(IsolationLevel.ReadUncommitted);
                Assert.Equal("1", new SqlCommand("SELECT GROUP_CONCAT(Codigo) FROM Empresa", con, tran).ExecuteScalar());
            }
        }

        [Fact]
        public void ContagemVemComoInt32EBitComoBool()
        {
            db.Executar("CREATE TABLE Flags (Codigo int, Ativo bit); INSERT INTO Flags VALUES (1, 1); INSERT INTO Flags VALUES (2, NULL)");
            using (SqlConnection con = Abrir())
            {
                // COUNT must come back as an Int32, or the cast would throw.
                Assert.Equal(2, (Int32)new SqlCommand("SELECT ISNULL(COUNT(*),0) FROM Flags", con).ExecuteScalar());
                using (SqlDataReader dr = new SqlCommand("SELECT F.Ativo, ISNULL(F.Ativo,0) as Ativo2 FROM Flags F ORDER BY Codigo", con).ExecuteReader())
                {
                    Assert.True(dr.Read());
                    // A bit reads as bool, a NULL bit reads as DBNull, and ISNULL over that NULL
                    // reads as false.
                    Assert.True((bool)dr["Ativo"]);
                    Assert.True(dr.Read());
                    Assert.Equal(DBNull.Value, dr["Ativo"]);
                    Assert.False((bool)dr["Ativo2"]);
                }
            }
        }

        [Fact]
        public void FuncoesDoBancoDoErp()
        {
            using (SqlConnection con = Abrir())
            {
                // fApenasNumeros keeps only the digits: '12.345-678' gives '12345678'.
                Assert.Equal("12345678", new SqlCommand("SELECT dbo.fApenasNumeros('12.345-678')", con).ExecuteScalar());
                new SqlCommand("CREATE TABLE Fotos (Arq varbinary)", con).ExecuteNonQuery();
                SqlCommand ins = new SqlCommand("INSERT INTO dbo.Fotos (Arq) VALUES (@Arq)", con);
                ins.Parameters.AddWithValue("@Arq", new byte[] { 1, 2, 3 });
                ins.ExecuteNonQuery();
                // fGetBase64Binary encodes the stored bytes: 01 02 03 give AQID.
                Assert.Equal("AQID", new SqlCommand("SELECT dbo.fGetBase64Binary(F.Arq) as Imagem FROM Fotos F", con).ExecuteScalar());
            }
        }

        [Fact]
        public void SenhaErradaRecusada()
        {
            // Only the password is changed. The open must fail with SqlException number 18456, the
            // number SQL Server gives a failed login.
            SqlException ex = Assert.Throws<SqlException>(() => new SqlConnection(db.ConnectionString().Replace(SqlServerFixture.Senha, "errada")).Open());
            Assert.Equal(18456, ex.Number);
        }

        [Fact]
        public void InstrucaoInvalidaLevantaSqlExceptionComAMensagem()
        {
            using (SqlConnection con = Abrir())
            {
                SqlException ex = Assert.Throws<SqlException>(() => new SqlCommand("SELECT * FROM TabelaQueNaoExiste", con).ExecuteNonQuery());
                Assert.Contains("no such table: TabelaQueNaoExiste", ex.Message);
            }
        }
    }
}
