// Test stand-in for WPF's WindowsBase (absent on Linux): the dependency-property members the model calls.
using System.Collections.Generic;

namespace System.Windows
{
    public delegate void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e);

    public class PropertyMetadata
    {
        public PropertyMetadata(object defaultValue, PropertyChangedCallback propertyChangedCallback)
        {
            DefaultValue = defaultValue;
            Callback = propertyChangedCallback;
        }
        /// <summary>
        /// GetValue returns this for any property never set on the object. The three-argument
        /// RegisterAttached makes it null.
        /// </summary>
        internal object DefaultValue;
        internal PropertyChangedCallback Callback;
    }

    public sealed class DependencyProperty
    {
        internal PropertyMetadata Metadata;

        public static DependencyProperty RegisterAttached(string name, Type propertyType, Type ownerType) =>
            RegisterAttached(name, propertyType, ownerType, new PropertyMetadata(null, null));

        /// <summary>
        /// The name and both types are not kept, and each call returns a new instance.
        /// DependencyProperty keeps reference equality, so each instance is its own key in every
        /// object's value table.
        /// </summary>
        public static DependencyProperty RegisterAttached(string name, Type propertyType, Type ownerType, PropertyMetadata defaultMetadata) =>
            new DependencyProperty { Metadata = defaultMetadata };
    }

    public struct DependencyPropertyChangedEventArgs
    {
        public DependencyPropertyChangedEventArgs(object oldValue, object newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }
        public object OldValue { get; }
        public object NewValue { get; }
    }

    public class DependencyObject
    {
        /// <summary>
        /// Holds only the properties set on this object. A property set back to its default still
        /// keeps its entry.
        /// </summary>
        readonly Dictionary<DependencyProperty, object> values = new Dictionary<DependencyProperty, object>();

        public object GetValue(DependencyProperty dp) => values.TryGetValue(dp, out var v) ? v : dp.Metadata.DefaultValue;

        public void SetValue(DependencyProperty dp, object value)
        {
            object old = GetValue(dp);
            values[dp] = value;
            // Values are compared with object.Equals, so boxed numbers that are equal by value
            // raise no callback. The first set compares against the metadata default; for example,
            // setting null on a property whose default is null stores it without a callback.
            if (!Equals(old, value))
                dp.Metadata.Callback?.Invoke(this, new DependencyPropertyChangedEventArgs(old, value));
        }
    }
}
