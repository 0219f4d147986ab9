using System.Collections.Generic;
using System.Data;
using System.Windows.Documents;
using System.Windows;
using System.Windows.Media;
using System.Xaml;
using Svg;
using System.Drawing.Imaging;
using System.Drawing;

namespace VelneZo
{
    /// <summary>
    /// Interface for a parent item that provides its children
    /// </summary>
    internal interface IParent<T>
    {
        IEnumerable<T> GetChildren();
    }

    public enum BreakingParagraph { None, BreakPageBefore, KeepWithNext }
    /// <summary>
    /// Integer values identify the source device of a measurement; Unknown = 0 is the default of an
    /// unset field.
    /// </summary>
    public enum DataType : int
    {
        Unknown = 0,
        VelneZo6 = 1,
        Import = 2,
        VelneZo7 = 3
    }


    /// <summary>
    /// Judgement levels, from most severe to none. NoData marks a missing comparison.
    /// </summary>
    public enum DeformationType
    {
        SevereDeformation,
        ObviousDeformation,
        SlightDeformation,
        NormalWinding,
        NoData,
    }

    /// <summary>
    /// Interface defines allowed methods for creating reports
    /// </summary>
    public interface IReportCreator
    {
        double ContentWidth { get; }
        void AddParagraph(string text, string fontName, int fontSize, System.Windows.FontWeight weight, System.Windows.TextAlignment alignment, System.Windows.Media.Brush brush, BreakingParagraph breaking = BreakingParagraph.None);
        void AddUIElement(UIElement visual, TextAlignment alignment);
        void AddOneDimentionalTable(params Paragraph[] paragraphs);
        void AddDataTable(DataTable sourceTable, string fontName, int fontSize, bool canSplit, bool breakPageBefore = false);
    }

    /// <summary>
    /// 255 is the byte maximum, used here as the "no tag" value.
    /// </summary>
    public enum ReportElementTag : byte
    {
        Transparent = 0,
        NULL = 255,
    }

    /// <summary>
    /// Numbered from 1, so a zero value matches no element type.
    /// </summary>
    public enum ReportElementType : int
    {
        TEXT = 1,
        HEADER = 2,
        SOURCE_DATA = 3,
        COMMENT = 4,
        INTAGRAL_TEXT = 5,
        INTERNAL_HEADER = 6,
        BOLD_TEXT = 7,
        VOID = 8,
        TABLE_HEADER = 9,
        BOLD_INTERNAL_HEADER = 10,
        BOLD_TABLE_HEADER = 11,
        Base64Image = 12,
        Separator = 13,
    }

    /// <summary>
    /// Three indices per phase: the capital letter, then its 1 and 2 variants, N at 9 and Nn1 as
    /// the extra last value.
    /// </summary>
    public enum TransPhaseID : int
    {
        A = 0,
        a1 = 1,
        a2 = 2,
        B = 3,
        b1 = 4,
        b2 = 5,
        C = 6,
        c1 = 7,
        c2 = 8,
        N = 9,
        n1 = 10,
        n2 = 11,
        Nn1 = 12
    }
    /// <summary>
    /// The number is the index of the type. P1/P3 mean single and three phase, W2/W3 two and three
    /// windings, and suffixes give the vector group. The LF values come last.
    /// </summary>
    public enum TransTypeIndex : int
    {
        P1_AutoWithTertiary = 0, //- 1ф Автотрансформатор с третичной обмоткой
        P1_AutoWithTertiary_NotForLoading = 1, //- 1ф Автотрансформатор с третичной обмоткой не для нагрузки
        P1_AutoWithoutTertiary = 2, //- 1ф Автотрансформатор без третичной обмотки
        P1_W2 = 3, //- 1ф Двухобмоточный трансформатор
        P1_W3 = 4, //- 1ф Трехобмоточный трансформатор
        P3_AutoWithTertiary = 5, //- 3ф Автотрансформатор с третичной обмоткой
        P3_AutoWithTertiary_NotForLoading = 6, //- 3ф Автотрансформатор с третичной обмоткой не для нагрузки
        P3_AutoWithoutTertiary = 7, //- 3ф Автотрансформатор без третичной обмотки
        P3_W2 = 8, //- 3ф Двухобмоточный трансформатор
        P3_W2_Dy1 = 9, //- 3ф Двухобмоточный трансформатор / Dy1
        P3_W2_Yd11 = 10, //- 3ф Двухобмоточный трансформатор / Yd11
        P3_W2_Dd0 = 11, //- 3ф Двухобмоточный трансформатор / Dd0
        P3_W2_Yy0 = 12, //- 3ф Двухобмоточный трансформатор / Yy0
        P3_W3 = 13, //- 3ф Трехобмоточный трансформатор
        P3_W3_Dd0d0 = 14, //- 3ф Трехобмоточный трансформатор / Dd0d0
        P3_W3_Dd0y1 = 15, //- 3ф Трехобмоточный трансформатор / Dd0y1
        P3_W3_Dy1d0 = 16, //- 3ф Трехобмоточный трансформатор / Dy1d0
        P3_W3_Dy1y1 = 17, //- 3ф Трехобмоточный трансформатор / Dy1y1
        P3_W3_Yy0y0 = 18, //- 3ф Трехобмоточный трансформатор / Yy0y0
        P3_W3_Yy0d11 = 19, //- 3ф Трехобмоточный трансформатор / Yy0d11
        P3_W3_Yd11y0 = 20, //- 3ф Трехобмоточный трансформатор / Yd11y0
        P3_W3_Yd11d11 = 21, //- 3ф Трехобмоточный трансформатор / Yd11d11
        LF_PIN = 22, //- Test with Pin
        LF_W2 = 23, //- Test 2 Windings
        LF_W3 = 24, //- Test 3 Windings
    }

    public enum TestNameTypeIndex
    {
        IEC_CIGRE = 0,
        VDE_CIGRE = 1,
        IEEE = 2,
    }
    /// <summary>
    /// LF values follow the SFRA tests, the same as in TransTypeIndex.
    /// </summary>
    public enum TestTypeIndex
    {
        OPEN = 0,
        SHORT = 1,
        CIW = 2,
        IIW = 3,
        LF_PIN = 4, //LF Test Pin   
        LF = 5, //Lf Test W2/W3
        LF_USER = 6 //User specified LF
    }

    
}
