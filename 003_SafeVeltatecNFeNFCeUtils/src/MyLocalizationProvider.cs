/*
 * Supplies Portuguese labels for the PDF viewer's context menu, navigator, print preview and
 * signature dialogs. The viewer asks GetLocalizedString for each string id. Listed ids get the
 * text written here, and all other ids fall through to the base provider's defaults. The provider
 * takes effect only once it is installed as the current provider, which FormPDF does each time it
 * loads a document.
 */
using Telerik.WinControls.UI.Localization;

namespace SafeVeltatecNFeNFCeUtils
{
  public class MyLocalizationProvider : PdfViewerLocalizationProvider
  {

    /// <summary>
    /// A stateless lookup keyed on the enum value. Each id may appear in only one case label,
    /// because C# rejects duplicate cases. To change a label, edit its existing case instead of
    /// adding another.
    /// </summary>
    public override string GetLocalizedString(string id)
    {

      switch (id)
      {

        // Context-menu entries. Several repeat navigator texts under their own ids, so changing a
        // label such as "Mão" or "Página Anterior" means editing both cases.
        case 	 PdfViewerStringId.ContextMenuCopy:
          return "Copiar";
        case 	 PdfViewerStringId.ContextMenuSelectAll:
          return "Selectionar Tudo";
        case 	 PdfViewerStringId.ContextMenuDeselectAll:
          return "Desmarcar";
        case 	 PdfViewerStringId.ContextMenuHand:
          return "Mão";
        case 	 PdfViewerStringId.ContextMenuSelection:
          return "Seleção";
        case 	 PdfViewerStringId.ContextMenuPreviousPage:
          return "Página Anterior";
        case 	 PdfViewerStringId.ContextMenuNextPage:
          return "Próxima Página";
        case 	 PdfViewerStringId.ContextMenuPrint:
          return "Imprimir...";
        case 	 PdfViewerStringId.ContextMenuFind:
          return "Localizar";
        case 	 PdfViewerStringId.NavigatorOpenButton :
          return "Abrir";
        case 	 PdfViewerStringId.NavigatorPrintButton :
          return "Imprimir";
        case 	 PdfViewerStringId.RotateCounterclockwiseButton :
          return "Girar anti-horário";
        case 	 PdfViewerStringId.RotateClockwiseButton :
          return "Girar horário";
        case 	 PdfViewerStringId.NavigatorPreviousPageButton :
          return "Página Anterior";
        case 	 PdfViewerStringId.NavigatorNextPageButton :
          return "Próxima Página";
        case 	 PdfViewerStringId.NavigatorCurrentPageTextBox :
          return "Página Atual";
        case 	 PdfViewerStringId.NavigatorTotalPagesLabel :
          return "Total Páginas";
        case 	 PdfViewerStringId.NavigatorZoomInButton :
          return "Zoom +";
        case 	 PdfViewerStringId.NavigatorZoomOutButton :
          return "Zoom -";
        case 	 PdfViewerStringId.NavigatorZoomDropDown :
          return "Zoom drop-down";
        case 	 PdfViewerStringId.NavigatorHandToolButton :
          return "Mão";
        case 	 PdfViewerStringId.NavigatorSelectToolButton :
          return "Seleção";
        case 	 PdfViewerStringId.NavigatorFindNextButton :
          return "Localizar Próximo";
        case 	 PdfViewerStringId.NavigatorFindPreviousButton :
          return "Localizar Anterior";
        case 	 PdfViewerStringId.NavigatorSearchTextBox :
          return "Localizar";
        case 	 PdfViewerStringId.NavigatorNoResultMessage :
          return "Dados não encontrado !";
        case 	 PdfViewerStringId.NavigatorNoResultMessageHeader :
          return "Informação";
        case 	 PdfViewerStringId.NavigatorDefaultStrip :
          return "Faixa Padrão";
        case PdfViewerStringId.PrintPreviewGroupBoxPreview:
          return "Preview";
        case PdfViewerStringId.PrintPreviewGroupBoxOrientation:
          return "Orientação";
        case PdfViewerStringId.PrintPreviewGroupBoxSettings:
          return "Configurar";
        case PdfViewerStringId.PrintPreviewButtonPrint:
          return "Imprimir";
        case PdfViewerStringId.PrintPreviewButtonCancel:
          return "Cancelar";
        case PdfViewerStringId.PrintPreviewButtonWatermark:
          return "Marca d'água";
        case PdfViewerStringId.PrintPreviewButtonSettings:
          return "Configurar Impressão";
        case PdfViewerStringId.PrintPreviewLabelPageSizeInches:
          // Composite format strings: the viewer supplies the values and F2 rounds each to two
          // decimals, so 8.5 and 11 become "8.50 x 11.00 Inches". Keep the braces and indices when
          // translating.
          return "{0:F2} x {1:F2} Inches";
        case PdfViewerStringId.PrintPreviewLabelPageSizeCm:
          return "{0:F2}cm x {1:F2}cm";
        case PdfViewerStringId.PrintPreviewLabelScale:
          // {0} is a plain number, so 100 gives "Escala: 100%".
          return "Escala: {0}%";
        case PdfViewerStringId.PrintPreviewLabelCurrentPage:
          // Two slots, current page then total: 2 and 5 give "Página 2 of 5".
          return "Página {0} of {1}";
        case PdfViewerStringId.PrintPreviewFormTitle:
          return "Preview";
        case PdfViewerStringId.PrintPreviewPrintError:
          return "Erro imprimir documento!";
        case PdfViewerStringId.PrintPreviewRadioPortrait:
          return "Retrato";
        case PdfViewerStringId.PrintPreviewRadioLandscape:
          return "Paisagem";
        case PdfViewerStringId.PrintPreviewRadioAuto:
          return "Auto";
        case PdfViewerStringId.NavigatorFitToWidthButton:
          return "Ajustar à largura";
        case PdfViewerStringId.NavigatorFitToPageButton:
          return "Ajustar à toda Página";
        case PdfViewerStringId.PageThumbnails:
          return "Page Thumbnails";
        // FormPDF collapses the save and open buttons, so neither this label nor "Abrir" appears
        // in that window.
        case PdfViewerStringId.SaveButton:
          return "Salvar Como";
        case PdfViewerStringId.CloseButton:
          return "Fechar";
        // These signature entries return English text, so these panels and dialogs stay in English
        // even with this provider installed.
        case PdfViewerStringId.NavigatorShowSignatureButton:
          return "Signature Panel";
        case PdfViewerStringId.SignatureDialogTitle:
          return "Signature Validation Status";
        case PdfViewerStringId.SignaturePanel_Invalid:
          return "At least one signature is invalid.";
        case PdfViewerStringId.SignaturePanel_Unknown:
          return "At least one signature has problems.";
        case PdfViewerStringId.SignaturePanel_Valid:
          return "Signed and all signatures are valid.";
        case PdfViewerStringId.SignaturePropertiesDialogHeader:
          return "Signature Validation Status";
        case PdfViewerStringId.SignaturePropertiesDialogViewModel_IsDocumentModified_False:
          return "The document is not modified since this signature was applied.";
        case PdfViewerStringId.SignaturePropertiesDialogViewModel_IsDocumentModified_True:
          return "The document has been altered or corrupted since the Signature was applied.";
        case PdfViewerStringId.SignaturePropertiesDialogViewModel_SignatureIsInvalid:
          return "Signature is Invalid.";
        case PdfViewerStringId.SignaturePropertiesDialogViewModel_SignatureIsUnknown:
          return "Signature validity is Unknown.";
        case PdfViewerStringId.SignaturePropertiesDialogViewModel_SignatureIsValid:
          // Ends in a space, so text joined after it stays separated.
          return "Signature is Valid, signed by ";
        case PdfViewerStringId.SignaturePropertiesDialogViewModel_SignerValidity_Unknown:
          return "The signer's identity is unknown.";
        case PdfViewerStringId.SignaturePropertiesDialogViewModel_SignerValidity_UntrustedRoot:
          return "The signer's identity is unknown because it has not been included in your list of trusted certificates and none of its parent certificates are trusted.";
        case PdfViewerStringId.SignaturePropertiesDialogViewModel_SignerValidity_Valid:
          return "The signer's identity is valid.";
        case PdfViewerStringId.SelectCertButton:
          return "Select";
        case PdfViewerStringId.SignButton:
          return "Sign";
        case PdfViewerStringId.EnterAPassTextBox:
          return "Digite a senha";
        case PdfViewerStringId.SelectCertTextBox:
          return "Selecione o Certificado";
        default:
          // Any id not listed gets the library's default text, so the switch does not need to
          // cover every id.
          return base.GetLocalizedString(id);
      }



    }

  }
}
