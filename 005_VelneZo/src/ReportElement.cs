/*
 * Types for report template elements: a kind enumeration, a byte tag, paragraph breaking modes,
 * and an element carrying text, font size and colour that can be copied. IParent exposes a way to
 * enumerate child items.
 */
using System.Collections.Generic;
using System.Dynamic;
using System.Windows;
using VelneZo.Properties;
using System.Windows.Media.Effects;

namespace VelneZo
{
    public enum ReportElementType
    {
		/// <summary>
		/// Numbering starts at 1, so the default Type of a new ReportElement, 0, matches no member.
		/// </summary>
		TEXT = 1,
		HEADER,
		SOURCE_DATA,
		COMMENT, //примечания		
		INTAGRAL_TEXT, //Вставки
		INTERNAL_HEADER,
		BOLD_TEXT,
		VOID,
		TABLE_HEADER,
		BOLD_INTERNAL_HEADER,
		BOLD_TABLE_HEADER,
        Base64Image,
        Separator,
    }

    public enum ReportElementTag : byte
    {
        //compatibility with old templates
        Transparent = 0,
		//service values
		NULL = 255
    }

    public enum BreakingParagraph
    {
        None,
        BreakPageBefore,
        KeepWithNext,
    }

    public class ReportElement
    {
        public ReportElementType Type { get; set; }
        public string Text { get; set; }
        public int FontSize { get; set; } = 12;
        public string FontColor { get; set; }

        /// <summary>
        /// MemberwiseClone makes a shallow copy; every field here is a value or a string.
        /// </summary>
        public ReportElement Clone() => (ReportElement)MemberwiseClone();
    }

    interface IParent<T>
    {
        IEnumerable<T> GetChildren();
    }   
}
