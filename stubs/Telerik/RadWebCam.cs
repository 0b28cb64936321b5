/*
 * Stand-in for the Telerik UI for WinForms webcam control (RadWebCam). It is NOT the Telerik library and
 * drives no camera: the "camera" is the image file named by the appSetting or environment variable
 * WEBCAM_IMAGEM (a generated picture without it). Start shows that picture as the live feed and, a moment
 * later, takes the snapshot a user would take with the control's button: the snapshot is previewed and
 * SnapshotTaken is raised with it. Only the members the form calls are here.
 */
using System;
using System.ComponentModel;
using System.Configuration;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Telerik.WinControls.RadWebCam;
using Telerik.WinControls.Themes;

namespace Telerik.WinControls.RadWebCam
{
    /// <summary>
    /// A câmera substituta: cada quadro é a imagem configurada, ou uma figura gerada
    /// </summary>
    internal static class Camera
    {
        public static Bitmap Quadro()
        {
            string arquivo = ConfigurationManager.AppSettings["WEBCAM_IMAGEM"] ?? Environment.GetEnvironmentVariable("WEBCAM_IMAGEM");
            if (!string.IsNullOrEmpty(arquivo))
            {
                using (Image img = Image.FromFile(arquivo)) return new Bitmap(img);
            }
            Bitmap bmp = new Bitmap(640, 480);
            using (Graphics g = Graphics.FromImage(bmp))
            using (LinearGradientBrush fundo = new LinearGradientBrush(new Rectangle(0, 0, 640, 480), Color.SteelBlue, Color.LightYellow, 45f))
            {
                g.FillRectangle(fundo, 0, 0, 640, 480);
                g.FillEllipse(Brushes.Peru, 220, 100, 200, 260);
                g.DrawString(DateTime.Now.ToString(), Tema.Fonte, Brushes.Black, 10, 450);
            }
            return bmp;
        }
    }
}

namespace Telerik.WinControls.UI
{
    public class SnapshotTakenEventArgs : EventArgs
    {
        public SnapshotTakenEventArgs(Image snapshot) { Snapshot = snapshot; }
        public Image Snapshot { get; }
    }

    public class RadWebCamElement
    {
        public RadElement ToggleRecordingButton { get; } = new RadElement();
    }

    public class RadWebCam : Control, ISupportInitialize
    {
        private readonly Timer disparo = new Timer { Interval = 1000 };
        private Bitmap quadro;
        private Bitmap foto;

        public RadWebCam()
        {
            disparo.Tick += (s, e) => TirarFoto();
        }

        public event EventHandler<SnapshotTakenEventArgs> SnapshotTaken;
        public RadWebCamElement WebCamElement { get; } = new RadWebCamElement();
        public bool IsPreviewingSnapshot { get { return foto != null; } }

        public void Start()
        {
            quadro = Camera.Quadro();
            Invalidate();
            disparo.Start();
        }

        public void Stop()
        {
            disparo.Stop();
            quadro = null;
            Invalidate();
        }

        public void DiscardSnapshot()
        {
            foto = null;
            Invalidate();
        }

        private void TirarFoto()
        {
            disparo.Stop();
            if (quadro == null) return;
            foto = new Bitmap(quadro);
            Invalidate();
            SnapshotTaken?.Invoke(this, new SnapshotTakenEventArgs(new Bitmap(foto)));
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.Clear(Tema.Fundo);
            Image img = foto ?? quadro;
            if (img != null) e.Graphics.DrawImage(img, ClientRectangle);
        }

        public void BeginInit() { }
        public void EndInit() { }
    }
}
