/*
 * Exposes certificate operations to COM clients, which set the public properties first and then
 * call a method that reads them. IsA3 decides where GetCertificadoInf finds the certificate: a
 * lookup by serialnumber, or the arquivo file opened with senha. AssinarXML always looks the
 * certificate up by serialnumber and signs the XML at TagAssinar. The two Get methods instead ask
 * the user to choose a certificate.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Runtime.InteropServices;
using DraveMex;

namespace SafeVeltatecNFeNFCeUtils
{
  /// <summary>
  /// No class interface is generated, so COM callers reach members only through ICertificado.
  /// </summary>
  [ClassInterface(ClassInterfaceType.None)]
  [ProgId("SafeVeltatecNFeNFCeUtils.Certificado")]
  [ComVisible(true)]
  public class Certificado : ICertificado
  {
    public bool IsA3 { get; set; }
    public string serialnumber { get; set; }
    public string arquivo { get; set; }
    public string senha { get; set; }
    public string XML { get; set; }
    public string TagAssinar { get; set; }

    public string GetCertificadoInf()
    {

      string ret = "";

      X509Certificate2 cert;

      if (IsA3) 
      {
        cert = CertificadoA3.FindCertificado(serialnumber);
      }
      else
      {
        cert = DraveMex.Certificado.GetCertificateFromFile(arquivo, senha);
      }

      if (cert == null)
      {
        throw new ArgumentException("Certificado inválido !");
      }

      // Expired means NotAfter is earlier than the current local time; such a certificate is
      // rejected here rather than summarised.
      if (cert.NotAfter < DateTime.Now)
      {
        throw new ArgumentException("Certificado vencido em " + cert.NotAfter.ToString());
      }

      // Four fields, each followed by a pipe, as in "serial|name|issuer|expiry|", so splitting on
      // '|' yields a fifth, empty entry.
      ret += cert.SerialNumber + "|" + cert.FriendlyName + "|" + cert.Issuer + "|" + cert.NotAfter.ToString() + "|";           

      return ret;

    }

    public string GetCertSerialNumber()
    {
      var cert = CertificadoA3.EscolherCertificado("", false);

      if (cert == null)
      {
        // An empty string, not an exception, tells the caller that no certificate was chosen.
        return "";
      }

      return cert.SerialNumber;
    }

    public string GetCertSubject()
    {
      var cert = CertificadoA3.EscolherCertificado("", false);

      if (cert == null)
      {
        return "";
      }

      return cert.Subject;
    }

    public string AssinarXML()
    {

      if (UtilsString.IsEmpty(this.serialnumber)) { throw new Exception("Serial Certificado Vazio !"); }
      if (UtilsString.IsEmpty(this.XML)) { throw new Exception("XML Vazio !"); }

      var cert = CertificadoA3.FindCertificado(this.serialnumber);

      if (cert == null) { throw new Exception("Certificado Inválido !"); }

      return DraveMex.Certificado2.AssinarXML(this.XML, this.TagAssinar, cert, true, true, this.senha);

    }

  }
}
