/*
 * Shows FormWebCam as a modal dialog for COM callers; GetWebCam returns only after the form
 * closes.
 */
namespace SafeVeltatecNFeNFCeUtils
{
    [System.Runtime.InteropServices.ComVisible(true)]
    [global::System.Runtime.InteropServices.ProgId("SafeVeltatecNFeNFCeUtils.SafeWebCam")]
    [global::System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    public class SafeWebCam : ISafeWebCam
    {

        public void GetWebCam()
        {
            FormWebCam f = new FormWebCam();
            f.ShowDialog();
        }
    }
}
