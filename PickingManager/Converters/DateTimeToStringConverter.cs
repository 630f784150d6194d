/*
 * A binding converter that keeps a format string as a dependency property; because StringFormat is
 * the content property, XAML can give the string as the element's inner text. Conversion hands the
 * bound value back as it came, and converting back throws NotSupportedException, so only one-way
 * bindings can use it.
 */
namespace PickingManager.Converters
{
    using System;

    using Windows.UI.Xaml;
    using Windows.UI.Xaml.Data;
    using Windows.UI.Xaml.Markup;

    /// <summary>
    /// Holds a string format for DateTime values; the value is passed through unchanged.
    /// </summary>
    [ContentProperty(Name = "StringFormat")]
    public class DateTimeToStringConverter : DependencyObject, IValueConverter
    {
        /// <summary>
        /// Registered with a null default, so StringFormat reads null until XAML or code sets it.
        /// </summary>
        public static readonly DependencyProperty StringFormatProperty =
            DependencyProperty.Register(
                "StringFormat",
                typeof(string),
                typeof(DateTimeToStringConverter),
                new PropertyMetadata(null));

        public string StringFormat
        {
            get
            {
                return (string)this.GetValue(StringFormatProperty);
            }

            set
            {
                this.SetValue(StringFormatProperty, value);
            }
        }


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
