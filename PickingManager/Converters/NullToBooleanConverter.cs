/*
 * Maps any bound value to a boolean for one-way bindings: null gives false and every other object,
 * even a boxed false, gives true.
 */
namespace PickingManager.Converters
{
    using System;
    using Windows.UI.Xaml;
    using Windows.UI.Xaml.Data;

    /// <summary>
    /// Converts nulls to false and viceversa.
    /// </summary>
    public class NullToBooleanConverter : DependencyObject, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            return value != null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotSupportedException();
        }
    }
}
