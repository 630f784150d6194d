/*
 * Shows a message as a Windows message dialog, turning each Command into a dialog button and
 * waiting until the user dismisses it.
 */
using GalaSoft.MvvmLight.Views;
using System.Threading.Tasks;
using Windows.UI.Popups;

namespace PickingManager.Services
{
    public class DialogMessageService : IMessageService
    {
        public async Task ShowAsync(string message, string title = null, uint defaultCommandIndex = 0, params Command[] commands)
        {
            // A null title becomes an empty string.
            var messageDialog = new MessageDialog(message, title ?? string.Empty);
            foreach (var command in commands)
            {
                // The button runs the captured command's Action only if one is set.
                var uiCommand = new UICommand(command.Text, c => command.Action?.Invoke(), command.Id);
                messageDialog.Commands.Add(uiCommand);
            }
            messageDialog.DefaultCommandIndex = defaultCommandIndex;

            await messageDialog.ShowAsync();
        }
    }
}
