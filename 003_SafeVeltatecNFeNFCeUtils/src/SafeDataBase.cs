/*
 * Runs whatever statement text is in SQL against the database named by ConectionString. Each call
 * opens a fresh connection and disposes it at the end of the using block. Both properties must be
 * set first. fBDExecute and fBDExecuteNoError have identical bodies and both rethrow.
 * fBDExecuteAsync starts the command without returning anything the caller can await.
 */
using Dapper;
using Newtonsoft.Json;
using System;
using System.Data.SqlClient;
using System.Runtime.InteropServices;


namespace SafeVeltatecNFeNFCeUtils
{
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    [ProgId("SafeVeltatecNFeNFCeUtils.SafeDataBase")]
    public class SafeDataBase : ISafeDataBase
    {
        public string ConectionString { get; set; }
        public string SQL { get; set; }
        public void fBDExecute()
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(ConectionString))
                {
                    conn.Open();

                    // Execute returns the number of affected rows, which is discarded here.
                    conn.Execute(SQL);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public void fBDExecuteNoError()
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(ConectionString))
                {
                    conn.Open();

                    conn.Execute(SQL);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Being async void, the method returns at the first await. The caller cannot tell when the
        /// command finishes, and exceptions are not delivered to it as they are from fBDExecute.
        /// </summary>
        public async void fBDExecuteAsync()
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(ConectionString))
                {
                    // Opening is synchronous; only the command itself is awaited.
                    conn.Open();

                    await conn.ExecuteAsync(SQL);

                    return;
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
