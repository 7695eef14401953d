/*
 * Declares the toolkit's shared option lists. Members without explicit values are numbered from 0
 * in declaration order, and ImageAccess compares DitherType through those integers, so inserting a
 * member mid-list renumbers every member after it. PrintingMode values are sums of 4 for the
 * BeginJob command, 2 for the middle commands and 1 for EndJob. So 7 = 4 + 2 + 1 prints
 * everything, and 5 = 4 + 1 prints only the start and end commands.
 */
using System;
using System.ComponentModel;

namespace FenmeRen
{
    /// <summary>
    /// 标签实现语言类型
    /// </summary>
    public enum PrinterLanguage
    {
        /// <summary>
        /// EZPL语言
        /// </summary>
        EZPL,
        /// <summary>
        /// EPL语言
        /// </summary>
        EPL
    }
     /// <summary>
    /// 页面打印时的打印方向
    /// </summary>
    public enum PageDirection
    {
        /// <summary>
        /// 纵向
        /// </summary>
        Portrait,
        /// <summary>
        /// 横向
        /// </summary>
        LandScape
    }
     /// <summary>
    /// 页面打印时的度量单位
    /// </summary>
    public enum Unit
    {
        /// <summary>
        /// 厘米
        /// </summary>
        Cm,
        /// <summary>
        /// 英寸
        /// </summary>
        Inch,
       /// <summary>
       /// 毫米
       /// </summary>
        Mm,
        /// <summary>
        /// 点（打印机可表示的最小单位）
        /// </summary>
        Dot,
        /// <summary>
        /// 缩放点
        /// </summary>
        Point
      
    }
     /// <summary>
    /// 通信技术，这里包括了数据端口以及其他的网络类型
    /// </summary>
    public enum CommunicationType
    {
        /// <summary>
        /// 并口1
        /// </summary>
        LPT1,
        /// <summary>
        /// 串口1
        /// </summary>
        COM1,
        /// <summary>
        /// 串口2
        /// </summary>
        COM2,
        /// <summary>
        /// 串口3
        /// </summary>
        COM3,
        /// <summary>
        /// 串口4
        /// </summary>
        COM4,
        /// <summary>
        /// 并口2
        /// </summary>
        LPT2,
        /// <summary>
        /// USB端口
        /// </summary>
        USB,
        /// <summary>
        /// 打印机驱动
        /// </summary>

        Driver,
        /// <summary>
        /// 网络端口
        /// </summary>
        Network,
        /// <summary>
        /// 串口号由用户在使用时设定，默认串口属性为：波特率：9600，数据位：8，停止位：1，校验：无
        /// </summary>
        COM,
        /// <summary>
        /// Declared after COM, so it takes the value 10.
        /// </summary>
        PrintToFile
    }
     /// <summary>
    /// 数据源类型
    /// </summary>
    public enum DataBaseType
    {
        /// <summary>
        /// 系统数据库
        /// </summary>
        Sql_server,
        /// <summary>
        /// MS数据库
        /// </summary>
        Access,
        /// <summary>
        /// 系统数据库
        /// </summary>
        Oracle,
        /// <summary>
        /// 文本类型
        /// </summary>
        Text_CommaDelimited,
        /// <summary>
        /// 文本类型2
        /// </summary>
        dBase_file,
        /// <summary>
        /// Excel文件
        /// </summary>
        Excel,
        /// <summary>
        /// Excel 2007
        /// </summary>
        ExcelXlsx,
        /// <summary>
        /// 标准的XML文件
        /// </summary>
        Xml_file,
        /// <summary>
        /// 无，直接输入方式。4.7.1
        /// </summary>
        None

    }
    /// <summary>
    /// 条形码类型
    /// </summary>
    public enum BarCodeType
    {

        /// <summary>
        /// The Description text starts with a space, and only this member and the next carry a
        /// Description at all.
        /// </summary>
        [Description(" Code39Extended")]
        Code39Extended,
        [Description(" Code39ExtendedCheckDigit")]
        Code39ExtendedCheckDigit,
        Code39,
        Code39CheckDigit,
        /// <summary>
        /// Each base symbology here (EAN8, EAN13, UPCA, UPCE) is followed by its Add2 and Add5
        /// members, so the three stay adjacent in numbering.
        /// </summary>
        EAN8,
        EAN8Add2,
        EAN8Add5,
        EAN13,
        EAN13Add2,
        EAN13Add5,
        UPCA,
        UPCAAdd2,
        UPCAAdd5,
        UPCE,
        UPCEAdd2,
        UPCEAdd5,
        I2of5,
        I2of5CheckDigit,
        Codabar,
        Code93,
        Code128Auto,
        Code128Subset,
        UCC128,
        PostNet,
        DUN14,
        EAN128,
        Plessy,
        RPS128,
        ChinaPost,
        HIBC,
        I2of5ShippingBearerBar,
        UCC128KMart,
        UCC128RANDAN,
        Telepen,
        FIM,
        MSI1Mod10,
        MSI2Mod10,
        MSI1Mod1110,
        MSI1NoCheck

    }
     /// <summary>
    /// 字体来源
    /// </summary>
    public enum FontSource
    {
        /// <summary>
        /// Value 0, so a FontSource left at its default means the built-in bitmap font.
        /// </summary>
        BuiltIn_Bitmap_Font,
        TrueType_Font,
        DownLoad_Bitmap_Font,
        /// <summary>
        /// 简体中文 GB18030
        /// </summary>
        DownLoad_Asia_Font_1,
        /// <summary>
        /// The eight Asia font slots take values 3 to 10.
        /// </summary>
        DownLoad_Asia_Font_2,
        DownLoad_Asia_Font_3,
        DownLoad_Asia_Font_4,
        DownLoad_Asia_Font_5,
        DownLoad_Asia_Font_6,
        DownLoad_Asia_Font_7,
        DownLoad_Asia_Font_8
    }
     /// <summary>
    ///横向位图中字体的大小
    /// </summary>
    public enum FontIDs
    {
        /// <summary>
        /// 点阵字符
        /// </summary>
        Default,
        /// <summary>
        /// 白色反白字体
        /// </summary>
        A,
        /// <summary>
        /// The letters continue from A at 1, so B is 2 and Z is 26.
        /// </summary>
        B,
        C,
        D,
        E,
        F,
        G,
        H,
        I,
        J,
        K,
        L,
        M,
        N,
        O,
        P,
        Q,
        R,
        S,
        T,
        U,
        V,
        W,
        X,
        Y,
        Z
    }

     /// <summary>
    /// 竖向位图中字体的大小
    /// </summary>
    public enum FontEncodings
    {
        /// <summary>
        /// 一号字符
        /// </summary>
        Default,
        /// <summary>
        /// As in FontIDs, Default is 0 and A through Z are 1 to 26, so the two enums line up letter
        /// for letter.
        /// </summary>
        A,
        B,
        C,
        D,
        E,
        F,
        G,
        H,
        I,
        J,
        K,
        L,
        M,
        N,
        O,
        P,
        Q,
        R,
        S,
        T,
        U,
        V,
        W,
        X,
        Y,
        Z
    }
     /// <summary>
    /// 连续打印的方向，顺着阅读方向打印，
    /// 和阅读方向垂直方向打印之类的设置
    /// </summary>
    public enum AcrossType
    {
        /// <summary>
        /// Copied is 0, which makes it the default across mode.
        /// </summary>
        Copied,
        LeftToRight,
        TopToButtom
    }
    public enum CaptionType
    {
        /// <summary>
        /// None is 0 and the default. The other six pair a bottom or top position with left, centre
        /// or right.
        /// </summary>
        None,
        BottomAndLeft,
        TopAndLeft,
        BottomAndCenter,
        TopAndCenter,
        BottomAndRight,
        TopAndRight
    }
    /// <summary>
    /// 打印图片时，抖动参数的设置
    /// </summary>
    public enum DitherType
    {
        /// <summary>
        /// Values 0 to 3. DitherImage's inner switch tests the literal 3 for Diffusion, so this
        /// order must be kept. Default is the value that makes the image loaders skip dithering.
        /// </summary>
        Default,
        Clustered,
        Dispersed,
        Diffusion
    }

    /// <summary> 
    /// 页面布局 
    /// </summary> 
    public enum PrintingMode
    {
        /// <summary>
        /// 打印全部LabelCommand
        /// </summary>
        Printing_All = 7,
        /// <summary>
        /// 不包括EndJob(LabelCommand)
        /// </summary>
        BeginJob_and_Commands=6,
        /// <summary>
        /// 不包括BeginJob(LabelCommand)
        /// </summary>
        Commands_and_EndJob=3,
        /// <summary>
        /// 仅包括中间LabelCommand
        /// </summary>
        Commands_Only = 2,
        /// <summary>
        /// 仅包括BeginJob首指令(LabelCommand)
        /// </summary>
        BeginJob_Only = 4,
        /// <summary>
        /// 仅包括EndJob尾指令(LabelCommand)
        /// </summary>
        EndJob_Only = 1,
        /// <summary>
        /// 包括BeginJob首指令,EndJob尾指令(LabelCommand)
        /// </summary>
        BeginJob_Endjob_Only = 5
    }


    /// <summary>
    /// 计算机与打印机的方向
    /// ／／不同的语言的方向属性可能会不一样。
    /// ／／目前仅发现ZPLII支持8个方向。
    /// </summary>
    public enum Orientation
    {
        /// <summary>
        /// The plain angles take values 0 to 3 in 90-degree steps.
        /// </summary>
        Angle0,
        Angle90,
        Angle180,
        Angle270,

        /// <summary>
        /// 在通常的方向竖着写文字， 
        /// ZPLII也支持垂直
        /// </summary>
        Angle0_Vertical,
        /// <summary>
        /// Each _Vertical member sits exactly 4 above its plain angle, so Angle90_Vertical is 5.
        /// </summary>
        Angle90_Vertical,
        Angle180_Vertical,
        Angle270_Vertical
    }
    /// <summary>
    /// 画出线条的形状，如竖线，横线
    /// </summary>
    public enum LineShape
    {
        /// <summary>
        /// HLine is 0, the default shape.
        /// </summary>
        HLine,
        VLine,

        FillRect
    }

    /// <summary>
    /// Explicit values fix Left, Center and Right at 0, 1 and 2 regardless of declaration order.
    /// </summary>
    public enum TextAlignment
    {
        Left = 0,
        Center = 1,
        Right = 2
    }
    /// <summary>
    /// Members run from least to most correction, so the values 0 to 3 grow with recovery capacity.
    /// </summary>
    public enum QRErrorCorrectionLevel
    {
        /// <summary>
        ///  Uses 7% of data words for error correction
        /// </summary>
        L,
        /// <summary>
        ///  Uses 15% of data words for error correction
        /// </summary>
        M,
        /// <summary>
        ///  Uses 25% of data words for error correction
        /// </summary>
        Q,
        /// <summary>
        ///  Uses 30% of data words for error correction
        /// </summary>
        H
    }
    public enum QREncoding
    {
        /// <summary>
        /// Numbering starts at 1, so default(QREncoding), which is 0, matches no member.
        /// </summary>
        Numeric = 1,
        AlphaNumeric = 2,
        Byte = 3,
        Kanji = 4,
        Auto = 5
    }
    public enum GS1DataBarType
    {
        /// <summary>
        /// GS1Omnidir is 0 and the default.
        /// </summary>
        GS1Omnidir,
        GS1Truncated,
        GS1Stacked,
        GS1StackedOmnidir,
        GS1Limited,
        GS1Expanded,
        GS1ExpandedStacked
    }
}
