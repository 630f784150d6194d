using System;
using Windows.UI.Xaml.Controls;

namespace PickingClient.Common
{
    /// <summary>
    /// Plays the app's sounds, the files of Assets/Sounds.
    /// </summary>
    public static class SoundPlayer
    {
        public static void Play(string fileName)
        {
            var mediaElement = new MediaElement { Source = new Uri("ms-appx:///Assets/Sounds/" + fileName) };
            mediaElement.Play();
        }
    }
}
