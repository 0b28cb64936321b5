/*
 * Checks whether a client may use the system, and copies client and billing data from a remote ERP
 * API into the local database. GetContrato and GetModulo decrypt the contrato property; GetModulo
 * also parses the decrypted XML to confirm that modulo is licensed and that cnpj matches the
 * contract. GetCliente and GetFinanceiro query the API by the digits of cnpj, store the answer as
 * serialized XML in the shared xml property, and write rows through SafeDataBase using
 * ConectionString. GetModulo, GetCliente and GetFinanceiro return "OK" or a message beginning with
 * "ERRO".
 */
using DraveMex;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Point = System.Drawing.Point;

namespace SafeVeltatecNFeNFCeUtils
{

    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("SafeVeltatecNFeNFCeUtils.SafeLiberacaoSis")]
    [ComVisible(true)]
    public class SafeLiberacaoSis : ISafeLiberacaoSis
    {
        #region "Properties"

        public string ConectionString { get; set; }
        public string cnpj { get; set; }
        public string xml { get; set; }
        public string contrato { get; set; }
        public string modulo { get; set; }
        #endregion

        #region "Methods"

        public string GetContrato()
        {
            return UtilsEncryptUtils.Decrypt(contrato);
        }

        public string GetModulo()
        {
            if (UtilsString.IsEmpty(contrato))
            {
                return "ERRO - Contrato não informado !"; 
            }

            string resultado = UtilsEncryptUtils.Decrypt(contrato);
            string result = "";

            // Namespaces are stripped so the JSON produced from the XML carries no prefixes or
            // xmlns entries before it is deserialized into ContratoCliente.
            resultado = resultado.RemoveAllNamespaces();
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.LoadXml(resultado);
            string json = JsonConvert.SerializeXmlNode(xmlDocument);

            SafeVeltatecNFeNFCeUtils.Models.LiberacaoSis.ContratoCliente  tbCadContratoCli = JsonConvert.DeserializeObject<SafeVeltatecNFeNFCeUtils.Models.LiberacaoSis.ContratoCliente>(json);
            
            if (tbCadContratoCli == null)
            {
                return "ERRO - Contrato não localizado !";
            }
            
            // The loop does not stop at the first match; any equal entry sets "OK". The comparison
            // is ordinal and case-sensitive.
            foreach (string item in tbCadContratoCli.Contrato.Modulos.Modulo)
            {
                if (item == modulo)
                {
                    result = "OK";
                }
            }


            if (UtilsString.IsEmpty(result))
            {
                result = $"ERRO - Módulo [{modulo}] não liberado para este cliente. Consulte o seu fornecedor !";
            }

            // The CNPJ checks run last and overwrite the module result, so a missing or different
            // cnpj wins over both "OK" and the module error. For example, a licensed module with a
            // mismatched cnpj returns "ERRO - CNPJ inválido !". The match is an exact string
            // comparison, so formatting must agree with the contract.
            if (UtilsString.IsEmpty(cnpj))
            {
                result = "ERRO - CNPJ não informado !";

            }
            else if (tbCadContratoCli.Contrato.Empresa.Cnpj != cnpj)
            {
                result = "ERRO - CNPJ inválido !";

            }

            return result;
        }

        public string GetCliente()
        {
            try
            {

                List<SafeVeltatecNFeNFCeUtils.Models.LiberacaoSis.TbCadCliente> TbCadCliente = new List<SafeVeltatecNFeNFCeUtils.Models.LiberacaoSis.TbCadCliente>();
                // Only the digits of cnpj go into the URL; for example, "12.345" is sent as
                // "12345".
                var retorno = WebServices.Get($"https://app.erp-service.example/erpapi/api/cadclientes/CpfCnpj={UtilsString.OnlyNumericChars(this.cnpj)}", 60000, true);

                // The literal "[]" is taken as no client found. Any other text is parsed as a
                // client list.
                if (retorno != "[]")
                {
                    TbCadCliente = JsonConvert.DeserializeObject<List<SafeVeltatecNFeNFCeUtils.Models.LiberacaoSis.TbCadCliente>>(retorno);

                    MemoryStream memoryStream = new MemoryStream();
                    XmlSerializer serializer = new XmlSerializer(typeof(List<SafeVeltatecNFeNFCeUtils.Models.LiberacaoSis.TbCadCliente>));
                    TextWriter tw = new StreamWriter(memoryStream);
                    // The list is XML-serialized into memory, and those bytes are decoded as UTF-8
                    // into the xml property.
                    serializer.Serialize(tw, TbCadCliente);

                    xml = Encoding.UTF8.GetString(memoryStream.ToArray());
                    tw.Close();

                    string strContratoKey = "";
                    // Only the first client's ContratoKey is used. A null key is written as an
                    // empty string.
                    if (TbCadCliente[0].ContratoKey != null)
                    {
                        strContratoKey = TbCadCliente[0].ContratoKey.ToString();
                    }

                    // The UPDATE has no WHERE clause, so every Empresa row receives the key.
                    // Single quotes are doubled to keep the key inside its SQL literal.
                    ISafeDataBase iSafedataBase = new SafeDataBase()
                    {
                        ConectionString = this.ConectionString,
                        SQL = $"UPDATE Empresa  SET ContratoKey = '{strContratoKey.Replace("'", "''")}' "

                    };
                    iSafedataBase.fBDExecute();


               
                }


                // This check reads the shared xml property, so a value left by an earlier call or
                // set by the caller counts as found even when the API answered "[]".
                if (UtilsString.IsEmpty(xml))
                {
                    return "ERRO - Cadastro Cliente não foi localizado ou está Bloqueado !";
                }

                return "OK";


            }
            catch (Exception ex)
            {

                throw ex;
            }
        } 

        public string GetFinanceiro()
        {
            try
            {

                List<SafeVeltatecNFeNFCeUtils.Models.LiberacaoSis.TbOprFinanceiro> TbOprFinanceiro = new List<SafeVeltatecNFeNFCeUtils.Models.LiberacaoSis.TbOprFinanceiro>();
                var retorno = WebServices.Get($"https://app.erp-service.example/erpapi/api/oprfinanceiroclientesboletos/cEmpresa=1,cRegiao=0,cRota=0,cCliente=0,findAll=[<<TODOS>>]{UtilsString.OnlyNumericChars(this.cnpj)}", 60000, true);
                string strSql = "";

                // The query first uses cEmpresa=1 and falls back to cEmpresa=2 only when the first
                // answer is exactly "[]".
                if (retorno == "[]")
                {
                    retorno = WebServices.Get($"https://app.erp-service.example/erpapi/api/oprfinanceiroclientesboletos/cEmpresa=2,cRegiao=0,cRota=0,cCliente=0,findAll=[<<TODOS>>]{UtilsString.OnlyNumericChars(this.cnpj)}", 60000, true);
                }
                

                if (retorno != "[]")
                {
                    TbOprFinanceiro = JsonConvert.DeserializeObject<List<SafeVeltatecNFeNFCeUtils.Models.LiberacaoSis.TbOprFinanceiro>>(retorno);

                    MemoryStream memoryStream = new MemoryStream();
                    XmlSerializer serializer = new XmlSerializer(typeof(List<SafeVeltatecNFeNFCeUtils.Models.LiberacaoSis.TbOprFinanceiro>));
                    TextWriter tw = new StreamWriter(memoryStream);
                    serializer.Serialize(tw, TbOprFinanceiro);

                    xml = Encoding.UTF8.GetString(memoryStream.ToArray());
                    tw.Close();

                    SafeDataBase DB = new SafeDataBase();
                    DB.ConectionString = ConectionString;

                    // Empr_PagF is emptied once, and then each boleto is inserted by its own
                    // SafeDataBase command. The table therefore holds only the latest API list.
                    DB.SQL = $"DELETE FROM Empr_PagF";
                    DB.fBDExecute();

                    foreach (var item in TbOprFinanceiro)
                    {
                        DB = new SafeDataBase();
                        DB.ConectionString = ConectionString;

                        strSql = "";
                        strSql += $"INSERT INTO Empr_PagF (NossoNumero,LinhaDigitavel,DataVencimento,Valor) ";
                        // Values are written into the SQL text as follows. NossoNumero has its
                        // quotes doubled. LinhaDigitavel keeps digits only. DataVencimento's
                        // ToString is left-padded to 10 characters, then US-date formatted. Valor
                        // goes through the en-US decimal formatter with 2 places.
                        strSql += $" VALUES ('{item.NossoNumero?.Replace("'", "''")}','{UtilsString.OnlyNumericChars(item.LinhaDigitavel)}','{UtilsFormater.FormatDateUS(item.DataVencimento.ToString().PadLeft(10),0)}',{UtilsFormater.FormatDecimalENUS(item.Valor,2,false)});";
                        
                        DB.SQL = strSql;
                        DB.fBDExecute();
                    }                 

                }


                // As in GetCliente, this tests the shared xml property, not just this call's
                // result.
                if (UtilsString.IsEmpty(xml))
                {
                    return "ERRO - Financeiro não foi localizado !";
                }

                return "OK";


            }
            catch (Exception ex)
            {

                throw ex;
            }
        }

        #endregion
    }
}
