/*
 * Holds a format string for bindings as a dependency property, settable as the element's inner
 * text because it is the content property. Convert returns the bound value unchanged whatever the
 * target type or parameter, and ConvertBack throws NotSupportedException, so the converter fits
 * only one-way bindings.
 */
namespace PickingManager.Converters
{
    using System;

    using Windows.UI.Xaml;
    using Windows.UI.Xaml.Data;
    using Windows.UI.Xaml.Markup;

    /// <summary>
    /// Holds a string format for bound values; the value is passed through unchanged.
    /// </summary>
    [ContentProperty(Name = "StringFormat")]
    public class StringFormatConverter : DependencyObject, IValueConverter
    {
        /// <summary>
        /// Defaults to null, which is what StringFormat returns until something assigns it.
        /// </summary>
        public static readonly DependencyProperty StringFormatProperty =
            DependencyProperty.Register(
                "StringFormat",
                typeof(string),
                typeof(StringFormatConverter),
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
