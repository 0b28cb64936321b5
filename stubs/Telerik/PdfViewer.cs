/*
 * Stand-in for the Telerik UI for WinForms PDF viewer (RadPdfViewer, RadPdfViewerNavigator) and its
 * localization. It is NOT the Telerik library and renders no page: LoadDocument reads the file, refuses
 * one that is not a PDF, and the viewer shows the file's name and its page count (its Text). The
 * navigator shows its buttons' labels, taken from the current PdfViewerLocalizationProvider, and the
 * page count of its associated viewer. Only the members the forms call are here.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Telerik.WinControls.Localization;
using Telerik.WinControls.Themes;
using Telerik.WinControls.UI.Localization;

namespace Telerik.WinControls
{
    public enum ElementVisibility { Visible, Hidden, Collapsed }

    public class RadElement
    {
        /// <summary>
        /// Here Visibility is a stored value that only the navigator's paint reads, so Hidden and
        /// Collapsed both just drop that button's label. In Telerik, Collapsed also frees the
        /// element's layout space and Hidden keeps it.
        /// </summary>
        public ElementVisibility Visibility { get; set; }
    }
}

namespace Telerik.WinControls.Themes
{
    /// <summary>
    /// Cores com que os controles substitutos se desenham
    /// </summary>
    internal static class Tema
    {
        public static readonly Color Fundo = Color.FromArgb(240, 240, 240);
        public static readonly Color Borda = Color.FromArgb(160, 160, 160);
        public static readonly Font Fonte = new Font(FontFamily.GenericSansSerif, 9f);
    }
}

namespace Telerik.WinControls.Localization
{
    public abstract class LocalizationProvider<T> where T : LocalizationProvider<T>, new()
    {
        private static T atual;

        public static T CurrentProvider
        {
            get { return atual ?? (atual = new T()); }
            // Setting a provider here only stores it; no event is raised and nothing repaints. The
            // navigator picks the new provider up on its next paint, whereas Telerik raises
            // CurrentProviderChanged.
            set { atual = value; }
        }

        /// <summary>
        /// Sem tradução o texto é o próprio id
        /// </summary>
        public virtual string GetLocalizedString(string id)
        {
            // In Telerik the default PdfViewerLocalizationProvider returns English captions. Here
            // the navigator shows the raw ids instead, such as "NavigatorOpenButton".
            return id;
        }
    }
}

namespace Telerik.WinControls.UI.Localization
{
    public class PdfViewerLocalizationProvider : LocalizationProvider<PdfViewerLocalizationProvider>
    {
    }

    public static class PdfViewerStringId
    {
        public const string ContextMenuCopy = "ContextMenuCopy", ContextMenuSelectAll = "ContextMenuSelectAll", ContextMenuDeselectAll = "ContextMenuDeselectAll",
            ContextMenuHand = "ContextMenuHand", ContextMenuSelection = "ContextMenuSelection", ContextMenuPreviousPage = "ContextMenuPreviousPage",
            ContextMenuNextPage = "ContextMenuNextPage", ContextMenuPrint = "ContextMenuPrint", ContextMenuFind = "ContextMenuFind",
            NavigatorOpenButton = "NavigatorOpenButton", NavigatorPrintButton = "NavigatorPrintButton",
            RotateCounterclockwiseButton = "RotateCounterclockwiseButton", RotateClockwiseButton = "RotateClockwiseButton",
            NavigatorPreviousPageButton = "NavigatorPreviousPageButton", NavigatorNextPageButton = "NavigatorNextPageButton",
            NavigatorCurrentPageTextBox = "NavigatorCurrentPageTextBox", NavigatorTotalPagesLabel = "NavigatorTotalPagesLabel",
            NavigatorZoomInButton = "NavigatorZoomInButton", NavigatorZoomOutButton = "NavigatorZoomOutButton", NavigatorZoomDropDown = "NavigatorZoomDropDown",
            NavigatorHandToolButton = "NavigatorHandToolButton", NavigatorSelectToolButton = "NavigatorSelectToolButton",
            NavigatorFindNextButton = "NavigatorFindNextButton", NavigatorFindPreviousButton = "NavigatorFindPreviousButton",
            NavigatorSearchTextBox = "NavigatorSearchTextBox", NavigatorNoResultMessage = "NavigatorNoResultMessage",
            NavigatorNoResultMessageHeader = "NavigatorNoResultMessageHeader", NavigatorDefaultStrip = "NavigatorDefaultStrip",
            PrintPreviewGroupBoxPreview = "PrintPreviewGroupBoxPreview", PrintPreviewGroupBoxOrientation = "PrintPreviewGroupBoxOrientation",
            PrintPreviewGroupBoxSettings = "PrintPreviewGroupBoxSettings", PrintPreviewButtonPrint = "PrintPreviewButtonPrint",
            PrintPreviewButtonCancel = "PrintPreviewButtonCancel", PrintPreviewButtonWatermark = "PrintPreviewButtonWatermark",
            PrintPreviewButtonSettings = "PrintPreviewButtonSettings", PrintPreviewLabelPageSizeInches = "PrintPreviewLabelPageSizeInches",
            PrintPreviewLabelPageSizeCm = "PrintPreviewLabelPageSizeCm", PrintPreviewLabelScale = "PrintPreviewLabelScale",
            PrintPreviewLabelCurrentPage = "PrintPreviewLabelCurrentPage", PrintPreviewFormTitle = "PrintPreviewFormTitle",
            PrintPreviewPrintError = "PrintPreviewPrintError", PrintPreviewRadioPortrait = "PrintPreviewRadioPortrait",
            PrintPreviewRadioLandscape = "PrintPreviewRadioLandscape", PrintPreviewRadioAuto = "PrintPreviewRadioAuto",
            NavigatorFitToWidthButton = "NavigatorFitToWidthButton", NavigatorFitToPageButton = "NavigatorFitToPageButton",
            PageThumbnails = "PageThumbnails", SaveButton = "SaveButton", CloseButton = "CloseButton",
            NavigatorShowSignatureButton = "NavigatorShowSignatureButton", SignatureDialogTitle = "SignatureDialogTitle",
            SignaturePanel_Invalid = "SignaturePanel_Invalid", SignaturePanel_Unknown = "SignaturePanel_Unknown", SignaturePanel_Valid = "SignaturePanel_Valid",
            SignaturePropertiesDialogHeader = "SignaturePropertiesDialogHeader",
            SignaturePropertiesDialogViewModel_IsDocumentModified_False = "SignaturePropertiesDialogViewModel_IsDocumentModified_False",
            SignaturePropertiesDialogViewModel_IsDocumentModified_True = "SignaturePropertiesDialogViewModel_IsDocumentModified_True",
            SignaturePropertiesDialogViewModel_SignatureIsInvalid = "SignaturePropertiesDialogViewModel_SignatureIsInvalid",
            SignaturePropertiesDialogViewModel_SignatureIsUnknown = "SignaturePropertiesDialogViewModel_SignatureIsUnknown",
            SignaturePropertiesDialogViewModel_SignatureIsValid = "SignaturePropertiesDialogViewModel_SignatureIsValid",
            SignaturePropertiesDialogViewModel_SignerValidity_Unknown = "SignaturePropertiesDialogViewModel_SignerValidity_Unknown",
            SignaturePropertiesDialogViewModel_SignerValidity_UntrustedRoot = "SignaturePropertiesDialogViewModel_SignerValidity_UntrustedRoot",
            SignaturePropertiesDialogViewModel_SignerValidity_Valid = "SignaturePropertiesDialogViewModel_SignerValidity_Valid",
            SelectCertButton = "SelectCertButton", SignButton = "SignButton", EnterAPassTextBox = "EnterAPassTextBox", SelectCertTextBox = "SelectCertTextBox";
    }
}

namespace Telerik.WinControls.UI
{
    public class RadPdfViewer : Control, ISupportInitialize
    {
        /// <summary>
        /// EnableThumbnails and ThumbnailsScaleFactor are plain stored values that nothing reads,
        /// so no thumbnail pane appears. In Telerik, enabling thumbnails shows page thumbnails
        /// beside the document.
        /// </summary>
        public bool EnableThumbnails { get; set; }
        public float ThumbnailsScaleFactor { get; set; }
        internal int Paginas { get; private set; }

        public void LoadDocument(string path)
        {
            string pdf = Encoding.GetEncoding("ISO-8859-1").GetString(File.ReadAllBytes(path));
            if (!pdf.StartsWith("%PDF-"))
            {
                throw new InvalidDataException("O arquivo não é um PDF: " + path);
            }
            // cada página é um objeto /Type /Page (a árvore delas é /Type /Pages)
            Paginas = Regex.Matches(pdf, @"/Type\s*/Page\b").Count;
            Text = Path.GetFileName(path) + " - " + Paginas + " página(s)";
            Invalidate();
            Parent?.Invalidate(true);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.Clear(Tema.Fundo);
            TextRenderer.DrawText(e.Graphics, Text, Tema.Fonte, ClientRectangle, ForeColor);
        }

        public void BeginInit() { }
        public void EndInit() { }
    }

    public class RadPdfViewerNavigator : Control, ISupportInitialize
    {
        public RadPdfViewer AssociatedViewer { get; set; }
        public bool ShowPrintPreview { get; set; }
        public RadElement OpenButton { get; } = new RadElement();
        public RadElement SaveButton { get; } = new RadElement();

        protected override void OnPaint(PaintEventArgs e)
        {
            PdfViewerLocalizationProvider textos = LocalizationProvider<PdfViewerLocalizationProvider>.CurrentProvider;
            StringBuilder botoes = new StringBuilder();
            if (OpenButton.Visibility == ElementVisibility.Visible) botoes.Append("[" + textos.GetLocalizedString(PdfViewerStringId.NavigatorOpenButton) + "] ");
            if (SaveButton.Visibility == ElementVisibility.Visible) botoes.Append("[" + textos.GetLocalizedString(PdfViewerStringId.SaveButton) + "] ");
            foreach (string id in new[] { PdfViewerStringId.NavigatorPrintButton, PdfViewerStringId.NavigatorPreviousPageButton, PdfViewerStringId.NavigatorNextPageButton,
                PdfViewerStringId.NavigatorZoomInButton, PdfViewerStringId.NavigatorZoomOutButton })
                botoes.Append("[" + textos.GetLocalizedString(id) + "] ");
            botoes.Append(textos.GetLocalizedString(PdfViewerStringId.NavigatorTotalPagesLabel) + ": " + AssociatedViewer?.Paginas);
            e.Graphics.Clear(Tema.Fundo);
            e.Graphics.DrawRectangle(new Pen(Tema.Borda), 0, 0, Width - 1, Height - 1);
            TextRenderer.DrawText(e.Graphics, botoes.ToString(), Tema.Fonte, ClientRectangle, ForeColor, TextFormatFlags.VerticalCenter);
        }

        public void BeginInit() { }
        public void EndInit() { }
    }
}
