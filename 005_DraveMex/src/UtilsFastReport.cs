/*
 * Documentos impressos da NF-e. DanfeNFe desenha o DANFE (a representação impressa da NF-e) do XML da NFe ou
 * do nfeProc em PDF, com PDFsharp: chave de acesso, protocolo de autorização, emitente, destinatário, itens e
 * totais. As fontes vêm da pasta de fontes do sistema (Arial no Windows, DejaVu Sans no Linux).
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;

namespace DraveMex
{
    public class UtilsFastReport
    {
        public static class DanfeNFe
        {
            const double Margem = 28;

            /// <summary>
            /// Gera o PDF do DANFE do XML (NFe ou nfeProc); logo é uma imagem opcional (PNG, JPEG ou BMP) para o cabeçalho.
            /// </summary>
            public static byte[] GerarPdfDanfeNFe(string xml, byte[] logo)
            {
                // PDFsharp's font resolver is global, and it is installed only when none is set,
                // so a resolver assigned elsewhere stays in effect.
                if (GlobalFontSettings.FontResolver == null)
                    GlobalFontSettings.FontResolver = new FontesSistema();

                XElement doc = XElement.Parse(xml);
                // First throws when there is no infNFe. Matching by local name works whether or
                // not the XML uses a namespace.
                XElement inf = doc.Descendants().First(e => e.Name.LocalName == "infNFe");
                // A bare NFe has no infProt, so this is null, and the protocol line below then
                // says the note has none.
                XElement prot = doc.Descendants().FirstOrDefault(e => e.Name.LocalName == "infProt");
                // v returns the first descendant with the given local name anywhere below e, or ""
                // when e or that descendant is missing. This means absent fields print blank
                // instead of throwing, and nested address fields are found directly.
                Func<XElement, string, string> v = (e, nome) => e?.Descendants().FirstOrDefault(d => d.Name.LocalName == nome)?.Value ?? "";
                // g looks only at direct children of infNFe; a missing section yields null, which
                // v tolerates.
                Func<string, XElement> g = nome => inf.Elements().FirstOrDefault(e => e.Name.LocalName == nome);

                // Removes every "NFe" occurrence from Id, so a missing Id yields an empty key.
                string chave = ((string)inf.Attribute("Id") ?? "").Replace("NFe", "");
                XElement ide = g("ide"), emit = g("emit"), dest = g("dest"), tot = g("total");

                PdfDocument pdf = new PdfDocument();
                pdf.Info.Title = "DANFE " + chave;
                PdfPage pagina = null;
                XGraphics gfx = null;
                XFont fonte = new XFont("Arial", 8), negrito = new XFont("Arial", 8, XFontStyleEx.Bold), titulo = new XFont("Arial", 14, XFontStyleEx.Bold);
                // y is the top of the current text band in points. It is shared by the lambdas
                // below and advanced by hand after each drawing step.
                double y = 0;

                // Disposes the previous page's graphics, which are bound to that page, before
                // opening a new page and resetting y to the margin.
                Action novaPagina = () =>
                {
                    gfx?.Dispose();
                    pagina = pdf.AddPage();
                    gfx = XGraphics.FromPdfPage(pagina);
                    y = Margem;
                };
                // Draws at baseline y + 9, so the text sits inside the band that starts at y. It
                // does not advance y; the callers do.
                Action<string, XFont, double> linha = (texto, f, x) => gfx.DrawString(texto ?? "", f, XBrushes.Black, x, y + 9);
                // Draws a full-width rule, then the bold title, leaving y 20 points lower in
                // total.
                Action<string> secao = nome =>
                {
                    y += 6;
                    gfx.DrawLine(XPens.Black, Margem, y, pagina.Width.Point - Margem, y);
                    y += 2;
                    linha(nome, negrito, Margem);
                    y += 12;
                };

                // A page must exist before anything is drawn, because linha and secao use gfx and
                // pagina.
                novaPagina();
                double x0 = Margem;
                if (logo != null)
                {
                    using (XImage img = XImage.FromStream(new MemoryStream(logo)))
                        gfx.DrawImage(img, Margem, y, 60, 60 * img.PixelHeight / Math.Max(1, img.PixelWidth));
                    x0 += 70;
                }
                linha("DANFE - Documento Auxiliar da Nota Fiscal Eletrônica", titulo, x0);
                y += 20;
                linha(v(emit, "xNome") + "   CNPJ/CPF " + v(emit, "CNPJ") + v(emit, "CPF") + "   IE " + v(emit, "IE"), negrito, x0);
                y += 12;
                // Only non-empty address parts are joined, so missing fields leave no doubled
                // commas.
                linha(string.Join(", ", new[] { "xLgr", "nro", "xBairro", "xMun", "UF", "CEP" }.Select(n => v(emit, n)).Where(s => s != "")), fonte, x0);
                y += 12;
                // Any tpNF other than "0", including a missing one, prints as Saída.
                linha("Nº " + v(ide, "nNF") + "   Série " + v(ide, "serie") + "   Emissão " + v(ide, "dhEmi") + "   " + (v(ide, "tpNF") == "0" ? "0 - Entrada" : "1 - Saída") + "   Natureza: " + v(ide, "natOp"), fonte, x0);
                y += 12;

                secao("CHAVE DE ACESSO");
                // Splits the key into groups of four: (Length + 3) / 4 rounds up and Math.Min
                // trims the last group. For example, "123456" gives "1234 56", and an empty key
                // draws nothing.
                linha(string.Join(" ", Enumerable.Range(0, (chave.Length + 3) / 4).Select(i => chave.Substring(i * 4, Math.Min(4, chave.Length - i * 4)))), titulo, Margem);
                y += 18;
                linha(prot == null ? "NF-e sem protocolo de autorização" : "Protocolo de autorização: " + v(prot, "nProt") + "   " + v(prot, "dhRecbto"), fonte, Margem);
                y += 12;

                secao("DESTINATÁRIO");
                linha(v(dest, "xNome") + "   CNPJ/CPF " + v(dest, "CNPJ") + v(dest, "CPF") + v(dest, "idEstrangeiro") + "   IE " + v(dest, "IE"), fonte, Margem);
                y += 12;
                linha(string.Join(", ", new[] { "xLgr", "nro", "xBairro", "xMun", "UF", "CEP" }.Select(n => v(dest, n)).Where(s => s != "")), fonte, Margem);
                y += 12;

                secao("ITENS");
                // Column x positions, matched by index to cab and campos, so all three arrays must
                // keep the same length.
                double[] col = { Margem, Margem + 60, Margem + 280, Margem + 330, Margem + 365, Margem + 390, Margem + 440, Margem + 490 };
                string[] cab = { "Código", "Descrição", "NCM", "CFOP", "Un", "Qtde", "Vl. Unit.", "Vl. Total" };
                for (int i = 0; i < cab.Length; i++) linha(cab[i], negrito, col[i]);
                y += 12;
                // Each det must contain a prod child, or First throws. Items are printed in
                // document order.
                foreach (XElement prod in inf.Elements().Where(e => e.Name.LocalName == "det").Select(d => d.Elements().First(e => e.Name.LocalName == "prod")))
                {
                    // Starts a new page when fewer than 24 points remain above the bottom margin;
                    // the column headers are not repeated on it.
                    if (y > pagina.Height.Point - Margem - 24) novaPagina();
                    string[] campos = { v(prod, "cProd"), v(prod, "xProd"), v(prod, "NCM"), v(prod, "CFOP"), v(prod, "uCom"), v(prod, "qCom"), v(prod, "vUnCom"), v(prod, "vProd") };
                    for (int i = 0; i < campos.Length; i++)
                        linha(i == 1 && campos[i].Length > 45 ? campos[i].Substring(0, 45) : campos[i], fonte, col[i]);
                    y += 11;
                }

                // Reserves 60 points so the three-row totals block starts on a page with room for
                // it.
                if (y > pagina.Height.Point - Margem - 60) novaPagina();
                secao("TOTAIS");
                string[][] totais =
                {
                    new[] { "Base ICMS", "vBC" }, new[] { "Valor ICMS", "vICMS" }, new[] { "Base ICMS ST", "vBCST" }, new[] { "Valor ICMS ST", "vST" },
                    new[] { "Valor Produtos", "vProd" }, new[] { "Frete", "vFrete" }, new[] { "Seguro", "vSeg" }, new[] { "Desconto", "vDesc" },
                    new[] { "Outras", "vOutro" }, new[] { "Valor IPI", "vIPI" }, new[] { "Valor Total da Nota", "vNF" },
                };
                for (int i = 0; i < totais.Length; i++)
                {
                    // Four totals per row, 135 points apart: indices 4 and 8 start new rows,
                    // giving three rows for the eleven entries. The last entry is drawn in bold.
                    if (i > 0 && i % 4 == 0) y += 12;
                    linha(totais[i][0] + ": " + v(tot, totais[i][1]), i == totais.Length - 1 ? negrito : fonte, Margem + (i % 4) * 135);
                }
                y += 12;

                // Disposes the last page's graphics before the document is saved.
                gfx.Dispose();
                using (MemoryStream ms = new MemoryStream())
                {
                    // Passing false leaves the stream open so ToArray can still read it.
                    pdf.Save(ms, false);
                    return ms.ToArray();
                }
            }

            /// <summary>Fontes TrueType da pasta de fontes do sistema, para qualquer família pedida.</summary>
            class FontesSistema : IFontResolver
            {
                /// <summary>
                /// Row 0 holds the regular face and row 1 the bold face. Each row lists the Windows
                /// path first and the Linux path second.
                /// </summary>
                static readonly string[][] Arquivos =
                {
                    new[] { Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Fonts), "arial.ttf"), "/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf" },
                    new[] { Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Fonts), "arialbd.ttf"), "/usr/share/fonts/truetype/dejavu/DejaVuSans-Bold.ttf" },
                };

                public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
                {
                    // Ignores the family name and the italic flag: every request maps to face "0"
                    // or "1", which is the row index GetFont reads.
                    return new FontResolverInfo(isBold ? "1" : "0");
                }

                public byte[] GetFont(string faceName)
                {
                    // Reads the first path in the row that exists; when neither exists, First
                    // throws.
                    return File.ReadAllBytes(Arquivos[int.Parse(faceName)].First(File.Exists));
                }
            }
        }
    }
}
