namespace PickingManager.Converters
{
    using System;
    using Windows.UI.Xaml;
    using Windows.UI.Xaml.Data;

    /// <summary>
    /// Converts a boolean value to <see cref="Visibility"/>, handling null values as false.
    /// </summary>
    public class BooleanToVisibilityConverter : DependencyObject, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            // Null is treated as false; any value that is not a bool throws InvalidCastException
            // on the cast.
            var isVisible = value != null && (bool)value;
            // Only a true value shows the element.
            return isVisible ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotSupportedException();
        }
    }
}
