/*
 * Wraps file helpers for COM callers. Properties carry the paths, folder, Base64 text and caption,
 * and each method acts on them. Zipping and the Base64 save pass to DraveMex and return true once
 * that call comes back. The Base64 getters read Arquivo. PrintImage prints Arquivo as an image
 * under the Descricao caption on the default printer.
 */
using System;
using System.Linq;
using System.IO;
using System.Security.AccessControl;



namespace SafeVeltatecNFeNFCeUtils
{
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.ProgId("SafeVeltatecNFeNFCeUtils.SafeFiles")]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    public class SafeFiles : ISafeFiles
    {

        public string Descricao { get; set; }
        public string Base64 { get; set; }

        public string Pasta { get; set; }

        public string Arquivo { get; set; }
        public string ArquivoZip { get; set; }

        public bool ZipFile()
        {
            DraveMex.Files.Zip(this.Arquivo, this.ArquivoZip, Pasta);
            // True only means Zip returned without throwing; no result from it is checked.
            return true;
        }

        public bool ZipFolder()
        {
            DraveMex.Files.ZipFolder(this.Arquivo, this.ArquivoZip, Pasta);
            return true;
        }


        public bool SaveFileBinary()
        {
            DraveMex.Files.SaveFileBase64ToBinary(this.Arquivo, Base64);
            return true;
        }

        public string GetStringUnzipBase64()
        {
            return DraveMex.UtilsString.ToStringUnzipBase64(this.Arquivo);
        }

        public string GetStringBase64()
        {
            // Reads the whole file into memory at once, so the size of Arquivo sets the memory
            // used.
            return Convert.ToBase64String(File.ReadAllBytes(this.Arquivo));
        }

        public void PrintImage()
        {
            System.Drawing.Printing.PrintDocument p = new System.Drawing.Printing.PrintDocument();
            // PrintPage runs once per page, and it never sets HasMorePages, so a single page is
            // printed.
            p.PrintPage += new System.Drawing.Printing.PrintPageEventHandler(PrintPage);
            p.Print();
        }
        private void PrintPage(object o, System.Drawing.Printing.PrintPageEventArgs e)
        {
            System.Drawing.Image i = System.Drawing.Image.FromFile(Arquivo);
            System.Drawing.Font printFont = new System.Drawing.Font("Arial", 16, System.Drawing.FontStyle.Bold);
            System.Drawing.PointF printTitle = new System.Drawing.PointF(10, 10);
            e.Graphics.DrawString(Descricao, printFont, System.Drawing.Brushes.Black, printTitle, System.Drawing.StringFormat.GenericTypographic);


            // The image starts 35 units down, below the 16-point bold caption drawn at (10, 10).
            System.Drawing.Point ulCorner = new System.Drawing.Point(10, 35);
            e.Graphics.DrawImage(i, ulCorner);
        }
    }
}
