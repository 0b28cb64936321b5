/*
 * Set ConectionString and SQL first; all three void methods take no arguments.
 */
namespace SafeVeltatecNFeNFCeUtils
{
    public interface ISafeDataBase
    {
        string ConectionString { get; set; }
        string SQL { get; set; }

        void fBDExecute();
        void fBDExecuteNoError();
        void fBDExecuteAsync();
    }
}
