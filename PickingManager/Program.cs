/*
 * Entry point: gives Application.Start a callback that creates the manager's App.
 */
using Windows.UI.Xaml;

namespace PickingManager
{
    public static class Program
    {
        public static void Main()
        {
            Application.Start(p => new App());
        }
    }
}
