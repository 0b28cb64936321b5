/*
 * Refreshes the local TbCad_EFD_CEST table from a REST API. The JSON list is downloaded and
 * deserialized, the table is emptied, and the whole list is bulk-inserted through Dapper Plus. The
 * connection string comes from bdServer, bdName and bdPassword, so those must be set before
 * GetCadEFDCEST is called. HostRest is not read by this code.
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
    [ProgId("SafeVeltatecNFeNFCeUtils.SafeCadEFDCEST")]
    [ComVisible(true)]
    public class SafeCadEFDCEST : ISafeCadEFDCEST
    {
        public string HostRest { get; set; }
        public string bdServer { get; set; }
        public string bdName { get; set; }
        public string bdPassword { get; set; }

        public void GetCadEFDCEST()
        {
            try
            {
                Z.Dapper.Plus.DapperPlusManager.AddLicense("YOUR_LICENSE_NAME", "YOUR_LICENSE_KEY");
                List<TbCadEFDCEST> tbCadEFDCEST = new List<TbCadEFDCEST>();

                // The request uses a 60000 timeout value. The response must be a JSON array of
                // TbCadEFDCEST rows.
                tbCadEFDCEST = JsonConvert.DeserializeObject<List<TbCadEFDCEST>>(WebServices.Get("https://app.erp-service.example/erpapi/api/CadEFDCEST", 60000, true));

                using (SqlConnection conn = new SqlConnection(fGetConnectionString()))
                {
                    conn.Open();

                    // The delete and the bulk insert run as separate commands on this connection,
                    // with no enclosing transaction.
                    conn.Execute("DELETE FROM TbCad_EFD_CEST");
                    // The mapping to TbCad_EFD_CEST is registered just before BulkInsert needs it.
                    // Without it, Dapper Plus would look for a table named after the class.
                    Z.Dapper.Plus.DapperPlusManager.Entity<TbCadEFDCEST>().Table("TbCad_EFD_CEST");
                    conn.BulkInsert(tbCadEFDCEST);
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public string fGetConnectionString()
        {
            // The login name is fixed in the string; only server, database and password vary per
            // instance.
            return $"Server={ bdServer};Database={ bdName};User Id={ "sa"};Password={ bdPassword};Application Name=SafeVeltatecNFUtils;MultipleActiveResultSets=True";
        }
    }
}
