/*
 * Declares six string properties and a single GerarCSV that takes no parameters and returns a
 * string. The file imports the Crystal Reports engine alongside Dapper and SqlClient.
 */
using System.Data.SqlClient;
using Newtonsoft.Json;
using Dapper;
using CrystalDecisions.CrystalReports.Engine;

namespace SafeVeltatecNFeNFCeUtils
{
    public interface ISafeRPT
    {
        string bdServer { get; set; }
        string bdName { get; set; }
        string bdPassword { get; set; }
        string Filtros { get; set; }
        string ArquivoRPT { get; set; }
        string ArquivoDestino { get; set; }

        string GerarCSV();
    }
}
