/*
 * Declares a single void GetWebCam that takes no parameters. The file imports the Telerik
 * WinControls webcam and UI namespaces alongside Dapper, Newtonsoft.Json and SqlClient.
 */
using System.Data.SqlClient;
using Dapper;
using Newtonsoft.Json;
using Telerik.WinControls.Themes;
using Telerik.WinControls.UI;
using Telerik.WinControls.RadWebCam;
using System.Security.Cryptography;
using System.Windows.Forms;
using System.Web;

namespace SafeVeltatecNFeNFCeUtils
{
    public interface ISafeWebCam
    {
        void GetWebCam();
    }
}
