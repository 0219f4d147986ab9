// Stand-in for the Xceed.Wpf.Toolkit property grid (not served): the item and editor types that 001's EnumerableEditor uses.
using System.Windows;

namespace Xceed.Wpf.Toolkit.PropertyGrid
{
    public class CustomPropertyItem
    {
        public object Value { get; set; }
    }

    public class PropertyItem : CustomPropertyItem
    {
        public bool IsReadOnly { get; set; }
    }
}

namespace Xceed.Wpf.Toolkit.PropertyGrid.Editors
{
    public interface ITypeEditor
    {
        FrameworkElement ResolveEditor(PropertyItem propertyItem);
    }
}
