/*
 * Option lists of the stand-in for the commercial barcode library Neodynamic.SDK.Barcode (see
 * BarcodeProfessional.cs). Only the values that the FenmeRen shapes name are declared. Some lists
 * are only ever cast from a number by the callers, so they declare no names at all: the number is
 * the value.
 */
namespace Neodynamic.SDK.Barcode
{
    public enum Symbology
    {
        AztecCode,
        Codabar,
        Code128,
        Code39,
        Code93,
        DataMatrix,
        EAN13,
        EAN8,
        GS1DataBarExpanded,
        GS1DataBarExpandedStacked,
        GS1DataBarLimited,
        GS1DataBarOmnidirectional,
        GS1DataBarStacked,
        GS1DataBarStackedOmnidirectional,
        GS1DataBarTruncated,
        ITF14,
        Interleaved2of5,
        MSI,
        MaxiCode,
        MicroPDF417,
        MicroQRCode,
        Pdf417,
        Planet,
        Postnet,
        QRCode,
        UCC128,
        UPCA,
        UPCE,
        UspsFIM
    }

    /// <summary>Code 128 character set: Auto lets the encoder choose, A, B and C force one.</summary>
    public enum Code128
    {
        Auto,
        A,
        B,
        C
    }

    public enum FIM
    {
        A,
        B,
        C,
        D
    }

    /// <summary>Where the human-readable text goes: above (Above*, Top*) or below the bars.</summary>
    public enum Alignment
    {
        AboveCenter,
        AboveLeft,
        AboveRight,
        BelowCenter,
        BelowLeft,
        BelowRight,
        BottomCenter,
        BottomJustify,
        BottomLeft,
        BottomRight,
        TopCenter,
        TopLeft,
        TopRight
    }

    /// <summary>EAN/UPC add-on. Callers test it against 0, so None is 0.</summary>
    public enum Supplement
    {
        None,
        Supplement2,
        Supplement5
    }

    public enum BearerBarStyle
    {
        None,
        Box,
        Line
    }

    /// <summary>Callers cast (char - 'A') to it, so A..D are 0..3.</summary>
    public enum CodabarStartStopChar
    {
        A,
        B,
        C,
        D
    }

    public enum DataMatrixEncoding
    {
        ASCII
    }

    public enum DataMatrixFormat
    {
        Symbol
    }

    /// <summary>Cast from the MaxiCode mode number (2-6).</summary>
    public enum MaxiCodeModes
    {
    }

    /// <summary>Cast from the version number 1-34.</summary>
    public enum MicroPdf417Version
    {
    }

    public enum Pdf417CompactionType
    {
        Auto
    }

    /// <summary>Cast from the PDF417 error correction level 0-8.</summary>
    public enum Pdf417ErrorCorrection
    {
    }

    public enum QRCodeEncoding
    {
        Auto,
        AlphaNumeric,
        Byte,
        Kanji,
        Numeric
    }

    public enum QRCodeVersion
    {
        Auto
    }

    public enum MicroQRCodeVersion
    {
        Auto
    }

    /// <summary>
    /// AztecDecodable lets the encoder choose the size. Callers cast 1-36 to it for a fixed size,
    /// in the order of growing symbols: odd 1, 3, 5, 7 are compact symbols of 1-4 layers, even 2,
    /// 4, 6, 8 full-range symbols of 1-4 layers, and 9-36 full-range symbols of 5-32 layers.
    /// </summary>
    public enum AztecCodeFormat
    {
        AztecDecodable
    }
}
