/*
 * Attached properties that give a tree of items tristate check behavior. Setting IsChecked on an
 * item pushes a true or false value down to each child its IParent<object> lists. It then recounts
 * the children of the item's Parent and sets that parent to true, false or null for mixed. Each of
 * these sets runs the same callback again, so a change ripples down the tree and then back up.
 */
using System;
using System.Linq;
using System.Windows;

namespace VelneZo
{
    public class ItemHelper : DependencyObject
    {
        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.
            RegisterAttached("IsChecked", typeof(bool?), typeof(ItemHelper), new PropertyMetadata(false, OnIsCheckedPropertyChanged));

        public static readonly DependencyProperty ParentProperty = DependencyProperty.
            RegisterAttached("Parent", typeof(object), typeof(ItemHelper));

        /// <summary>
        /// A null (mixed) value is not pushed down, because only bool values pass the first check.
        /// </summary>
        private static void OnIsCheckedPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Навигация по дочерним элементам
            if (d is IParent<object> hierarchicalParent && e.NewValue is bool state)
            {
                foreach (var x in hierarchicalParent.GetChildren())
                {
                    // Each child must be a DependencyObject, or this cast throws.
                    SetIsChecked((DependencyObject)x, state);
                }
            }

            // Навигация по родительским элементам
            if (d is DependencyObject backChild)
            {
                var parentItem = ((backChild.GetValue(ParentProperty) as IParent<object>));
                // With no Parent set, this is null and the sets below do nothing.
                var parentItemComponent = backChild.GetValue(ParentProperty) as DependencyObject;

                int countIsCheckedChildren = parentItem?.GetChildren()?.Where(x => GetIsChecked(x as DependencyObject) == true).Count() ?? 0;
                int countNotIsCheckedChildren = parentItem?.GetChildren()?.Where(x => GetIsChecked(x as DependencyObject) == false).Count() ?? 0;

                // Example: one child true and one false give counts of 1 and 1, so the parent
                // becomes null.
                if (countNotIsCheckedChildren > 0 && countIsCheckedChildren > 0)
                {
                    SetIsChecked(parentItemComponent, null);
                }
                else if (countIsCheckedChildren > 0)
                {
                    SetIsChecked(parentItemComponent, true);
                }
                else
                {
                    // Also reached when every child is null, so a parent whose children are all
                    // mixed becomes false.
                    SetIsChecked(parentItemComponent, false);
                }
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
