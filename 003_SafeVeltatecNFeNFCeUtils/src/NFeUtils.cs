using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using System.Xml.Serialization;
using MelvaNo.Models;
using Newtonsoft.Json;
using SafeVeltatecNFeNFCeUtils;

namespace DraveMex.NFe
{
    /// <summary>
    /// Serviços de NF-e de uso comum (SafeNF e SafeNFeA3). A busca e o tratamento das NF-e destinadas
    /// são os de SafeNFeA3 (fBuscarDestinadasA3 / fTratarDestinadasA3), por isso esta classe fica neste assembly.
    /// </summary>
    public static class NFeUtils
    {
        /// <summary>
        /// XML do modelo para colar num template SOAP ({?xmlString}): sem declaração, sem os namespaces xsi/xsd,
        /// e o atributo ns do modelo escrito como xmlns
        /// </summary>
        public static string fGetStrXML(Type pTipo, object pObjeto)
        {
            XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
            ns.Add("", "");

            StringWriter sw = new StringWriter();
            using (XmlWriter xw = XmlWriter.Create(sw, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                new XmlSerializer(pTipo).Serialize(xw, pObjeto, ns);
            }

            return sw.ToString().Replace(" ns=\"", " xmlns=\"");
        }

        /// <summary>
        /// Busca as NF-e destinadas à empresa a partir de ultNSU (SafeNFeA3.fBuscarDestinadasA3, que usa este
        /// mesmo template pArqCFG e este mesmo endereço pURL do Ambiente Nacional)
        /// </summary>
        public static OprBuscarDestinadaResp fBuscarDestinadas(string pArqCFG, string pURL, TbCadEmpresa pEmpresa, X509Certificate2 pCertificado, string pPIN, OprBuscarDestinadaReq pReq)
        {
            SafeNFeA3 nfe = new SafeNFeA3();
            nfe.cpfCnpj = pEmpresa.CpfCnpj;
            nfe.cMunicipio = pEmpresa.cMunicipio.ToString();
            nfe.ambienteNFe = pEmpresa.cAmbienteNFe;
            nfe.serialNumber = pCertificado.SerialNumber;
            nfe.senha = pPIN;

            return JsonConvert.DeserializeObject<OprBuscarDestinadaResp>(nfe.fBuscarDestinadasA3(JsonConvert.SerializeObject(pReq)));
        }

        /// <summary>
        /// Lista os documentos do retorno da busca (SafeNFeA3.fTratarDestinadasA3); uma busca sem sucesso volta como veio
        /// </summary>
        public static OprTratarDestinadaResp fTratarBuscarDestinada(OprBuscarDestinadaResp pBusca)
        {
            if (pBusca.status != 1)
            {
                return new OprTratarDestinadaResp { status = pBusca.status, descricao = pBusca.descricao };
            }

            OprTratarDestinadaReq req = new OprTratarDestinadaReq();
            req.XML = pBusca.xml;

            return JsonConvert.DeserializeObject<OprTratarDestinadaResp>(new SafeNFeA3().fTratarDestinadasA3(JsonConvert.SerializeObject(req)));
        }
    }
}
