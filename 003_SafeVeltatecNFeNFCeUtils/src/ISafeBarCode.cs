/*
 * Both methods take no arguments, so callers pass input through BarCode and Arquivo.
 */
namespace SafeVeltatecNFeNFCeUtils
{
    public interface ISafeBarCode
    {
        string BarCode { get; set; }
        string Arquivo { get; set; }

        string GetBarCode();
        string GetStringUnzipBase64();
    }
}
