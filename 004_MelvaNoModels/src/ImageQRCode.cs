/*
 * Data shapes only: the request carries one chave, and the response carries an int status, a
 * descricao and a qrcode string.
 */
namespace MelvaNo.Models
{
    public class ImageQRCodeReq
    {
        public string chave { get; set; }
    }

    public class ImageQRCodeResp
    {
        public int status { get; set; }
        public string descricao { get; set; }
        public string qrcode { get; set; }
    }
}
