using System;
using System.IO;
using System.Net;
using Services;
using Xunit;

namespace Tests
{
    // Starts the services stand-in (stubs/Services) in this process on free ports, with a temporary mail folder,
    // and points the default web proxy at it, so the fixed https hosts the code calls are served here.
    // Tests that use it join the "Services" collection: [Collection("Services")] and take it in their constructor.
    public class ServicesFixture : IDisposable
    {
        readonly Servicos servicos;
        readonly IWebProxy proxyAnterior = WebRequest.DefaultWebProxy;

        public ServicesFixture()
        {
            MailFolder = Path.Combine(Path.GetTempPath(), "services-mail-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(MailFolder);
            servicos = new Servicos(0, 0, MailFolder);
            ProxyUri = new Uri($"http://127.0.0.1:{servicos.PortaHttp}/");
            WebRequest.DefaultWebProxy = new WebProxy(ProxyUri);
        }

        /// <summary>The proxy for the fixed hosts (http and https).</summary>
        public Uri ProxyUri { get; }
        /// <summary>The same port as a plain HTTP server, for HostRest / url properties: BaseUrl + "/erpapi/api/...".</summary>
        public string BaseUrl => ProxyUri.ToString().TrimEnd('/');
        public int SmtpPort => servicos.PortaSmtp;
        /// <summary>One .eml file a message, headed by X-Envelope-From / X-Envelope-To lines.</summary>
        public string MailFolder { get; }

        public void Dispose()
        {
            WebRequest.DefaultWebProxy = proxyAnterior;
            servicos.Dispose();
            Directory.Delete(MailFolder, true);
        }
    }

    [CollectionDefinition("Services")]
    public class ServicesCollection : ICollectionFixture<ServicesFixture> { }
}
