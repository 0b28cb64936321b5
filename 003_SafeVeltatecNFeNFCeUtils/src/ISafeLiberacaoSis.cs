/*
 * Declares a connection string and four lookup fields as settable properties, with four getters
 * that take no parameters and each return a string.
 */
using System.Data.SqlClient;

namespace SafeVeltatecNFeNFCeUtils
{
    public interface ISafeLiberacaoSis
    {
        string ConectionString { get; set; }
        string cnpj { get; set; }
        string xml { get; set; }
        string contrato { get; set; }
        string modulo { get; set; }

        string GetCliente();
        string GetFinanceiro();
        string GetContrato();
        string GetModulo();
    }
}
