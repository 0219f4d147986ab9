/*
 * A DataColumn that carries extra layout data for a report table: width, text alignment, grouping
 * flags, a UI-element flag and a dictionary of ReportElement entries keyed by string. There are
 * two constructors. One takes a name and a width and leaves everything else at its default. The
 * other copies the extra settings of an existing column.
 */
using System.Collections.Generic;
using System.Windows;

namespace VelneZo
{

    /// <summary>
    /// Элемент данных с дополнительной информацией
    /// </summary>
    public class DataColumnExt : System.Data.DataColumn
    {
        private bool _isUiElement;

        public bool IsUiElement
        {
            get { return _isUiElement; }
            set { _isUiElement = value; }
        }

        /// <summary>
        /// Ширина
        /// </summary>
        public double Width { get; set; }

        /// <summary>
        /// Это группирующий заголовок
        /// </summary>
        public bool IsGroup { get; set; }

        /// <summary>
        /// Группа добавлена
        /// </summary>
        public bool IsGroupAdded { get; set; }

        /// <summary>
        /// Находится ли в заголовке группы
        /// </summary>
        public bool InHeaderGroup { get; set; }

        /// <summary>
        /// Способ отображения контента
        /// </summary>
        public TextAlignment Alignment
        {
            get { return _alignment; }
            set { _alignment = value; }
        }

        /// <summary>
        /// New columns are centred unless Alignment is set.
        /// </summary>
        private TextAlignment _alignment = TextAlignment.Center;

        public Dictionary<string, ReportElement> ElementTypes
        {
            get { return _elementTypes; }
        }

        private readonly Dictionary<string, ReportElement> _elementTypes = new Dictionary<string, ReportElement>();

        /// <summary>
        /// Конструктор копирования
        /// </summary>
        public DataColumnExt(DataColumnExt source)
            : base(source.ColumnName)
        {
            // Only the column name goes to the base DataColumn. The source's other DataColumn
            // settings are not carried over.
            Width = source.Width;
            Alignment = source.Alignment;
            IsGroup = source.IsGroup;
            IsGroupAdded = source.IsGroupAdded;
            InHeaderGroup = source.InHeaderGroup;
            // The dictionary reference is assigned, not cloned, so the copy and the source share
            // one ElementTypes dictionary. An entry added through either column shows up in both.
            _elementTypes = source.ElementTypes;
            _isUiElement = source.IsUiElement;
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        public DataColumnExt(string name, double width)
            : base(name)
        {
            Width = width;
        }
    }
}
