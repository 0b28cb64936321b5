/*
 * Exposes a COM-visible email sender. The caller sets the SMTP settings, addresses, subject, body
 * and a semicolon-separated attachment list as properties, then calls EnviaEmail. EnviaEmail
 * copies them onto a DraveMex Email object and returns what its SendEmail gives back. Attachment
 * paths not found as files are dropped before sending.
 */
using DraveMex;
using System;

namespace SafeVeltatecNFeNFCeUtils
{
    [System.Runtime.InteropServices.ComVisible(true)]
    [global::System.Runtime.InteropServices.ProgId("SafeVeltatecNFeNFCeUtils.SafeEmail")]
    [global::System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    public class SafeEmail : ISafeEmail
    {

        public string smtpHost { get; set; }
        public int smtpPort { get; set; }
        public bool smtpEnableSSL { get; set; }
        public string smtpUser { get; set; }
        public string smtpPassword { get; set; }

        public string Destinatario { get; set; }
        public string DestinatarioCC { get; set; }
        public string DestinatarioCCo { get; set; }
        public string Remetente { get; set; }
        public string RemetenteName { get; set; }
        public string RemetenteResposta { get; set; }
        public string Assunto { get; set; }
        public string Mensagem { get; set; }

        public string Anexos { get; set; }

        public string EnviaEmail()
        {
            Email loEmail = new Email();

            loEmail.smtpHost = this.smtpHost;
            loEmail.smtpPort = this.smtpPort;
            loEmail.smtpEnableSSL = this.smtpEnableSSL;
            loEmail.smtpUser = this.smtpUser;
            loEmail.smtpPassword = this.smtpPassword;

           // Rebuilt attachment list. Each kept path is appended after a semicolon, so existing
           // files a.pdf and b.xml give ";a.pdf;b.xml", and no existing files leave it empty.
           string xAnexos="";

            if(!UtilsString.IsEmpty(Anexos))
            {
                string[] loAnexos = Anexos.Split(';');
                foreach(string i in loAnexos)
                {
                    // A path not found on disk is skipped instead of stopping the send.
                    if(DraveMex.Files.IsExistFile(i))
                    {
                        xAnexos = xAnexos + ";" + i;
                    }
                }
            }

            loEmail.Remetente = this.Remetente;
            loEmail.RemetenteName = this.RemetenteName;
            loEmail.RemetenteResposta = this.RemetenteResposta;
            loEmail.Destinatario = this.Destinatario;
            loEmail.DestinatarioCC = this.DestinatarioCC;
            loEmail.DestinatarioCCo = this.DestinatarioCCo;
            loEmail.Assunto = this.Assunto;
            loEmail.Mensagem = this.Mensagem;
            loEmail.Anexos = xAnexos;

            return loEmail.SendEmail();
        }

    }
}
