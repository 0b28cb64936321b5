/*
 * Declares connection fields plus jsonReq, chave, base64, IsPreview and CodNF as properties, with
 * six operations that take no parameters. GetJson, GetStringBase64 and GetBase64 return strings,
 * and the other three are void.
 */
using System;
using System.Data.SqlClient;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Dapper;
using System.IO.Compression;
using System.Windows.Forms;

namespace SafeVeltatecNFeNFCeUtils
{
    public interface ISafeNF
    {
        string GetJson();
        string GetStringBase64();
        string GetBase64();
        void GetPDF();
        void GetPDFXML();
        void GetBuscarDestinada();

        string HostRest { get; set; }
        string bdServer { get; set; }
        string bdName { get; set; }
        string bdPassword { get; set; }
        string jsonReq { get; set; }
        string chave { get; set; }
        string base64 { get; set; }
        /// <summary>
        /// IsPreview is the only Boolean and CodNF the only int. Every other property is a string.
        /// </summary>
        Boolean IsPreview { get; set; }
        int CodNF { get; set; }
    }
}
