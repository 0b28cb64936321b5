/*
 * Declares the same HostRest, bdServer, bdName and bdPassword properties as ISafeECommerce,
 * ISafeIMendes and ISafeNF, with one void GetProdutosGuiaFarm that takes no parameters.
 */
namespace SafeVeltatecNFeNFCeUtils
{
    public interface ISafeProdutosGuiaFarm
    {
        string HostRest { get; set; }
        string bdServer { get; set; }
        string bdName { get; set; }
        string bdPassword { get; set; }

        void GetProdutosGuiaFarm();
    }
}
