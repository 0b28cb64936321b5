/*
 * Refreshes the local ProdutosGuiaFarm table from a REST API. The product list is downloaded as
 * JSON, every existing row is deleted, and the new list is written with a single Dapper Plus bulk
 * insert. bdServer, bdName and bdPassword feed fGetConnectionString and must be set before
 * GetProdutosGuiaFarm runs; HostRest is not read.
 */
using Dapper;
using DraveMex;
using Newtonsoft.Json;
using SafeVeltatecNFeNFCeUtils.Models;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Runtime.InteropServices;
using Z.Dapper.Plus;

namespace SafeVeltatecNFeNFCeUtils
{
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("SafeVeltatecNFeNFCeUtils.SafeProdutosGuiaFarm")]
    [ComVisible(true)]
    public class SafeProdutosGuiaFarm : ISafeProdutosGuiaFarm
    {
        public string HostRest { get; set; }
        public string bdServer { get; set; }
        public string bdName { get; set; }
        public string bdPassword { get; set; }

        public void GetProdutosGuiaFarm()
        {
            try
            {
                Z.Dapper.Plus.DapperPlusManager.AddLicense("YOUR_LICENSE_NAME", "YOUR_LICENSE_KEY");
                List<TbCadProdutosGuiaFarm> tbCadProdutosGuiaFarm = new List<TbCadProdutosGuiaFarm>();

                // The API's whole answer is deserialized into one list of TbCadProdutosGuiaFarm
                // before the database is touched.
                tbCadProdutosGuiaFarm = JsonConvert.DeserializeObject<List<TbCadProdutosGuiaFarm>>(WebServices.Get("https://app.erp-service.example/erpapi/api/produtosguiafarm", 60000, true));

                using (SqlConnection conn = new SqlConnection(fGetConnectionString()))
                {
                    conn.Open();

                    // The delete and the insert are separate commands with no transaction around
                    // them.
                    conn.Execute("DELETE FROM ProdutosGuiaFarm");
                    // The table mapping is registered right before BulkInsert, so the rows go to
                    // ProdutosGuiaFarm instead of a table named after the class.
                    Z.Dapper.Plus.DapperPlusManager.Entity<TbCadProdutosGuiaFarm>().Table("ProdutosGuiaFarm");
                    conn.BulkInsert(tbCadProdutosGuiaFarm);
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public string fGetConnectionString()
        {
            // Only the server, database and password come from properties; the login and
            // application name are fixed.
            return $"Server={ bdServer};Database={ bdName};User Id={ "sa"};Password={ bdPassword};Application Name=SafeVeltatecNFUtils;MultipleActiveResultSets=True";
        }
    }
}
