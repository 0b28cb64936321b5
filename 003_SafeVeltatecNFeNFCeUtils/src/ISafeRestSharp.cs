/*
 * Declares url and json as string properties, with an rsPost that takes no parameters and returns
 * a string.
 */
using RestSharp;
using Newtonsoft.Json;

namespace SafeVeltatecNFeNFCeUtils
{
    public interface ISafeRestSharp
    {
        string url { get; set; }
        string json { get; set; }

        string rsPost();
    }
}
