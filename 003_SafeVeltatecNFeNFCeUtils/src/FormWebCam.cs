/*
 * Runs a webcam window that starts the camera on load, saves the first snapshot as a PNG at a
 * fixed path and then closes. Load first deletes any earlier file at that path. After the window
 * closes, a file there comes from this session's snapshot, and closing with Escape saves nothing.
 */
using System;
using System.Windows.Forms;
using Telerik.WinControls.UI;
using DraveMex;
using System.Drawing.Imaging;

namespace SafeVeltatecNFeNFCeUtils
{
    public partial class FormWebCam : Form
    {

        public FormWebCam()
        {
            InitializeComponent();
        }

        private void WebCam1_SnapshotTaken(object sender, SnapshotTakenEventArgs e)
        {
          // The live feed stops before the image is saved. Close then raises FormClosed, which
          // runs StopCamera a second time.
          StopCamera();

          e.Snapshot.Save(@"c:\alpha\temp\camera.png", ImageFormat.Png);

          this.Close();

        }

        private void TakePhotoButton_Click(object sender, EventArgs e)
        {
          this.StartCamera();
        }

        private void StopCameraButtonClick(object sender, EventArgs e)
        {
          StopCamera();
        }

        #region Custom methods.
        private void StartCamera()
        {
            this.radWebCam1.Visible = true;

            this.radWebCam1.Start();
        }

        private void StopCamera() {

          this.radWebCam1.Stop();

          // A snapshot still shown for preview is discarded before the control is hidden.
          if (this.radWebCam1.IsPreviewingSnapshot)
          {
            this.radWebCam1.DiscardSnapshot();
          }

          this.radWebCam1.Hide();

        }
        #endregion

        private void Form2_Load(object sender, EventArgs e)
        {

          Files.DeleteFile(@"c:\alpha\temp\camera.png");

          this.radWebCam1.Top = 0;
          this.radWebCam1.Left = 0;
          // Sized from the outer form size minus 18 and 45 pixels, so a 400 by 430 form gives a
          // 382 by 385 camera view.
          this.radWebCam1.Width = this.Width - 18;
          this.radWebCam1.Height = this.Height - 45;

          // Hides the recording toggle so the control is used for snapshots.
          this.radWebCam1.WebCamElement.ToggleRecordingButton.Visibility = Telerik.WinControls.ElementVisibility.Hidden;

          this.radWebCam1.Refresh();

          this.radWebCam1.Visible = true;
          this.radWebCam1.Start();
        }

        private void FormWebCam_KeyDown(object sender, KeyEventArgs e)
        {
          if (e.KeyCode == Keys.Escape)
          {
            this.Close();
          }
        }

      private void FormWebCam_FormClosed(object sender, FormClosedEventArgs e)
      {
        StopCamera();
      }
    }
}
