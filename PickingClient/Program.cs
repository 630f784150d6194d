/*
 * Entry point: gives Application.Start a callback that creates the picker's App.
 */
using Windows.UI.Xaml;

namespace PickingClient
{
    public static class Program
    {
        public static void Main()
        {
            Application.Start(p => new App());
        }
    }
}
