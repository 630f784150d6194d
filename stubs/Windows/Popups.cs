// Stand-in for Windows.UI.Popups: a dialog is printed and answered on standard input.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Windows.UI.Popups
{
    public delegate void UICommandInvokedHandler(IUICommand command);

    public interface IUICommand
    {
        string Label { get; }

        UICommandInvokedHandler Invoked { get; }
    }

    public class UICommand : IUICommand
    {
        public UICommand(string label, UICommandInvokedHandler action, object commandId)
        {
            Label = label;
            Invoked = action;
        }

        public string Label { get; }

        public UICommandInvokedHandler Invoked { get; }
    }

    public class MessageDialog
    {
        private readonly string content;
        private readonly string title;

        public MessageDialog(string content, string title)
        {
            this.content = content;
            this.title = title;
        }

        public IList<IUICommand> Commands { get; } = new List<IUICommand>();

        public uint DefaultCommandIndex { get; set; }

        /// <summary>
        /// Prints the dialog, then reads the answer line: a number picks that command; an empty line or the end
        /// of input picks the default one.
        /// </summary>
        public async Task<IUICommand> ShowAsync()
        {
            Console.WriteLine($"[dialog] {title}: {content}");
            for (var i = 0; i < Commands.Count; i++)
                Console.WriteLine($"  {i + 1}. {Commands[i].Label}");
            var answer = await Task.Run(Console.In.ReadLine);
            IUICommand command = null;
            if (int.TryParse(answer, out var number) && number >= 1 && number <= Commands.Count)
                command = Commands[number - 1];
            else if (DefaultCommandIndex < Commands.Count)
                command = Commands[(int)DefaultCommandIndex];
            command?.Invoked?.Invoke(command);
            return command;
        }
    }
}
