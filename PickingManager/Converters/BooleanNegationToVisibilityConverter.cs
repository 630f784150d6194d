namespace PickingManager.Converters
{
    using System;
    using Windows.UI.Xaml;
    using Windows.UI.Xaml.Data;

    /// <summary>
    /// Converts a boolean value to <see cref="Visibility"/> negating its value and handling null values as false.
    /// </summary>
    public class BooleanNegationToVisibilityConverter : DependencyObject, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            // A null or false value counts as false, so null shows the element; a non-bool value
            // throws on the cast.
            var isVisible = value != null && (bool)value;
            // Inverts the result: true collapses the element, false or null shows it.
            return !isVisible ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotSupportedException();
        }
    }
}
