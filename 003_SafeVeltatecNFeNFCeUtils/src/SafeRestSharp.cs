/*
 * Sends the json property to url through DraveMex WebServices.Post, with 180000 and false as fixed
 * extra arguments, and returns the string Post gives back.
 */
using DraveMex;

namespace SafeVeltatecNFeNFCeUtils
{
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.ProgId("SafeVeltatecNFeNFCeUtils.SafeRestSharp")]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    public class SafeRestSharp : ISafeRestSharp
    {
        public string url { get; set; }
        public string json { get; set; }

        public string rsPost()
        {
            return WebServices.Post(url, json, 180000, false);
        }
    }
}
