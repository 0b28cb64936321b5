/*
 * Sends an HTML email over authenticated SMTP using the properties set on an Email instance.
 * SendEmail validates the sender, recipient, subject and body. It then builds the message with an
 * optional reply-to, CC and BCC, semicolon-separated recipients and semicolon-separated attachment
 * paths. After sending it returns a confirmation text with the current time. Any failure is
 * rethrown as a plain Exception whose message joins the original message with the inner
 * exception's text.
 */
using System.Net.Mail;

namespace DraveMex
{
    using System;
    using System.Text.RegularExpressions;

    public class Email
    {
        /// <summary>
        /// SMTP settings must be set before SendEmail; nothing here supplies defaults.
        /// </summary>
        public string smtpHost { get; set; }
        public int smtpPort { get; set; }
        public bool smtpEnableSSL { get; set; }
        public string smtpUser { get; set; }
        public string smtpPassword { get; set; }

        public string Destinatario { get; set; }
        public string DestinatarioCC { get; set; }
        public string DestinatarioCCo { get; set; }

        public string RemetenteName { get; set; }
        public string Remetente { get; set; }
        public string RemetenteResposta { get; set; }

        public string Assunto { get; set; }
        public string Mensagem { get; set; }
        public string Anexos { get; set; }

        public Email()
        {

        }

        public string SendEmail()
        {
            try
            {
                // Checks run in the order sender, recipient, subject, message, and the first
                // failure throws.
                if (!ValidaEnderecoEmail(Remetente))
                    throw new Exception("Email do Remetente inválido:" + Remetente);
                if (!ValidaEnderecoEmail(Destinatario))
                    throw new Exception("Email do destinatário inválido:" + Destinatario);

                if (UtilsString.IsEmpty(Assunto))
                    throw new Exception("Email Assunto Vazio !");

                if (UtilsString.IsEmpty(Mensagem))
                    throw new Exception("Email Mensagem Vazio !");

                using (SmtpClient smtp = new SmtpClient())
                {
                    smtp.Host = smtpHost;
                    smtp.Port = smtpPort;
                    smtp.EnableSsl = smtpEnableSSL;
                    // Explicit credentials from smtpUser and smtpPassword are used instead of the
                    // process's default credentials.
                    smtp.UseDefaultCredentials = false;
                    smtp.Credentials = new System.Net.NetworkCredential(smtpUser, smtpPassword);

                    using (MailMessage message = new MailMessage())
                    {
                        message.From = new MailAddress(Remetente, RemetenteName);

                        if (!UtilsString.IsEmpty(RemetenteResposta))
                            message.ReplyToList.Add(new MailAddress(RemetenteResposta, RemetenteName));

                        if (Destinatario.IndexOf(";") > 0)
                        {
                            // Envia para varios destinatário 
                            string[] EmailList2 = Destinatario.Split(';');
                            foreach (string NewEmail in EmailList2)
                            {
                                if (!ValidaEnderecoEmail(NewEmail))
                                    throw new Exception("Email do destinatário inválido:" + NewEmail);

                                message.To.Add(new MailAddress(NewEmail));
                            }
                        }
                        else
                        {
                            message.To.Add(new MailAddress(Destinatario));
                        }

                        // CC and BCC each take one address, with no semicolon splitting.
                        if (!UtilsString.IsEmpty(DestinatarioCC))
                        {
                            if (!ValidaEnderecoEmail(DestinatarioCC))
                                throw new Exception("Email do DestinatarioCC inválido:" + DestinatarioCC);

                            message.CC.Add(new MailAddress(DestinatarioCC));
                        }
                        if (!UtilsString.IsEmpty(DestinatarioCCo))
                        {
                            if (!ValidaEnderecoEmail(DestinatarioCCo))
                                throw new Exception("Email do DestinatarioCCo inválido:" + DestinatarioCCo);

                            message.Bcc.Add(new MailAddress(DestinatarioCCo));
                        }
                        message.Subject = Assunto;
                        message.Body = Mensagem;
                        message.IsBodyHtml = true;

                        if (!UtilsString.IsEmpty(Anexos))
                        {
                            // Attachment paths that do not exist are skipped instead of failing
                            // the send.
                            string[] AnexosList = Anexos.Split(';');
                            foreach (string anexo in AnexosList)
                            {
                                if (Files.IsExistFile(anexo))
                                    message.Attachments.Add(new Attachment(anexo));
                            }
                        }
                        smtp.Send(message);
                    }
                }
                // The time is formatted by DateTime.ToString with the current culture.
                return "Mensagem enviada para " + Destinatario + " às " + DateTime.Now.ToString() + ".";
            }
            catch (Exception e)
            {
                // The inner exception text is appended with no separator. The new Exception does
                // not keep the original as its InnerException.
                string innerException = "";
                if (e.InnerException != null)
                    innerException += e.InnerException.ToString();
                throw new Exception(e.Message.ToString() + innerException);
            }
        }

        /// <summary>
        /// Valida e-mail
        /// </summary>
        /// <param name="enderecoEmail">Email</param>
        /// <returns>true Valid Email</returns>
        public static bool ValidaEnderecoEmail(string enderecoEmail)
        {
            try
            {
                // A null or empty address is rejected before the pattern is built.
                if (UtilsString.IsEmpty(enderecoEmail)) return false;

                string txt = enderecoEmail;
                Regex regex = new Regex(@"\w+@[a-zA-Z_]+?\.[a-zA-Z]{2,3}");
                regex.IsMatch(txt);
                return true;
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
