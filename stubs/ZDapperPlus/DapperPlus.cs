/*
 * Stand-in for Z.Dapper.Plus (a commercial bulk-operations library that is not served here).
 * It is not the vendor's library: it holds only the members this program calls. AddLicense just
 * keeps what it is given and grants or checks nothing; BulkInsert runs one parameterised INSERT
 * per item into the table mapped with Entity<T>().Table(name), one column per public property.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Z.Dapper.Plus
{
    public static class DapperPlusManager
    {
        public static string LicenseName { get; private set; }
        public static string LicenseKey { get; private set; }
        internal static readonly Dictionary<Type, string> Tabelas = new Dictionary<Type, string>();

        public static void AddLicense(string licenseName, string licenseKey)
        {
            LicenseName = licenseName;
            LicenseKey = licenseKey;
        }

        public static DapperPlusEntityMapper<T> Entity<T>()
        {
            return new DapperPlusEntityMapper<T>();
        }
    }

    public class DapperPlusEntityMapper<T>
    {
        public DapperPlusEntityMapper<T> Table(string tableName)
        {
            DapperPlusManager.Tabelas[typeof(T)] = tableName;
            return this;
        }
    }

    public static class DapperPlusExtensions
    {
        public static IDbConnection BulkInsert<T>(this IDbConnection connection, IEnumerable<T> items)
        {
            string tabela;
            if (!DapperPlusManager.Tabelas.TryGetValue(typeof(T), out tabela))
                tabela = typeof(T).Name;

            var props = typeof(T).GetProperties().Where(p => p.CanRead).ToArray();
            string sql = "INSERT INTO " + tabela + " (" + string.Join(",", props.Select(p => p.Name)) + ") VALUES ("
                + string.Join(",", props.Select(p => "@" + p.Name)) + ")";

            foreach (T item in items ?? Enumerable.Empty<T>())
            {
                using (IDbCommand cmd = connection.CreateCommand())
                {
                    cmd.CommandText = sql;
                    foreach (var p in props)
                    {
                        IDbDataParameter par = cmd.CreateParameter();
                        par.ParameterName = "@" + p.Name;
                        par.Value = p.GetValue(item) ?? DBNull.Value;
                        cmd.Parameters.Add(par);
                    }
                    cmd.ExecuteNonQuery();
                }
            }
            return connection;
        }
    }
}
