using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace DraveMex
{
    public static class Database
    {
        public class Fields
        {
            public string Name { get; set; }
            public string Type { get; set; }
            public object Value { get; set; }
            public int Lenght { get; set; }
            public int Decimal { get; set; }
            public bool IsIdentity { get; set; }
            public bool IsNullable { get; set; }
        }

        /// <summary>
        /// String de Conexão com o BD
        /// </summary>
        public static string bdConnectionString = "";

        /// <summary>
        /// Fecha o DataReader
        /// </summary>
        public static void fBDClose(this SqlDataReader value) => value.Close();

        /// <summary>
        /// Get Connection String
        /// </summary>
        /// <param name="pConnectionString"></param>
        /// <returns></returns>
        public static string fBDConnectString(string pConnectionString = "")
        {
            string r_s = pConnectionString;
            if (UtilsString.IsEmpty(r_s)) { r_s = bdConnectionString; }
            try { return r_s; }
            catch (Exception ex) { throw ex; }
        }

        /// <summary>
        /// Retorna do Banco de dados o primeiro registro (solicitado) de um Select
        /// </summary>
        /// <param name="pSQL"></param>
        /// <returns></returns>
        public static string fBDRecordSetValue(string pSQL, string pConnectionString = "")
        {
            string r_s = "";
            try
            {
                using (SqlConnection con = new SqlConnection(fBDConnectString(pConnectionString)))
                {
                    con.Open();

                    SqlCommand com = con.CreateCommand();
                    SqlTransaction tran = con.BeginTransaction(IsolationLevel.ReadUncommitted);

                    com.Transaction = tran;
                    com.CommandText = pSQL;

                    SqlDataReader r = com.ExecuteReader();
                    if (r.HasRows)
                    {
                        r.Read();
                        r_s = r[0].ToString();
                    }
                    r.Close();
                }
            }
            catch { r_s = ""; }
            return r_s;
        }

        /// <summary>
        /// Executa o SQL passado (Insert, Update, Delete)
        /// </summary>
        /// <param name="pSQL"></param>
        /// <returns></returns>
        public static bool fBDExecute(string pSQL, string pConnectionString = "")
        {
            try
            {
                string connectString = pConnectionString;
                if (UtilsString.IsEmpty(connectString))
                    connectString = fBDConnectString();

                using (SqlConnection con = new SqlConnection(connectString))
                {
                    con.Open();

                    SqlCommand com = con.CreateCommand();
                    SqlTransaction tran = con.BeginTransaction(IsolationLevel.ReadUncommitted);

                    com.Transaction = tran;
                    com.CommandText = pSQL;
                    com.ExecuteNonQuery();

                    tran.Commit();
                }

                return true;
            }
            catch (Exception ex) { throw ex; }
        }

        /// <summary>
        /// Retorna o recordset de um SQLQuer do Banco de Dados
        /// </summary>
        /// <param name="pSQLQuery"></param>
        /// <returns></returns>
        public static DataTable fBDTable(string pSQLQuery)
        {
            try
            {
                DataTable New_Dt = new DataTable();

                SqlConnection con = new SqlConnection(fBDConnectString(""));
                con.Open();

                SqlCommand com = con.CreateCommand();
                SqlTransaction tran = con.BeginTransaction(IsolationLevel.ReadUncommitted);

                com.Transaction = tran;
                com.CommandText = pSQLQuery;

                SqlDataAdapter sqlDataAdapter = new SqlDataAdapter(com);
                sqlDataAdapter.Fill(New_Dt);
                con.Close();
                sqlDataAdapter.Dispose();
                return New_Dt;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Converte para bool o nullable bit do banco de dados
        /// </summary>
        /// <param name="pField"></param>
        /// <returns></returns>
        public static bool fFlagField(object pField)
        {
            try
            {
                if (pField == null || UtilsString.IsEmpty(pField.ToString())) { return false; }
                return (bool)pField;
            }
            catch { return false; }
        }
        /// <summary>
        /// Retorna String de Conexão para ser atribuída à variável pBDString
        /// </summary>
        /// <param name="pServer"></param>
        /// <param name="pDataBase"></param>
        /// <param name="pPassword"></param>
        /// <returns></returns>
        public static string fGetConnectionString(string pServer, string pDataBase, string pPassword)
        {
            return string.Format("Server={0};Database={1};User Id=sa;Password={2};" + "Application Name=VeltatecMonitor", pServer, pDataBase, pPassword);
        }

        /// <summary>
        /// Verifica se uma determinada Tabela existe na Base
        /// </summary>
        /// <param name="pTable"></param>
        /// <returns></returns>
        public static bool fIsTableExist(string pTable)
        {
            bool r_b = false;

            string v_SQL = "SELECT ISNULL(COUNT(*),0) FROM INFORMATION_SCHEMA.TABLES " +
                            " WHERE TABLE_SCHEMA = 'dbo' AND TABLE_NAME = '" + pTable?.Replace("'", "''") + "'";
            try
            {
                if (Utils.ToInt16(fBDRecordSetValue(v_SQL, "")) > 0)
                { r_b = true; }
                return r_b;
            }
            catch { return false; }
        }

        /// <summary>
        /// Retorna os campos de uma tabela
        /// </summary>
        /// <param name="pTable"></param>
        /// <returns></returns>
        public static Fields fFieldTable(string pTable, string pFieldName)
        {
            // Verifica se esta sendo passada uma tabela que é um SelectStatement ou se é realmente o nome de uma tabela
            if (UtilsString.IsEmpty(pTable)) { return null; }
            if (!fIsTableExist(pTable)) { return null; }

            string v_SQL;
            Fields r_f = null;

            string v_Table = pTable.Replace("'", "''");
            string v_FieldName = pFieldName?.Replace("'", "''");

            v_SQL = "";
            v_SQL = v_SQL + " SELECT TOP 1 CH.COLUMN_NAME as Name";
            v_SQL = v_SQL + "      ,CH.DATA_TYPE as Type";
            v_SQL = v_SQL + "\t  ,ISNULL(CH.CHARACTER_MAXIMUM_LENGTH, 0) + ISNULL(CH.NUMERIC_PRECISION, 0) as Lenght";
            v_SQL = v_SQL + "\t  ,ISNULL(CH.NUMERIC_SCALE, 0) as Decimal";
            v_SQL = v_SQL + "\t  ,C.is_identity as IsIdentity";
            v_SQL = v_SQL + "\t  ,C.is_nullable as IsNullable";
            v_SQL = v_SQL + " FROM INFORMATION_SCHEMA.COLUMNS CH";
            v_SQL = v_SQL + "\t  INNER JOIN sys.columns C ON UPPER(OBJECT_NAME(C.object_id)) = UPPER('" + v_Table + "')  and UPPER(CH.COLUMN_NAME) = UPPER(C.name)";
            v_SQL = v_SQL + " WHERE 1 = 1";
            v_SQL = v_SQL + "\t  AND UPPER(CH.TABLE_SCHEMA) = 'DBO'";
            v_SQL = v_SQL + "\t  AND UPPER(CH.TABLE_NAME) = UPPER('" + v_Table + "')";
            v_SQL = v_SQL + "\t  AND UPPER(CH.COLUMN_NAME) = UPPER('" + v_FieldName + "')";
            try
            {
                using (SqlConnection con = new SqlConnection(fBDConnectString()))
                {
                    con.Open();

                    SqlCommand com = con.CreateCommand();
                    SqlTransaction tran = con.BeginTransaction(IsolationLevel.ReadUncommitted);

                    com.Transaction = tran;
                    com.CommandText = v_SQL;

                    SqlDataReader r = com.ExecuteReader();
                    if (r.HasRows)
                    {
                        r.Read();
                        r_f = new Fields
                        {
                            Name = (string)r["Name"],
                            Type = (string)r["Type"],
                            Lenght = (int)r["Lenght"],
                            Decimal = (int)r["Decimal"],
                            IsIdentity = fFlagField(r["IsIdentity"]),
                            IsNullable = fFlagField(r["IsNullable"])
                        };
                    }
                    r.Close();
                }
                return r_f;
            }
            catch { return null; }
        }

        /// <summary>
        /// Insere no Banco a Tabela com os Campos e Valores passados
        /// </summary>
        /// <param name="pTable">Nome da Tabela</param>
        /// <param name="pFields">Campos e seus respectivos valores</param>
        /// <returns></returns>
        public static bool fBDInsert(string pTable, List<Database.Fields> pFields)
        {
            if (UtilsString.IsEmpty(bdConnectionString)) { return false; }

            if (UtilsString.IsEmpty(pTable)) { return false; }
            if (!fIsTableExist(pTable)) { return false; }

            if (pFields == null) { return false; }

            string v_Campos;
            string v_Valores;

            Fields v_Field;

            v_Campos = "";
            v_Valores = "";

            foreach (Fields v_Fd in pFields)
            {
                // Verifica se o Campo e o Tipo são válidos
                if (!UtilsString.IsEmpty(v_Fd.Name))
                {
                    v_Field = fFieldTable(pTable, v_Fd.Name);
                    if (v_Field != null)
                    {
                        // Header
                        if (!UtilsString.IsEmpty(v_Campos)) { v_Campos += ","; }
                        v_Campos += v_Fd.Name;

                        // Value
                        if (!UtilsString.IsEmpty(v_Valores)) { v_Valores += ","; }
                        v_Valores += fBDFormatSaveField(v_Field, v_Fd.Value);
                    }
                }
            }

            fBDExecute("INSERT INTO " + pTable + " ( " + v_Campos + " ) " +
                        "VALUES ( " + v_Valores + " ) ", "");

            try { return true; }
            catch (Exception ex) { throw ex; }
        }

        /// <summary>
        /// Atualiza no Banco de Dados a Tabela passada com os campos e valores fornecidos
        /// </summary>
        /// <param name="pTable">Nome da Tabela</param>
        /// <param name="pFields">Campos e seus respectivos valores</param>
        /// <param name="pWhere">Where para localizar o registro que deverá ser atualizado</param>
        /// <param name="pIsInsert">Caso o registro não exista será inserido o registro</param>
        /// <returns></returns>
        public static bool fBDUpdate(string pTable, List<Database.Fields> pFields, string pWhere = "", bool pIsInsert = false)
        {
            // Verifica se os parametros básicos foram atendidos
            if (UtilsString.IsEmpty(bdConnectionString)) { return false; }

            if (UtilsString.IsEmpty(pTable)) { return false; }
            if (!fIsTableExist(pTable)) { return false; }

            if (pFields == null) { return false; }

            string v_Str;

            Fields v_F;

            v_Str = "";

            // Prepara o "Set" do SQL
            try
            {
                foreach (Fields v_Field in pFields)
                {
                    if (!UtilsString.IsEmpty(v_Field.Name))
                    {
                        v_F = fFieldTable(pTable, v_Field.Name);
                        if (v_F != null)
                        {
                            if (!UtilsString.IsEmpty(v_Str)) { v_Str += ","; }
                            v_Str = v_Str + v_Field.Name + "=" + fBDFormatSaveField(v_F, v_Field.Value);
                        }
                    }
                }

                // Caso seja uma operação de Atualização/Insert, e o registro não exista, será feito o Insert
                if (pIsInsert && Utils.ToInt16(fBDRecordSetValue("SELECT ISNULL(COUNT(*), 0) FROM " + pTable + " WHERE " + pWhere, "")) == 0)
                {
                    fBDInsert(pTable, pFields);
                    return true;
                }

                fBDExecute("UPDATE " + pTable + " SET  " + v_Str + " WHERE " + pWhere, "");
                return true;
            }
            catch (Exception ex) { throw ex; }
        }

        /// <summary>
        /// Converte para o formato correto a ser salvo no BD, converte fracionários para ponto para inserção no Banco de Dados
        /// </summary>
        /// <param name="pField">Descrição do Campo da Tabela no Banco de Dados</param>
        /// <param name="pValue"></param>
        /// <returns></returns>
        private static string fBDFormatSaveField(Fields pField, object pValue)
        {
            string r_s = pValue.ToString();
            bool r_IsConcat = false;

            try
            {
                // Caso o campo seja varbinary fica esperando uma string Hex para poder popular o campo, vai comvertendo byte a byte
                if (pField.Type.ToUpper() == "VARBINARY")
                {
                    r_s = "0x" + BitConverter.ToString((byte[])pValue).Replace("-", string.Empty);
                    r_s = string.Format("CONVERT(VARBINARY(MAX),{0})", r_s);

                    if (UtilsString.IsEmpty(r_s)) { r_s = "Null"; } //Por default o campo é nullabled='1')
                    r_IsConcat = false;
                }

                if (pField.Type.ToUpper() == "VARCHAR" || pField.Type.ToUpper() == "NVARCHAR")
                {
                    #region Verificação se o Campo foi populado

                    // Caso esteja preenchido
                    if (!UtilsString.IsEmpty(r_s))
                    {
                        // Tratamento para caso seja feito o Drag and Drop um campo, pois o campo vem com '?' aspas
                        if (UtilsString.Left(r_s.Trim(), 1) == "'")
                        {
                            r_s = r_s.Substring(2);
                        }
                        if (UtilsString.Right(r_s.Trim(), 1) == "'")
                        {
                            r_s = UtilsString.Left(r_s, r_s.Length - 1);
                        }

                        // Replace caracter single aspas por double
                        r_s = r_s.Replace("'", "''");

                        // Tratamento para corta o tamanho máximo do campo, conforme o tamanho da Tabela do Banco de Dados
                        if (pField.Lenght < r_s.Length && pField.Lenght > 1) { r_s = UtilsString.Left(r_s, pField.Lenght); }

                        r_IsConcat = true;
                    }
                    else if (pField.IsNullable == false)
                    {
                        // Caso o campo esteja em branco, mas não aceite Null
                        r_s = "";
                        r_IsConcat = true;
                    }
                    else
                    {
                        // Por default o campo é nullabled='1'
                        r_s = "Null";
                        r_IsConcat = false;
                    }

                    #endregion
                }

                #region Formata DateTime

                if (pField.Type.ToUpper() == "DATETIME" || pField.Type.ToUpper() == "DATE")
                {
                    if (Utils.IsDate(r_s))
                    {
                        r_s = UtilsFormater.FormatDate(r_s, "yyyy.MM.dd");
                        r_IsConcat = true;
                    }
                    else if (pField.IsNullable == false)
                    {
                        r_s = UtilsFormater.FormatDate(Utils.GetDateNow(), "yyyy.MM.dd");
                        r_IsConcat = true;
                    }
                    else
                    {
                        //Por default o campo é nullabled='1')
                        r_s = "Null";
                        r_IsConcat = false;
                    }
                }

                #endregion

                #region Campos Númericos

                if (pField.Type.ToUpper() == "NUMERIC" || pField.Type.ToUpper() == "INT")
                {
                    if (!UtilsString.IsEmpty(r_s))
                    {
                        // Caso a casa de campo de destino seja zero então passa-o value "0 " caso seja diferente do zero. 
                        // Passa o valor com a quantidade de decimais passadas, desde que seja > 0
                        r_s = UtilsFormater.FormatNumber(r_s, pField.Decimal, 0, false);
                    }
                    else { r_s = "0"; }
                    r_IsConcat = false;
                }

                #endregion

                #region Campos Lógicos

                if (pField.Type.ToUpper() == "BIT")
                {
                    if (!UtilsString.IsEmpty(r_s))
                    {
                        // Altera o valor do campo para que os possíveis de serem aceitos pelo campo Nullable do Banco de Dados
                        if (r_s == "1") { r_s = "1"; }
                        else { r_s = "0"; }
                    }
                    else { r_s = "0"; }
                    r_IsConcat = false;
                }

                #endregion

                if (UtilsString.IsEmpty(r_s)) { r_s = ""; }
                if (r_IsConcat) { r_s = "'" + r_s + "'"; }

                // A Estrutura para alteração no Banco é:
                // UPDATE TABELA SET Campo = Value
                // O valor que está sendo retornado precisa ser concatenado com Aspas e
                // formato correto para poder ser passado ao Banco de Dados

                return r_s;
            }
            catch (Exception ex) { throw ex; }
        }

    }
}
