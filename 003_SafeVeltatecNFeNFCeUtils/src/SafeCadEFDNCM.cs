/*
 * Replaces the contents of TbCad_EFD_NCM with a list fetched from a REST endpoint. GetCadEFDNCM
 * deserializes the JSON response into TbCadEFDNCM objects, deletes every existing row and
 * bulk-inserts the new list. It does this over a connection that fGetConnectionString builds from
 * bdServer, bdName and bdPassword, so those must be set before the call.
 */
using Dapper;
using Newtonsoft.Json;
using SafeVeltatecNFeNFCeUtils.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Runtime.InteropServices;
using Z.Dapper.Plus;
using static DraveMex.WebServices;

namespace SafeVeltatecNFeNFCeUtils
{
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    [ProgId("SafeVeltatecNFeNFCeUtils.SafeCadEFDNCM")]
    public class SafeCadEFDNCM : ISafeCadEFDNCM
    {
        public string HostRest { get; set; }
        public string bdServer { get; set; }
        public string bdName { get; set; }
        public string bdPassword { get; set; }

        public void GetCadEFDNCM()
        {
            try
            {
                DapperPlusManager.AddLicense("LICENSE_NAME_PLACEHOLDER", "LICENSE_KEY_PLACEHOLDER");
                List<TbCadEFDNCM> tbCadEFDNCMs = new List<TbCadEFDNCM>();

                // If Get or deserialization throws, control leaves before the connection opens, so
                // the existing rows are untouched.
                tbCadEFDNCMs = JsonConvert.DeserializeObject<List<TbCadEFDNCM>>(Get(@"https://app.fiscal-services.example/coreapi/api/CadEFDNCM", 60000, true));

                using (IDbConnection conn = new SqlConnection(fGetConnectionString()))
                {
                    conn.Open();

                    // The delete and the insert are separate statements with no transaction around
                    // them, so a failing BulkInsert leaves the table emptied.
                    conn.Execute("DELETE FROM TbCad_EFD_NCM");

                    // Maps the entity to TbCad_EFD_NCM before inserting, because the class name
                    // and the table name differ.
                    DapperPlusManager.Entity<TbCadEFDNCM>().Table("TbCad_EFD_NCM");

                    conn.BulkInsert(tbCadEFDNCMs);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        public string fGetConnectionString()
        {
            // Null properties format as empty text, so an unset bdServer yields "Server=;".
            return string.Format("Server={0};Database={1};User Id=sa;Password={2};Application Name=SafeVeltatecNFUtils;MultipleActiveResultSets=True", bdServer, bdName, bdPassword);
        }
    }
}
