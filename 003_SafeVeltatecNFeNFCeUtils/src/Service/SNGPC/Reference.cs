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
}
