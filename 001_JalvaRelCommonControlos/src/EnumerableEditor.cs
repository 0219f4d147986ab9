/*
 * Supplies the property-grid editor for collection-valued properties. It builds an ItemsField
 * whose header shows the item count and binds its Items to the property's Value, two-way unless
 * the property is read-only.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xceed.Wpf.Toolkit.PropertyGrid;
using Xceed.Wpf.Toolkit.PropertyGrid.Editors;
using System.Windows.Data;

namespace JalvaRel.CommonControlos
{
	public class EnumerableEditor : ITypeEditor
	{
		public System.Windows.FrameworkElement ResolveEditor(PropertyItem propertyItem)
		{
			// The count is read once, when the editor is built; ItemsField rewrites the header
			// itself after its own dialog edits.
			var field = new ItemsField
			{
				Header = $"{Properties.Resources.Total}: {((propertyItem as CustomPropertyItem).Value as System.Collections.IEnumerable).Cast<object>().Count()}",
			};
			field.SetBinding(ItemsField.ItemsProperty, new Binding("Value")
			{
				Source = propertyItem,
				ValidatesOnExceptions = true,
				ValidatesOnDataErrors = true,
				Mode = propertyItem.IsReadOnly ? BindingMode.OneWay : BindingMode.TwoWay
			});
			return field;
		}
	}
}
