namespace PickingManager.Converters
{
    using System;
    using Windows.UI.Xaml;
    using Windows.UI.Xaml.Data;

    /// <summary>
    /// Converts value being null or not to <see cref="Visibility"/>.
    /// </summary>
    public class NullToVisibilityConverter : DependencyObject, IValueConverter
    {
        /// <summary>
        /// <see cref="Visibility"/> being applied when value is not null.
        /// </summary>
        public static readonly DependencyProperty IfNotNullProperty =
            DependencyProperty.Register(
                "IfNotNull",
                typeof(Visibility),
                typeof(NullToVisibilityConverter),
                new PropertyMetadata(Visibility.Collapsed));

        /// <summary>
        /// <see cref="Visibility"/> being applied when value is null.
        /// </summary>
        public static readonly DependencyProperty IfNullProperty =
            DependencyProperty.Register(
                "IfNull",
                typeof(Visibility),
                typeof(NullToVisibilityConverter),
                new PropertyMetadata(Visibility.Visible));

        /// <summary>
        /// Gets or sets the visibility for null values.
        /// </summary>
        /// <value>
        /// The visibility for null values.
        /// </value>
        public Visibility IfNull
        {
            get
            {
                return (Visibility)this.GetValue(IfNullProperty);
            }

            set
            {
                this.SetValue(IfNullProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the visibility for not-null values.
        /// </summary>
        /// <value>
        /// The visibility for not-null values.
        /// </value>
        public Visibility IfNotNull
        {
            get
            {
                return (Visibility)this.GetValue(IfNotNullProperty);
            }

            set
            {
                this.SetValue(IfNotNullProperty, value);
            }
        }

        /// <summary>
        /// With the registered defaults, null shows the element and a non-null value collapses it;
        /// set IfNull and IfNotNull to swap this.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            // Only the null check counts, so an empty string or zero still counts as not null.
            return value != null ? this.IfNotNull : this.IfNull;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            // Conversion back throws, so bind only in one-way mode.
            throw new NotSupportedException();
        }
    }
}
