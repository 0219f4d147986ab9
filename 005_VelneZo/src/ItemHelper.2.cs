/*
 * Keeps a tri-state check mark consistent across a tree of WPF objects using two attached
 * properties: IsChecked (bool?, default false) and Parent. When IsChecked changes on an object,
 * its callback first pushes a non-null value down to every child the object lists. It then
 * recomputes the parent's value from all of the parent's children. Setting the parent raises the
 * parent's own callback, so the recomputation climbs toward the root. WPF raises the callback only
 * when the value actually changes, which is what ends the chain.
 */
using System;
using System.Linq;
using System.Windows;

namespace VelneZo
{
    public class ItemHelper : DependencyObject
    {
        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.RegisterAttached("IsChecked", typeof(bool?), typeof(ItemHelper), new PropertyMetadata(false, new PropertyChangedCallback(OnIsCheckedPropertyChanged)));

        private static void OnIsCheckedPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // если текущий объект HierarchicalParent, значит обрабатываем всех его потомков
            var hierarchicalParent = d as IParent<object>;
            // Null is never pushed down, so when a parent becomes indeterminate its children keep
            // their own mixed values.
            if (hierarchicalParent != null && e.NewValue != null)
            {
                foreach (var item in hierarchicalParent.GetChildren())
                {
                    SetIsChecked((DependencyObject)item, (bool?)e.NewValue);
                }
            }

            // вносим изменения IsChecked в родителя, в зависимоти от состояния текущего элемента
            if (d != null)
            {
                void SetParentIsChecked()
                {
                    // The parent is read twice with different casts: once to list its children,
                    // once as the target of SetIsChecked. With no parent both are null, the counts
                    // are 0, and the final SetIsChecked does nothing.
                    var parent = d.GetValue(ParentProperty) as IParent<object>;
                    var parentDependencyObject = d.GetValue(ParentProperty) as DependencyObject;
                    // A child that is not a DependencyObject reaches GetIsChecked as null, reads
                    // as null, and so counts as indeterminate.
                    var countIsCheckedChildren = parent?.GetChildren()?.Where(x => GetIsChecked(x as DependencyObject) == true).Count() ?? 0;
                    var countNotIsCheckedChildren = parent?.GetChildren()?.Where(x => GetIsChecked(x as DependencyObject) == false).Count() ?? 0;
                    var countNullChildren = parent?.GetChildren()?.Where(x => GetIsChecked(x as DependencyObject) == null).Count() ?? 0;
                    // A mix of checked and unchecked children, or any null (indeterminate) child,
                    // makes the parent null; if none are checked the parent becomes false,
                    // including when it has no children.
                    if ((countNotIsCheckedChildren > 0 && countIsCheckedChildren > 0) || countNullChildren > 0)
                    {
                        SetIsChecked(parentDependencyObject, null);
                    }
                    else if (countIsCheckedChildren > 0)
                    {
                        SetIsChecked(parentDependencyObject, true);
                    }
                    else
                    {
                        SetIsChecked(parentDependencyObject, false);
                    }
                }

                SetParentIsChecked();
            }
        }

        public static void SetIsChecked(DependencyObject element, bool? IsChecked)
        {
            element?.SetValue(IsCheckedProperty, IsChecked);
        }
        public static bool? GetIsChecked(DependencyObject element)
        {
            return (bool?)element?.GetValue(IsCheckedProperty);
        }

        public static readonly DependencyProperty ParentProperty = DependencyProperty.RegisterAttached("Parent", typeof(object), typeof(ItemHelper));

        public static void SetParent(DependencyObject element, object Parent)
        {
            element?.SetValue(ParentProperty, Parent);
        }
        public static object GetParent(DependencyObject element)
        {
            return element?.GetValue(ParentProperty);
        }
    }
}
