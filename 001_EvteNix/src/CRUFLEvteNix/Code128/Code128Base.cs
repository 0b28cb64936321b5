using System;
using System.Runtime.InteropServices;

namespace CRUFLEvteNix.Code128
{
    /// <summary>
    /// Used for implementing fonts for barcodes. Supports various
    /// scripting languages, noting that with COM InterOp you have 
    /// to carefully adapt all parameters to integer or binary buffers
    /// and corresponding string types, so this a union of all of
    /// these various paramteter types encoded into parameters and
    /// return values for the control API.
    /// </summary>
    [Guid("00B6E9B3-B081-4D52-BEE3-AB770BA705E5")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    // ReSharper disable once InconsistentNaming
    public interface ICode128Fonts
    {
        [DispId(1)]
        string Code128Auto(string strBarcode);

        [DispId(2)]
        string Code128A(string strBarcode);

        [DispId(3)]
        string Code128B(string strBarcode);

        [DispId(4)]
        string Code128C(string strBarcode);

        [DispId(5)]
        string GS1128(string strBarcode);

        [DispId(6)]
        string GS1128FormatText(string strBarcode);

        [DispId(7)]
        string GS1128FormatText2(string strBarcode);

        [DispId(8)]
        string GS1128FormatText3(string strBarcode);

        [DispId(9)]
        string GS1128FormatText4(string strBarcode);

        [DispId(10)]
        string GS1128FormatTextCustom(string strBarcode, string stringFormat);

        [DispId(11)] string Mod10(string strBarcode);

        [DispId(12)] string Code128AutoHex(string strBarcode);

        [DispId(13)] string Code128AHex(string strBarcode);

        [DispId(14)] string Code128BHex(string strBarcode);

        [DispId(15)] string Code128CHex(string strBarcode);

        [DispId(16)] string GS1128Hex(string strBarcode);

        bool UFPrefixFunctions { get; }
    }
}

namespace EvteNix
{
    #region gs1 ai formatting enums
    /// <summary>
    /// Defines the gs1-128 formatting
    /// </summary>
    internal enum Gs1AiTextFormat
    {
        FormatText = 0,
        FormatText2 = 1,
        FormatText3 = 2,
        FormatText4 = 3
    }
    #endregion
    #region barcode subset enums
    /// <summary>
    /// Defines the bar code sub sets
    /// </summary>
    internal enum Code128Subset
    {
        Auto = 0,
        A = 1,
        B = 2,
        C = 3,

    }
    #endregion
}
