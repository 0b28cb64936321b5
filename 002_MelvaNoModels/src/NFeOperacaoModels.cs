/*
 * Holds a single static NFe application configuration readable and writable process-wide.
 */
namespace MelvaNo
{
    public static class AppConfigs
    {
        /// <summary>
        /// Null until some code assigns it.
        /// </summary>
        public static Models.ConfigAppNFe appNFe;
    }

    
}
