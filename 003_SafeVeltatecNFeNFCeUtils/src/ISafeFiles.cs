/*
 * Declares five string properties and six operations with no parameters. ZipFile, ZipFolder and
 * SaveFileBinary return bool, the two Get calls return strings, and PrintImage returns nothing.
 */
using System;
using System.Data.SqlClient;
using Dapper;
using Newtonsoft.Json;
using System.IO.Compression;

namespace SafeVeltatecNFeNFCeUtils
{
    public interface ISafeFiles
    {
        string Descricao { get; set; }
        string Base64 { get; set; }
        string Pasta { get; set; }
        string Arquivo { get; set; }
        string ArquivoZip { get; set; }

        bool ZipFile();
        bool ZipFolder();
        Boolean SaveFileBinary();
        string GetStringUnzipBase64();
        string GetStringBase64();
        void PrintImage();
    }
}
