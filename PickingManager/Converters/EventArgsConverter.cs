/*
 * Returns whatever value a binding supplies, for any target type or parameter; converting back
 * throws NotSupportedException, so only one-way bindings can use it.
 */
namespace PickingManager.Converters
{
    using System;

    using Windows.UI.Xaml;
    using Windows.UI.Xaml.Data;

    public class EventArgsConverter : DependencyObject, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotSupportedException();
        }
    }
}
