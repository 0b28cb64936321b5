namespace SafeVeltatecNFeNFCeUtils.Service.SNGPC {
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9032.0")]
    public delegate void ValidarUsuarioCompletedEventHandler(object sender, ValidarUsuarioCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9032.0")]
    public delegate void EnviaArquivoSNGPCCompletedEventHandler(object sender, EnviaArquivoSNGPCCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9032.0")]
    public delegate void ConsultaDadosArquivoSNGPCCompletedEventHandler(object sender, ConsultaDadosArquivoSNGPCCompletedEventArgs e);

    /// <summary>
    /// Proxy do web service SNGPC com as três chamadas que SafeSNGPC faz. O endereço vem da appSetting
    /// SafeVeltatecNFeNFCeUtils.Service.SNGPC.sngpc do .config do programa; sem ela, o endereço do serviço.
    /// </summary>
    [System.Web.Services.WebServiceBindingAttribute(Name="sngpcSoap", Namespace=sngpc.Ns)]
    public partial class sngpc : System.Web.Services.Protocols.SoapHttpClientProtocol {

        public const string Ns = "http://sngpc.anvisa.gov.br/";

        public sngpc() {
            this.Url = System.Configuration.ConfigurationManager.AppSettings["SafeVeltatecNFeNFCeUtils.Service.SNGPC.sngpc"]
                ?? "https://sngpc.anvisa.gov.br/webservice/sngpc.asmx";
        }

        [System.Web.Services.Protocols.SoapDocumentMethodAttribute(Ns + "ValidarUsuario", RequestNamespace=Ns, ResponseNamespace=Ns, Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string ValidarUsuario(string Email, string Senha) {
            return (string)this.Invoke("ValidarUsuario", new object[] { Email, Senha })[0];
        }

        [System.Web.Services.Protocols.SoapDocumentMethodAttribute(Ns + "ConsultaDadosArquivoSNGPC", RequestNamespace=Ns, ResponseNamespace=Ns, Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string ConsultaDadosArquivoSNGPC(string Email, string Senha, string CNPJ, string Hash) {
            return (string)this.Invoke("ConsultaDadosArquivoSNGPC", new object[] { Email, Senha, CNPJ, Hash })[0];
        }

        [System.Web.Services.Protocols.SoapDocumentMethodAttribute(Ns + "EnviaArquivoSNGPC", RequestNamespace=Ns, ResponseNamespace=Ns, Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string EnviaArquivoSNGPC(string Email, string Senha, [XmlElementAttribute(DataType="base64Binary")] byte[] Arquivo, string HashIdentificacao) {
            return (string)this.Invoke("EnviaArquivoSNGPC", new object[] { Email, Senha, Arquivo, HashIdentificacao })[0];
        }
    }

    public partial class ValidarUsuarioCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;

        internal ValidarUsuarioCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public string Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }

    public partial class EnviaArquivoSNGPCCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;

        internal EnviaArquivoSNGPCCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public string Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }

    public partial class ConsultaDadosArquivoSNGPCCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;

        internal ConsultaDadosArquivoSNGPCCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        public string Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }
}
