/*
 * Builds a certificate read from a fixed file with a fixed password and returns its summary string
 * from GetCertificadoInf.
 */
using DraveMex;
using System.Security.Cryptography.X509Certificates;

namespace SafeVeltatecNFeNFCeUtils
{
  static public class CertTeste
  {

    static public string fTeste() 
    {

      var cert = new Certificado() {  arquivo = @"D:\VeltatecAPI\ConfigEmpresas\12345678000100\Certificado.pfx", senha = "SENHA_CERTIFICADO" };

      return cert.GetCertificadoInf();
    }

  }
}
