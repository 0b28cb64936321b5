/*
 * Declares connection fields, lookup values and six void operations with no parameters. The
 * interface takes input only through these settable properties and returns no result through its
 * signatures.
 */
using System.Data.SqlClient;
using System.Windows.Forms;
using Newtonsoft.Json;
using Dapper;
using System.Data.OleDb;
using RestSharp;

namespace SafeVeltatecNFeNFCeUtils
{
    public interface ISafeECommerce
    {
        string HostRest { get; set; }
        string bdServer { get; set; }
        string bdName { get; set; }
        string bdPassword { get; set; }
        string produto { get; set; }
        /// <summary>
        /// qtdEstoque, precoCusto and precoVenda are declared as strings rather than numeric types,
        /// so any parsing is left to whoever implements or sets them.
        /// </summary>
        string qtdEstoque { get; set; }
        string precoCusto { get; set; }
        string precoVenda { get; set; }
        string idPedido { get; set; }
        string dataInicio { get; set; }

        void SearchPedidos();
        void SearchProdutos();
        void CreateProdutos();
        void UpdatePrecos();
        void UpdateEstoque();
        void PedidoCancelado();
    }
}
