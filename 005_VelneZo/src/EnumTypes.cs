/*
 * Enumerations for test types, transformer winding schemes, phase terminals, data sources,
 * deformation grades, test-standard names and sort orders; the sort orders carry localized display
 * names taken from the resources.
 */
using System.ComponentModel.DataAnnotations;
using System.Windows.Controls;

namespace VelneZo
{
    public enum TestTypeIndex
    {
        OPEN,
        SHORT,
        /// <summary>
        /// CIW and IIW are separate members, with values 2 and 3.
        /// </summary>
        CIW, IIW,
        LF_PIN,
        LF,
        LF_USER
    }

    public enum TransTypeIndex
    {
        /// <summary>
        /// Values follow position, P1_AutoWithTertiary being 0 and LF_W3 being 24, so inserting a
        /// member renumbers every one after it.
        /// </summary>
        P1_AutoWithTertiary,
        P1_AutoWithTertiary_NotForLoading,
        P1_AutoWithoutTertiary,
        P1_W2,
        P1_W3,
        
        P3_AutoWithTertiary,
        P3_AutoWithTertiary_NotForLoading,
        P3_AutoWithoutTertiary,
        P3_W2,
        P3_W2_Dy1,
        P3_W2_Yd11,
        P3_W2_Dd0,
        P3_W2_Yy0,
        P3_W3,
        P3_W3_Dd0d0,
        P3_W3_Dd0y1,
        P3_W3_Dy1d0,
        P3_W3_Dy1y1,
        P3_W3_Yy0y0,
        P3_W3_Yy0d11,
        P3_W3_Yd11y0,
        P3_W3_Yd11d11,
        LF_PIN,
        LF_W2,
        LF_W3
    }

    public enum TransPhaseID
    {
        A,
        a1,
        a2,
        B,
        b1,
        b2,
        C,
        c1,
        c2,
        N,
        n1,
        n2,
        Nn1
    }

    /// <summary>
    /// Numbered differently from VelnezoDevices: here VelneZo6 is 1 and VelneZo7 is 3, there they are 0
    /// and 1.
    /// </summary>
    public enum DataType
    {
        Unknown,
        VelneZo6,
        Import,
        VelneZo7
    }

    public enum DeformationType
    {
        SevereDeformation,
        ObviousDeformation,
        SlightDeformation,
        NormalWinding,
        NoData
    }

    public enum TestNameTypeIndex
    {
        IEC_CIGRE, VDE_CIGRE, IEEE,
    }

    public enum TestSortType
    {
        /// <summary>
        /// Name is a resource key looked up on Resources for the display label, not the label text
        /// itself.
        /// </summary>
        [Display(ResourceType = typeof(VelneZo.Properties.Resources), Name = "Sorting_AZ")]
        A_Z,
        [Display(ResourceType = typeof(VelneZo.Properties.Resources), Name = "Sorting_ZA")]
        Z_A,
        [Display(ResourceType = typeof(VelneZo.Properties.Resources), Name = "Sorting_DateGrow")]
        DateGrow,
        [Display(ResourceType = typeof(VelneZo.Properties.Resources), Name = "Sorting_DateDown")]
        DateDown,
        [Display(ResourceType = typeof(VelneZo.Properties.Resources), Name = "Sorting_Shema")]
        Shema
    }
}
