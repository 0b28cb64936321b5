/*
 * Tests the report, window and device classes of SafeVeltatecNFeNFCeUtils in the process or
 * through Start.Run. Devices are driven by environment variables that point at files, and results
 * are read back from files in a fresh per-test folder. SafeRPT runs a text report definition
 * against the SQL Server of the class fixture. SafePDF opens a real window closed by a real Escape
 * key press. The webcam, biometric reader and pinpad take their input from files, and SafeFiles
 * prints to the default printer, whose PDF output is looked for afterwards.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using SafeVeltatecNFeNFCeUtils;
using Telerik.WinControls.UI;
using Xunit;

namespace Tests
{
    // SafeRPT, SafePDF, SafeWebCam, SafeBiometria, SafePinpad and SafeFiles.PrintImage with their stand-ins (stubs/CrystalReports,
    // stubs/Telerik, stubs/ControliD, stubs/Pinpad) and the CUPS printer. The windows need a display (xvfb-run).
    public class RelatorioJanelasDispositivosTests : IClassFixture<SqlServerFixture>, IDisposable
    {
        readonly SqlServerFixture db;
        /// <summary>
        /// xUnit creates the class again for every test, so each test gets its own folder; the
        /// trailing "/" lets file names be appended.
        /// </summary>
        readonly string pasta = Path.Combine(Path.GetTempPath(), "janelas-" + Guid.NewGuid().ToString("N")) + "/";

        public RelatorioJanelasDispositivosTests(SqlServerFixture pDb)
        {
            db = pDb;
            Directory.CreateDirectory(pasta);
        }

        /// <summary>
        /// Runs after each test and removes its folder with everything written there.
        /// </summary>
        public void Dispose() => Directory.Delete(pasta, true);

        // Uma "digital": faixas com a inclinação e o passo dados
        string Digital(string nome, float angulo, int passo)
        {
            // 128×128 white image with black stripes passo/2 wide every passo pixels, rotated by
            // angulo degrees; the −200 to 200 range covers the image whatever the rotation.
            // Returns the saved path.
            using (var bmp = new Bitmap(128, 128))
            using (var g = Graphics.FromImage(bmp))
            {
                g.Clear(Color.White);
                g.RotateTransform(angulo);
                for (int x = -200; x < 200; x += passo) g.FillRectangle(Brushes.Black, x, -200, passo / 2, 400);
                bmp.Save(pasta + nome);
            }
            return pasta + nome;
        }

        [Fact]
        public void SafeRPTGeraCSVComOsFiltrosEOSubrelatorio()
        {
            // Only 101 passes all filters: 102 has no LinhaDigitavel, 103 is before 2024, 104 is
            // below 10.5 and 201 lacks the prefix 1. The subreport counts 101 to 104, giving 4.
            db.Executar("INSERT INTO Empr_PagF (NossoNumero, LinhaDigitavel, DataVencimento, Valor) VALUES " +
                        "('101', 'L1', '2024-01-10', 50.5), ('102', NULL, '2024-02-10', 80), ('103', 'L3', '2023-12-10', 99), ('104', 'L4', '2024-03-01', 9), ('201', 'L5', '2024-03-01', 70)");
            // The report file uses this text layout: parameter types, the main query and a named
            // subreport, with {?Name} placeholders.
            File.WriteAllText(pasta + "boletos.rpt", "[Parametros]\nPrefixo = String\nSoComLinha = Boolean\nInicio = Date\nMinimo = Number\n[Consulta]\n" +
                "SELECT NossoNumero, DataVencimento, Valor FROM Empr_PagF WHERE NossoNumero LIKE {?Prefixo} AND DataVencimento >= {?Inicio}\n" +
                "AND Valor >= {?Minimo} AND ({?SoComLinha} = 0 OR LinhaDigitavel IS NOT NULL) ORDER BY NossoNumero\n" +
                "[Subrelatorio Quantidade]\nSELECT COUNT(*) AS Quantidade FROM Empr_PagF WHERE NossoNumero LIKE {?Prefixo}\n");

            // Filters are separated by '|', each as placeholder=value, with the date as
            // day/month/year and the number with a dot.
            var r = Start.Run(pasta, "SafeVeltatecNFeNFCeUtils.SafeRPT", "bdServer=" + db.bdServer, "bdName=ERP", "bdPassword=" + SqlServerFixture.Senha,
                "Filtros={?Prefixo}=1%|{?SoComLinha}=true|{?Inicio}=01/01/2024|{?Minimo}=10.5", "ArquivoRPT=boletos.rpt", "ArquivoDestino=boletos.csv", "GerarCSV");
            Assert.True(r.Codigo == 0, r.Erro);
            // Main rows, then the subreport's header and row, separated by ';' and formatted
            // Brazilian style (10/01/2024 00:00:00, 50,5000).
            Assert.Equal(new[] { "NossoNumero;DataVencimento;Valor", "101;10/01/2024 00:00:00;50,5000", "Quantidade", "4" }, File.ReadAllLines(pasta + "boletos.csv"));
        }

        [Fact]
        public void SafePDFMostraOPDFEFechaComEscape()
        {
            // A minimal two-page PDF, since the page tree declares Count 2.
            File.WriteAllText(pasta + "doc.pdf", "%PDF-1.4\n1 0 obj << /Type /Pages /Kids [2 0 R 3 0 R] /Count 2 >> endobj\n" +
                "2 0 obj << /Type /Page /Parent 1 0 R >> endobj\n3 0 obj << /Type /Page /Parent 1 0 R >> endobj\n%%EOF\n");
            // a tecla Escape de verdade (XTEST, pelo xdotool) sobre a janela; sem efeito em 20 s, o teste a fecha e falha
            Form janela = null;
            int ticks = 0;
            // A WinForms timer ticks on the UI thread only while ShowPDF keeps its window open, so
            // ShowPDF must block until the window closes.
            var t = new System.Windows.Forms.Timer { Interval = 500 };
            t.Tick += (s, e) =>
            {
                janela = Application.OpenForms.OfType<FormPDF>().Single();
                Point p = janela.PointToScreen(new Point(10, 10));
                // The first tick moves the pointer onto the window and presses Escape; from then
                // on each tick only counts, and the 41st, about 20 s later, closes the window.
                if (ticks++ == 0) Process.Start("xdotool", $"mousemove {p.X} {p.Y} key Escape");
                else if (ticks > 40) janela.Close();
            };
            t.Start();
            new SafePDF { ArquivoPDF = pasta + "doc.pdf" }.ShowPDF();

            t.Stop();
            // Reaching 41 ticks means the test closed the window, not Escape.
            Assert.True(ticks <= 40, "Escape não fechou a janela");
            Assert.Equal("doc.pdf - 2 página(s)", janela.Controls.OfType<RadPdfViewer>().Single().Text);
            Assert.Equal(Color.White.ToArgb(), janela.Icon.ToBitmap().GetPixel(8, 8).ToArgb());   // o ícone em branco do .resx
            File.WriteAllText(pasta + "doc.txt", "não é PDF");
            // A file without PDF content makes ShowPDF throw before any window opens.
            Assert.Throws<InvalidDataException>(() => new SafePDF { ArquivoPDF = pasta + "doc.txt" }.ShowPDF());
        }

        [Fact]
        public void SafeWebCamGravaAFotoEFecha()
        {
            // A solid teal 64×48 image, so any pixel shows whether the photo was copied unchanged.
            using (var bmp = new Bitmap(64, 48))
            {
                using (var g = Graphics.FromImage(bmp)) g.Clear(Color.Teal);
                bmp.Save(pasta + "camera.bmp");
            }
            // Set before Start.Run so the child process inherits it, and cleared right after so
            // later tests see no camera.
            Environment.SetEnvironmentVariable("WEBCAM_IMAGEM", pasta + "camera.bmp");
            var r = Start.Run(pasta, "SafeVeltatecNFeNFCeUtils.SafeWebCam", "GetWebCam");
            Environment.SetEnvironmentVariable("WEBCAM_IMAGEM", null);

            Assert.True(r.Codigo == 0, r.Erro);
            // On Linux the backslashes are ordinary file-name characters, so this is one file
            // named literally inside the folder.
            using (var foto = new Bitmap(pasta + @"c:\alpha\temp\camera.png"))
                Assert.Equal((new Size(64, 48), Color.Teal.ToArgb()), (foto.Size, foto.GetPixel(30, 20).ToArgb()));
        }

        [Fact]
        public void SafeBiometriaLeEConfereDigitais()
        {
            var bio = new SafeBiometria();
            Environment.SetEnvironmentVariable("CONTROLID_IMAGENS", null);
            // With no image variable the reader is reported absent.
            Assert.False(bio.CheckDevice());

            Environment.SetEnvironmentVariable("CONTROLID_IMAGENS", Digital("a.png", 30, 12));
            Assert.True(bio.CheckDevice());
            // The same image read twice must match; 80 is the score the test expects for it.
            bio.finger1 = bio.GetFinger();
            bio.finger2 = bio.GetFinger();
            Assert.True(bio.VerifyFinger());
            Assert.Equal(80, bio.percExact);

            // A different angle and stripe width must not match the first capture.
            Environment.SetEnvironmentVariable("CONTROLID_IMAGENS", Digital("b.png", 120, 20));
            bio.finger2 = bio.GetFinger();
            // Cleared before VerifyFinger, so the comparison uses only the two stored captures and
            // no longer needs the reader.
            Environment.SetEnvironmentVariable("CONTROLID_IMAGENS", null);
            Assert.False(bio.VerifyFinger());
        }

        [Fact]
        public void SafePinpadMostraLeSenhaECartao()
        {
            File.WriteAllText(pasta + "cartao.txt", "trilha1=B4111111111111111^CLIENTE/TESTE^30121010000\ntrilha2=4111111111111111=3012101\nportador=CLIENTE TESTE\n");
            // The port, the display file, the card file and the typed PIN are all given through
            // variables; the port 3 set here is what later port values are checked against.
            foreach (var (nome, valor) in new[] { ("PINPAD_PORTA", "3"), ("PINPAD_DISPLAY", pasta + "display.txt"), ("PINPAD_CARTAO", pasta + "cartao.txt"), ("PINPAD_SENHA", "1234") })
                Environment.SetEnvironmentVariable(nome, valor);
            var pin = new SafePinpad { port = "3", linha1 = "TOTAL R$ 10,00", linha2 = "", linha3 = "APROXIME", linha4 = "O CARTAO" };

            pin.PutDisplay();
            Assert.Equal(new[] { "TOTAL R$ 10,00", "", "APROXIME", "O CARTAO" }, File.ReadAllLines(pasta + "display.txt"));
            // bloco ISO 9564 formato 0 da senha 1234 com o PAN de zeros que o código envia
            Assert.Equal("041234FFFFFFFFFF", pin.GetSenha());
            // Track 1 comes back padded with NUL characters, so they are trimmed before comparing.
            Assert.Equal("B4111111111111111^CLIENTE/TESTE^30121010000", pin.GetCartao().TrimEnd('\0'));

            // A port other than the configured 3 makes the PIN read return "ERRO" and the card
            // read return nothing.
            pin.port = "5";
            Assert.Equal("ERRO", pin.GetSenha());
            Assert.Equal("", pin.GetCartao().TrimEnd('\0'));
        }

        [Fact]
        public void SafeFilesImprimeAImagemNaImpressoraPadrao()
        {
            string saida = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "PDF");
            // One second earlier, so a PDF written within the same second as the print still
            // counts.
            DateTime inicio = DateTime.Now.AddSeconds(-1);
            new SafeFiles { Arquivo = Digital("etiqueta.png", 0, 10), Descricao = "Etiqueta 123" }.PrintImage();

            // a impressora padrão (cups-pdf) grava o PDF do trabalho em ~/PDF
            string pdf = null;
            // Polls up to 60 times, 500 ms apart (about 30 s), for a new PDF whose text already
            // holds %%EOF, so a file still being written is not taken.
            for (int i = 0; i < 60 && pdf == null; i++, Thread.Sleep(500))
                pdf = Directory.Exists(saida) ? Directory.GetFiles(saida, "*.pdf").FirstOrDefault(f => File.GetLastWriteTime(f) >= inicio && File.ReadAllText(f).Contains("%%EOF")) : null;
            Assert.NotNull(pdf);
            // Deleted so the printer folder does not keep output from earlier runs.
            File.Delete(pdf);
        }
    }
}
