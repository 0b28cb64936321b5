/*
 * Proxy do web service de NFS-e (ABRASF 2.02) para RecepcionarLoteRpsSincrono, com só os membros
 * chamados por WebServices.SendRequestApiacasMT. O endereço vem da appSetting
 * DraveMex.nfseBetha.NfseWSService do arquivo .config do programa; sem ela, o endereço do serviço.
 */
using System.Configuration;
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace DraveMex.nfseBetha
{
    /// <summary>
    /// The binding uses the same Ns constant as the request and response elements, so changing Ns
    /// moves all three together.
    /// </summary>
    [WebServiceBinding(Name = "NfseWSServiceSoapBinding", Namespace = NfseWSService.Ns)]
    public class NfseWSService : SoapHttpClientProtocol
    {
        public const string Ns = "http://www.betha.com.br/e-nota-contribuinte-ws";

        /// <summary>
        /// The URL is read when the proxy is constructed, so an existing instance keeps its Url
        /// even if the setting changes later.
        /// </summary>
        public NfseWSService()
        {
            this.Url = ConfigurationManager.AppSettings["DraveMex.nfseBetha.NfseWSService"]
                ?? "https://e-gov.betha.com.br/e-nota-contribuinte-ws/nfseWS";
        }

        /// <summary>
        /// The empty SOAPAction and the Bare style send the request object itself as the body
        /// element, not wrapped in an operation element.
        /// </summary>
        [SoapDocumentMethod("", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("RecepcionarLoteRpsSincronoResponse", Namespace = Ns)]
        public RecepcionarLoteRpsSincronoResponse RecepcionarLoteRpsSincrono([XmlElement("RecepcionarLoteRpsSincrono", Namespace = Ns)] RecepcionarLoteRpsSincrono request)
        {
            // Invoke returns the deserialized output as an array, and index 0 holds the return
            // element. A SOAP fault surfaces as an exception thrown from Invoke.
            return (RecepcionarLoteRpsSincronoResponse)this.Invoke("RecepcionarLoteRpsSincrono", new object[] { request })[0];
        }
    }

    public class RecepcionarLoteRpsSincrono
    {
        /// <summary>
        /// The Unqualified form writes both elements without the Ns namespace, even though their
        /// parent element is qualified. Their string content is escaped as text.
        /// </summary>
        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string nfseCabecMsg { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string nfseDadosMsg { get; set; }
    }

    public class RecepcionarLoteRpsSincronoResponse
    {
        /// <summary>
        /// The @ prefix lets the C# keyword be used as the property name; the element name is still
        /// return.
        /// </summary>
        [XmlElement("return", Form = XmlSchemaForm.Unqualified)]
        public string @return { get; set; }
    }
}
