/*
 * Finds X509 certificates in the Windows store or loads them from a password-protected file, and
 * signs XML documents with them. GetXMLAssinado reads the Id attribute of the tagAtributoId
 * element and has GetSignedXml compute an enveloped signature over the element carrying that Id.
 * It then pastes the resulting Signature XML after the element's closing tag in the original text.
 * Store lookups go through CertificateCollection, which keeps only certificates inside their
 * validity dates before the serial-number search.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace DraveMex
{
    public static class Certificado
    {
        /// <summary>
        /// Método para recuperar o certificado
        /// </summary>
        /// <param name="pCertificadoNumSerie">ID do certificado a ser encontrado</param>
        /// <returns>Certificado selecionado</returns>
        public static X509Certificate2 fGetCertificadoNumSerie(string pCertificadoNumSerie)
        {
            

            try
            {
                // Always searches the local machine store, and because isValidOnly is also passed
                // to Find, matches must pass Find's validity check too; no match or any exception,
                // such as a missing store, returns null.
                bool exeProducao = true;
                bool isValidOnly = true;
                X509Certificate2Collection tCertificados = CertificateCollection(exeProducao, isValidOnly).Find(
                    X509FindType.FindBySerialNumber, pCertificadoNumSerie, isValidOnly);

                return tCertificados.Count == 0 ? null : tCertificados[0];
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        public static X509Certificate2 GetCertificateFromFile(string certFile, string certPass)
        {
            // FileMode.Open throws when the file does not exist; the whole file is read into
            // memory and passed with certPass to the certificate constructor, which throws on a
            // wrong password.
            using (FileStream f = new FileStream(certFile, FileMode.Open))
            {
                byte[] b = new byte[f.Length];
                f.Read(b, 0, b.Length);
                X509Certificate2 cert = new X509Certificate2(b, certPass);
                f.Close();
                return cert;
            }
        }

        private static X509Certificate2Collection CertificateCollection(bool service, bool validOnly = true)
        {
            // service true selects LocalMachine and false selects CurrentUser, always in the
            // personal My store; OpenExistingOnly throws instead of creating a missing store.
            StoreLocation store = service ? StoreLocation.LocalMachine : StoreLocation.CurrentUser;
            X509Store x509Store = new X509Store(StoreName.My, store);
            x509Store.Open(OpenFlags.OpenExistingOnly);
            X509Certificate2Collection tCertificados = x509Store.Certificates;
            x509Store.Close();

            X509Certificate2Collection tCertificados2;
            // With validOnly set, only certificates whose NotBefore to NotAfter window contains
            // the current time are kept, e.g. one that expired yesterday is dropped.
            if (validOnly)
                tCertificados2 = new X509Certificate2Collection(tCertificados.OfType<X509Certificate2>().Where(x => x.NotAfter >= DateTime.Now && x.NotBefore <= DateTime.Now).ToArray());
            else
                tCertificados2 = new X509Certificate2Collection(tCertificados.OfType<X509Certificate2>().ToArray());

            return tCertificados2;
        }

        public static string GetXMLAssinado(string xml, string tagAtributoId, X509Certificate2 pCertificado, bool isIgnoreSign)
        {
            string strXML = xml.ToString(), strXMLRetorno = "", strAssinatura;
            XmlDocument tDadosXML = new XmlDocument();

            tDadosXML.PreserveWhitespace = false;
            tDadosXML.LoadXml(strXML);

            // Signing runs when the document has no Signature element or isIgnoreSign is set, and
            // otherwise the method returns an empty string; the | operator evaluates both
            // operands.
            if (tDadosXML.GetElementsByTagName("Signature").Count == 0 | isIgnoreSign)
            {
                try
                {
                    string strIdAtributoAssinatura = XML.GetAttributeValueByTagName(tDadosXML, tagAtributoId.ToString(), "Id");

                    if (string.IsNullOrEmpty(strIdAtributoAssinatura))
                    {
                        // The general catch below catches this exception, so callers see it
                        // wrapped in "Erro ao assinar o xml".
                        throw new Exception("A tag de assinatura " + tagAtributoId.ToString().Trim() + " inexiste.");

                    }
                    // The reference uri is the Id prefixed with #, so the signature covers the
                    // element carrying that Id.
                    strAssinatura = GetSignedXml(tDadosXML, "#" + strIdAtributoAssinatura, pCertificado).GetXml().OuterXml;

                    string strTagEndReplace = "</" + tagAtributoId + ">";

                    // The signature text is inserted into the original xml string, not the parsed
                    // document, after every occurrence of the closing tag.
                    strXMLRetorno = xml.Replace(strTagEndReplace, strTagEndReplace + strAssinatura);
                }
                catch (CryptographicException ex2)
                {
                    throw new Exception("Erro no certificado:\n" + ex2.Message);

                }
                catch (Exception ex)
                {
                    throw new Exception("Erro ao assinar o xml:\n" + ex.Message);
                }
            }

            return strXMLRetorno;
        }

        public static SignedXml GetSignedXml(XmlDocument xmlDoc, string uriId,
            X509Certificate2 certificado)
        {
            // Uses RSA-SHA1 for the signature and SHA-1 for the reference digest.
            string signedInfoSignatureMethod = "http://www.w3.org/2000/09/xmldsig#rsa-sha1";
            string signedInfoReferenceDigestMethod = "http://www.w3.org/2000/09/xmldsig#sha1";

            SignedXml signedXml = new SignedXml(xmlDoc);

            signedXml.SigningKey = certificado.PrivateKey;

            signedXml.SignedInfo.SignatureMethod = signedInfoSignatureMethod;

            Reference reference = new Reference();

            reference.Uri = uriId;

            reference.DigestMethod = signedInfoReferenceDigestMethod;

            // The transforms run in the order added: the enveloped transform removes the Signature
            // element from the digested content, then C14N canonicalizes it without comments.
            XmlDsigEnvelopedSignatureTransform env = new XmlDsigEnvelopedSignatureTransform();
            reference.AddTransform(env);

            XmlDsigC14NTransform xmlDsigC14NTransform = new XmlDsigC14NTransform();
            reference.AddTransform(xmlDsigC14NTransform);

            signedXml.AddReference(reference);

            // KeyInfo carries the X509 certificate, so a verifier can take the public key from the
            // signature itself.
            KeyInfo keyInfo = new KeyInfo();
            keyInfo.AddClause(new KeyInfoX509Data(certificado));
            signedXml.KeyInfo = keyInfo;

            // ComputeSignature must come after the key, reference and KeyInfo are set, and the
            // returned object yields the Signature element through GetXml.
            signedXml.ComputeSignature();

            return signedXml;
        }
    }
}
