/*
 * Stand-in for the Crystal Reports engine (CrystalDecisions.CrystalReports.Engine, CrystalDecisions.Shared).
 * It is NOT Crystal Reports and cannot read a real .rpt. ReportDocument.Load reads this stand-in's own plain
 * report file, a text file of sections:
 *
 *   [Parametros]            one line per parameter: Name = Type [= default]
 *   Cliente = String        Type is String, Boolean, Date, DateTime, Time, Number or Currency;
 *   Minimo = Number = 0     a default is written invariantly (0.5, 2024-01-31, true)
 *   [Consulta]              the report's query (T-SQL); {?Name} is the parameter's value
 *   SELECT ... WHERE Nome LIKE {?Cliente}
 *   [Subrelatorio Nome]     a subreport: its query, which may use the report's parameters
 *   SELECT ...
 *
 * Lines starting with # are comments. Export runs the query (then each subreport's) through SqlClient on
 * the server, database, user and password given by SetDatabaseLogon / SetConnection, each parameter sent
 * as an SQL parameter with the value set (else its default; neither fails as a missing value), and writes
 * the rows as CSV to a disk file: a line of column names (unless the report sections are not exported),
 * fields joined by SeparatorText and enclosed in Delimiter, numbers and dates as the current culture
 * writes them when PreserveNumberFormatting, else invariantly. Only the members SafeRPT calls are here.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using CrystalDecisions.Shared;

namespace CrystalDecisions.Shared
{
    public enum ParameterValueKind { NumberParameter, CurrencyParameter, BooleanParameter, DateParameter, StringParameter, DateTimeParameter, TimeParameter }
    public enum ExportFormatType { NoFormat, CrystalReport, RichText, WordForWindows, Excel, PortableDocFormat, HTML32, HTML40, ExcelRecord, Text, CharacterSeparatedValues, TabSeperatedText }
    public enum ExportDestinationType { NoDestination, DiskFile, ExchangeFolder, MicrosoftMail }
    public enum CsvExportMode { Standard, Legacy }
    public enum CsvExportSectionsOption { Export, ExportIsolated, DoNotExport }

    public class ParameterField
    {
        public string Name { get; set; }
        public ParameterValueKind ParameterValueType { get; set; }
        public List<object> DefaultValues { get; } = new List<object>();
        internal object Valor;
    }

    public class ConnectionInfo
    {
        internal string Servidor, Banco, Usuario, Senha;

        public void SetConnection(string server, string database, string user, string password)
        {
            Servidor = server; Banco = database; Usuario = user; Senha = password;
        }
    }

    public class DiskFileDestinationOptions
    {
        public string DiskFileName { get; set; }
    }

    public class CharacterSeparatedValuesFormatOptions
    {
        public CsvExportMode ExportMode { get; set; }
        public CsvExportSectionsOption ReportSectionsOption { get; set; }
        public CsvExportSectionsOption GroupSectionsOption { get; set; }
        public string Delimiter { get; set; } = "\"";
        public string SeparatorText { get; set; } = ",";
        public bool PreserveNumberFormatting { get; set; }
    }

    public class ExportOptions
    {
        public ExportFormatType ExportFormatType { get; set; }
        public ExportDestinationType ExportDestinationType { get; set; }
        public object ExportFormatOptions { get; set; }
        public object DestinationOptions { get; set; }

        public static CharacterSeparatedValuesFormatOptions CreateCharacterSeparatedValuesFormatOptions()
        {
            return new CharacterSeparatedValuesFormatOptions();
        }
    }
}

namespace CrystalDecisions.CrystalReports.Engine
{
    public class ReportDocument
    {
        private string consulta = "";
        private ReportDocument principal;

        public bool IsSubreport { get { return principal != null; } }
        public List<ReportDocument> Subreports { get; } = new List<ReportDocument>();
        public List<ParameterField> ParameterFields { get; } = new List<ParameterField>();
        public List<ConnectionInfo> DataSourceConnections { get; } = new List<ConnectionInfo> { new ConnectionInfo() };
        public ExportOptions ExportOptions { get; } = new ExportOptions();

        public void Load(string filename)
        {
            ReportDocument atual = this;
            string secao = "";
            foreach (string l in File.ReadAllLines(filename).Select(x => x.Trim()).Where(x => x != "" && !x.StartsWith("#")))
            {
                if (l.StartsWith("["))
                {
                    secao = l.Trim('[', ']');
                    if (secao.StartsWith("Subrelatorio"))
                    {
                        atual = new ReportDocument { principal = this };
                        Subreports.Add(atual);
                    }
                }
                else if (secao == "Parametros")
                {
                    string[] p = l.Split(new[] { '=' }, 3).Select(x => x.Trim()).ToArray();
                    ParameterField pf = new ParameterField { Name = p[0], ParameterValueType = (ParameterValueKind)Enum.Parse(typeof(ParameterValueKind), p[1] + "Parameter") };
                    if (p.Length > 2) pf.DefaultValues.Add(Converter(pf.ParameterValueType, p[2]));
                    ParameterFields.Add(pf);
                }
                else
                {
                    atual.consulta += l + "\n";
                }
            }
        }

        private static object Converter(ParameterValueKind tipo, string valor)
        {
            switch (tipo)
            {
                case ParameterValueKind.StringParameter: return valor;
                case ParameterValueKind.BooleanParameter: return bool.Parse(valor);
                case ParameterValueKind.NumberParameter:
                case ParameterValueKind.CurrencyParameter: return decimal.Parse(valor, CultureInfo.InvariantCulture);
                default: return DateTime.Parse(valor, CultureInfo.InvariantCulture);
            }
        }

        public void SetDatabaseLogon(string user, string password, string server, string database)
        {
            DataSourceConnections[0].SetConnection(server, database, user, password);
        }

        public void SetParameterValue(string name, object val)
        {
            ParameterField pf = ParameterFields.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
            if (pf == null) throw new ArgumentException("Parâmetro inexistente no relatório: " + name);
            pf.Valor = val;
        }

        public void Export(ExportOptions options)
        {
            CharacterSeparatedValuesFormatOptions csv = options.ExportFormatOptions as CharacterSeparatedValuesFormatOptions;
            DiskFileDestinationOptions destino = options.DestinationOptions as DiskFileDestinationOptions;
            if (options.ExportFormatType != ExportFormatType.CharacterSeparatedValues || options.ExportDestinationType != ExportDestinationType.DiskFile || csv == null || destino == null)
                throw new NotSupportedException("O substituto só exporta CSV para arquivo");
            StringBuilder saida = new StringBuilder();
            foreach (ReportDocument rpt in new[] { this }.Concat(Subreports))
                rpt.Exportar(csv, ParameterFields, saida);
            File.WriteAllText(destino.DiskFileName, saida.ToString());
        }

        private void Exportar(CharacterSeparatedValuesFormatOptions csv, List<ParameterField> parametros, StringBuilder saida)
        {
            ConnectionInfo c = DataSourceConnections[0];
            using (SqlConnection con = new SqlConnection($"Server={c.Servidor};Database={c.Banco};User Id={c.Usuario};Password={c.Senha}"))
            using (SqlCommand cmd = new SqlCommand(Regex.Replace(consulta, @"\{\?([^}]+)\}", "@$1"), con))
            {
                foreach (ParameterField pf in parametros)
                {
                    object valor = pf.Valor ?? pf.DefaultValues.FirstOrDefault() ?? throw new InvalidOperationException("Valor do parâmetro não informado: " + pf.Name);
                    cmd.Parameters.AddWithValue("@" + pf.Name, valor);
                }
                con.Open();
                CultureInfo cultura = csv.PreserveNumberFormatting ? CultureInfo.CurrentCulture : CultureInfo.InvariantCulture;
                string d = csv.Delimiter ?? "";
                Func<object, string> campo = v => d == "" ? Convert.ToString(v, cultura) : d + Convert.ToString(v, cultura).Replace(d, d + d) + d;
                using (SqlDataReader dr = cmd.ExecuteReader())
                {
                    if (csv.ReportSectionsOption != CsvExportSectionsOption.DoNotExport)
                        saida.AppendLine(string.Join(csv.SeparatorText, Enumerable.Range(0, dr.FieldCount).Select(i => campo(dr.GetName(i)))));
                    while (dr.Read())
                        saida.AppendLine(string.Join(csv.SeparatorText, Enumerable.Range(0, dr.FieldCount).Select(i => campo(dr.GetValue(i)))));
                }
            }
        }
    }
}
