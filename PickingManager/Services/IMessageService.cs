namespace PickingManager.Services
{
    using System.Threading.Tasks;

    /// <summary>
    /// Shows message boxes.
    /// </summary>
    public interface IMessageService
    {
        /// <summary>
        /// Shows a message box.
        /// </summary>
        /// <param name="message">Text of the message.</param>
        /// <param name="title">Title of the message box.</param>
        /// <param name="defaultCommandIndex">
        /// Default action, which will be executed when pressing Android's back button.
        /// </param>
        /// <param name="commands">Commands that will be displayed in the message box.</param>
        Task ShowAsync(string message, string title = null, uint defaultCommandIndex = 0, params Command[] commands);
    }
}
