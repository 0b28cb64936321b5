using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Xml;

namespace DraveMex
{
    public static class Certificado2
    {
        /// <summary>
        /// Assina cada &lt;tag&gt; do XML (NFe, evento, inutNFe...): o filho que tem o atributo Id
        /// (infNFe, infEvento, infInut) recebe a assinatura envelopada de Certificado.GetSignedXml,
        /// e o &lt;Signature&gt; vira o último filho da tag
        /// </summary>
        /// <param name="xml">XML a ser assinado</param>
        /// <param name="tag">Tag que recebe a assinatura</param>
        /// <param name="certificado">Certificado que será utilizado</param>
        /// <param name="pIsUsarPIN">Informa o PIN à chave do certificado (A3) antes de assinar</param>
        /// <param name="pIsSemDeclaracao">Retorna o XML sem a declaração &lt;?xml ...?&gt;</param>
        /// <param name="pPIN">PIN do certificado</param>
        public static string AssinarXML(string xml, string tag, X509Certificate2 certificado, bool pIsUsarPIN, bool pIsSemDeclaracao, string pPIN)
        {
            XmlDocument doc = new XmlDocument() { PreserveWhitespace = false };
            doc.LoadXml(xml);

            if (pIsUsarPIN) certificado.SetPinPrivateKey(pPIN);

            XmlElement[] tags = doc.GetElementsByTagName(tag).Cast<XmlElement>().ToArray();
            if (tags.Length == 0) throw new Exception("A tag de assinatura " + tag + " inexiste.");

            foreach (XmlElement tagAssinar in tags)
            {
                XmlElement infAssinar = tagAssinar.ChildNodes.OfType<XmlElement>().FirstOrDefault(x => x.HasAttribute("Id"));
                if (infAssinar == null) throw new Exception("A tag " + tag + " não tem filho com o atributo Id.");

                XmlElement assinatura = Certificado.GetSignedXml(doc, "#" + infAssinar.GetAttribute("Id"), certificado).GetXml();
                tagAssinar.AppendChild(doc.ImportNode(assinatura, true));
            }

            return pIsSemDeclaracao ? doc.DocumentElement.OuterXml : doc.OuterXml;
        }
    }
}
