/*
 * Declares the SMTP and message settings as properties, plus one send call. EnviaEmail takes no
 * arguments, so every value it uses comes through these properties, and it reports back as a
 * string.
 */
using System;
using System.Net.Mail;
using System.Net.Mime;
using System.Windows.Forms;

namespace SafeVeltatecNFeNFCeUtils
{
    public interface ISafeEmail
    {
        string smtpHost { get; set; }
        /// <summary>
        /// smtpPort is the only int and smtpEnableSSL the only Boolean. Every other member, Anexos
        /// included, is a string.
        /// </summary>
        int smtpPort { get; set; }
        Boolean smtpEnableSSL { get; set; }
        string smtpUser { get; set; }
        string smtpPassword { get; set; }
        string Destinatario { get; set; }
        string DestinatarioCC { get; set; }
        string DestinatarioCCo { get; set; }
        string RemetenteResposta { get; set; }
        string Remetente { get; set; }
        string RemetenteName { get; set; }
        string Assunto { get; set; }
        string Mensagem { get; set; }
        string Anexos { get; set; }
        string EnviaEmail();
    }
}
