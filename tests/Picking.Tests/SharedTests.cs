/*
 * Tests the dialog service and view converters without starting an app; dialog answers come from
 * the harness's console input queue.
 */
using System;
using System.Threading.Tasks;
using PickingManager.Converters;
using PickingManager.Services;
using Windows.UI.Xaml;
using Xunit;
using static Picking.Tests.Harness;

namespace Picking.Tests
{
    public class SharedTests
    {
        [Fact]
        public async Task DialogRunsTheActionOfTheChosenCommand()
        {
            var chosen = string.Empty;
            var commands = new[]
            {
                new Command { Id = 1, Text = "Sì", Action = () => chosen += "yes;" },
                new Command { Id = 2, Text = "No", Action = () => chosen += "no;" },
            };

            // Queued before the dialog opens, so the blocking read returns at once. "2" selects
            // the command with Id 2.
            Answer("2");
            await new DialogMessageService().ShowAsync("Confermi?", "Ordine", 0, commands);
            // An empty answer leads to the first command's action, as the "yes;" in the assertion
            // shows.
            Answer("");
            await new DialogMessageService().ShowAsync("Confermi?", "Ordine", 0, commands);

            Assert.Equal("no;yes;", chosen);
            // The dialog prints its title, then its content, after "[dialog] ".
            Assert.Contains("[dialog] Ordine: Confermi?", Output);
        }

        [Fact]
        public void ConvertersMapValuesToWhatTheViewsShow()
        {
            Assert.Equal(Visibility.Visible, new BooleanToVisibilityConverter().Convert(true, null, null, null));
            // Null is handled as false by both boolean converters.
            Assert.Equal(Visibility.Collapsed, new BooleanToVisibilityConverter().Convert(null, null, null, null));
            Assert.Equal(Visibility.Collapsed, new BooleanNegationToVisibilityConverter().Convert(true, null, null, null));
            Assert.Equal(Visibility.Visible, new BooleanNegationToVisibilityConverter().Convert(null, null, null, null));
            Assert.Equal(false, new NullToBooleanConverter().Convert(null, null, null, null));
            // Any non-null value collapses.
            Assert.Equal(Visibility.Collapsed, new NullToVisibilityConverter().Convert(new object(), null, null, null));
            // Converting back is not supported and throws.
            Assert.Throws<NotSupportedException>(() => new NullToBooleanConverter().ConvertBack(true, null, null, null));
        }
    }
}
