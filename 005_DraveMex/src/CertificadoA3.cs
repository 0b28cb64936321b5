/*
 * Signs XML with an X.509 certificate's RSA key, including keys on hardware tokens unlocked by
 * PIN, and finds certificates in the "My" store by dialog, subject name or serial number. Assinar
 * loads the XML and reopens the certificate's key through LerDispositivo with the PIN. It then
 * references the element carrying the first Id or id attribute that ObterId finds, and appends an
 * enveloped signature with the certificate in KeyInfo to the root element. CertificateCollection
 * backs EscolherCertificado, while FindCertificado reads the current-user store itself.
 * SetPinPrivateKey preloads a PIN for a hardware key container.
 */
using System;
using System.Linq;
using System.Security;
using System.Xml;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Security.AccessControl;
using System.Reflection;

namespace DraveMex
{
    public static class CertificadoA3
    {
        /// <summary>
        /// Assina o XML com a chave do certificado
        /// </summary>
        /// <param name="XML">Xml que sera assinado</param>
        /// <param name="certificado">Certificado que será utilizado</param>
        /// <param name="pPIN">Pin para acessar o certificado</param>
        /// <param name="pIsSHA1">Usa SHA1</param>
        public static XmlDocument Assinar(string XML, X509Certificate2 certificado, string pPIN, bool pIsSHA1 = false)
        {
            string xmlns = "http://www.w3.org/2000/09/xmldsig#rsa-sha1";
            string xmlnsSha1 = "http://www.w3.org/2000/09/xmldsig#sha1";

            XmlDocument doc = new XmlDocument();
            RSACryptoServiceProvider key = new RSACryptoServiceProvider();
            SignedXml signedXml = null;
            KeyInfo keyInfo = new KeyInfo();

            // Carrega o arquivo
            doc.LoadXml(XML);

            // Carrega o Certificado
            key = (RSACryptoServiceProvider)certificado.PrivateKey;

            // Cria o objeto KeyInfo e adiciona o certificado
            keyInfo.AddClause(new KeyInfoX509Data(certificado));

            // instantiate signed xml
            signedXml = new SignedXml(doc);
            // This key is replaced two lines down by the PIN-bearing provider from LerDispositivo,
            // and that provider is the one ComputeSignature uses.
            signedXml.SigningKey = key;
            signedXml.KeyInfo = keyInfo;
            signedXml.SigningKey = LerDispositivo(key, pPIN);

            // When SHA1 is requested, the signature method here and the reference digest below are
            // both switched. Otherwise the SignedXml defaults apply.
            if (pIsSHA1) signedXml.SignedInfo.SignatureMethod = xmlns;

            Reference reference = new Reference();
            // The URI is "#" plus the Id value, so the signature covers that element and its
            // descendants.
            reference.Uri = ObterId(doc);
            // The enveloped transform leaves the Signature element out of the digest, which
            // matters because the signature is appended inside the signed document. C14N
            // canonicalizes the XML before hashing.
            reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
            reference.AddTransform(new XmlDsigC14NTransform());

            if (pIsSHA1) reference.DigestMethod = xmlnsSha1;

            signedXml.AddReference(reference);
            signedXml.ComputeSignature();

            XmlElement xmlDigitalSignature = signedXml.GetXml();
            // ImportNode copies the signature element into doc, since AppendChild does not accept
            // a node owned by another XmlDocument.
            doc.DocumentElement.AppendChild(doc.ImportNode(xmlDigitalSignature, true));

            return doc;
        }

        /// <summary>
        /// Obtém o ID do elemento a ser assinado no XmlDocument, com o "#" no começo
        /// </summary>
        /// <param name="doc">XML</param>
        /// <returns></returns>
        private static string ObterId(XmlDocument doc)
        {
            // The XPath union returns the first matching attribute in document order, whether it
            // is Id or id. For <a><b Id="X"/></a> the result is "#X". Later Id attributes are
            // ignored.
            XmlAttribute idAttribute = (XmlAttribute)doc.SelectSingleNode(".//@Id | .//@id");
            if (idAttribute == null) 
                throw new Exception("Elemento ID nao encontrado no xml");

            return "#" + idAttribute.Value;
        }

        /// <summary>
        /// Escolhe o certificado via janela de seleção
        /// </summary>
        /// <param name="name">Certificado</param>
        /// <param name="service">Whether store uses local machine store</param>
        /// <returns></returns>
        public static X509Certificate2 EscolherCertificado(string name = "", bool service = false)
        {
            try
            {
                X509Certificate2Collection selected;
                // validOnly is false, so expired and not-yet-valid certificates are offered too.
                X509Certificate2Collection col = CertificateCollection(service, false);
                if (String.IsNullOrEmpty(name))
                {
                    // show select dialog
                    selected = X509Certificate2UI.SelectFromCollection(col,
                        "Certificado(s) Digital(is) disponível(is)", "Selecione o Certificado Digital para uso do aplicativo", X509SelectionFlag.SingleSelection);
                }
                else
                {
                    // Exact match on the full subject distinguished name. Expired certificates can
                    // match because validity is not checked.
                    selected = col.Find(X509FindType.FindBySubjectDistinguishedName, name, false);
                }
                // A cancelled dialog or no match gives an empty collection and so null.
                return selected.Count == 0 ? null : selected[0];
            }
            catch
            {
                // Any exception, such as a missing store, is also reported as null.
                return null;
            }
        }

        /// <summary>
        /// Gets certificates colletion
        /// </summary>
        /// <param name="service">Service or User store location, true for Service, false for User</param>
        /// <param name="validOnly">Returns only valid certificates, true for valid only, otherwise returns all certificates</param>
        /// <returns></returns>
        public static X509Certificate2Collection CertificateCollection(bool service, bool validOnly = true)
        {
            StoreLocation location = service ? StoreLocation.LocalMachine : StoreLocation.CurrentUser;
            X509Store store = new X509Store(StoreName.My, location);   // "MY"
            // OpenExistingOnly makes Open throw when the store does not exist instead of creating
            // it.
            store.Open(OpenFlags.OpenExistingOnly);
            X509Certificate2Collection col = store.Certificates;
            store.Close();

            X509Certificate2Collection sign;
            if (validOnly)
                sign = new X509Certificate2Collection(col.OfType<X509Certificate2>().
                    Where(x => x.NotAfter >= DateTime.Now && x.NotBefore <= DateTime.Now).ToArray());
            else
                sign = new X509Certificate2Collection(col.OfType<X509Certificate2>().
                    ToArray());

            return sign;
        }

        /// <summary>
        /// Busca o certificado um certificado digital instalado.
        /// </summary>
        /// <param name="pSerialNumber">Númeroserial do certificado.</param>
        /// <returns>O certificado digital.</returns>
        public static X509Certificate2 FindCertificado(string pSerialNumber)
        {
            X509Store store = new X509Store("MY", StoreLocation.CurrentUser);
            RSACryptoServiceProvider key = new RSACryptoServiceProvider();
            X509Certificate2Collection findcertificado = null;
                store.Open(OpenFlags.OpenExistingOnly);

                X509Certificate2Collection collection = (X509Certificate2Collection)store.Certificates;
                // An empty serial shows a dialog over certificates valid now. Otherwise the serial
                // must match exactly, and expired certificates are included.
                if (UtilsString.IsEmpty(pSerialNumber))
                {
                    findcertificado = collection.Find(X509FindType.FindByTimeValid, DateTime.Now, true);
                    findcertificado = X509Certificate2UI.SelectFromCollection(findcertificado,
                        "Certificados Cadastrados", "Selecione seu certificado", X509SelectionFlag.SingleSelection);
                }
                else
                {
                    findcertificado = collection.Find(X509FindType.FindBySerialNumber, pSerialNumber, false);
                }
                    // Returns null for zero matches, including a cancelled dialog, and also for
                    // more than one.
                    if (findcertificado.Count == 1)
                    {
                        return findcertificado[0];
                    }
                    return null;
        }

        public static void SetPinPrivateKey(this X509Certificate2 certificate, string pinPassword)
        {
            // Returns without doing anything for a null certificate, an empty PIN, or a key not
            // held on a hardware device.
            if (certificate == null)
                return;

            if (UtilsString.IsEmpty(pinPassword)) return;

            RSACryptoServiceProvider rsa = (RSACryptoServiceProvider)certificate.PrivateKey;
            if (!rsa.CspKeyContainerInfo.HardwareDevice) return;

            SecureString ss = new SecureString();
            foreach (char c in pinPassword.ToCharArray())
            {
                ss.AppendChar(c);
            }

            Assembly assembly = certificate.GetType().Assembly;

            CspParameters csp = new CspParameters(
                rsa.CspKeyContainerInfo.ProviderType,
                rsa.CspKeyContainerInfo.ProviderName,
                assembly.GetName().Name,
                new CryptoKeySecurity(),
                ss) { KeyNumber = 1, Flags = CspProviderFlags.UseDefaultKeyContainer | CspProviderFlags.NoPrompt, ProviderName = rsa.CspKeyContainerInfo.ProviderName, ProviderType = rsa.CspKeyContainerInfo.ProviderType };

            // Maps the key spec to the CryptoAPI numbering: Exchange gives 1 and anything else
            // gives 2.
            csp.KeyNumber = (rsa.CspKeyContainerInfo.KeyNumber == KeyNumber.Exchange) ? 1 : 2;
            csp.KeyContainerName = rsa.CspKeyContainerInfo.KeyContainerName;
            // The PIN goes in as KeyPassword, and NoPrompt stops the provider from raising its own
            // PIN prompt.
            csp.KeyPassword = ss;

            rsa = new RSACryptoServiceProvider(csp);
            rsa.PersistKeyInCsp = true;

            // Exports the public parameters and imports them back into the same provider, which
            // opens the container through the PIN-bearing CSP handle.
            rsa.ImportParameters(rsa.ExportParameters(false));
        }

        /// <summary>
        /// Returns a new provider over the same container and provider type as key, with the PIN
        /// preset and NoPrompt set, so signing in Assinar needs no prompt. A null PIN throws in the
        /// foreach.
        /// </summary>
        public static RSACryptoServiceProvider LerDispositivo(RSACryptoServiceProvider key, string PIN)
        {
            CspParameters csp = new CspParameters(key.CspKeyContainerInfo.ProviderType, key.CspKeyContainerInfo.ProviderName);
            SecureString keyPin = new SecureString();

            foreach (char caracter in PIN)
            {
                keyPin.AppendChar(caracter);
            }

            csp.ProviderName = key.CspKeyContainerInfo.ProviderName;
            csp.ProviderType = key.CspKeyContainerInfo.ProviderType;
            csp.KeyNumber = (key.CspKeyContainerInfo.KeyNumber == KeyNumber.Exchange) ? 1 : 2;
            csp.KeyContainerName = key.CspKeyContainerInfo.KeyContainerName;
            csp.KeyPassword = keyPin;
            csp.Flags = CspProviderFlags.UseDefaultKeyContainer | CspProviderFlags.NoPrompt;

            return new RSACryptoServiceProvider(csp);
        }
    }
}
