using System;
using GalaSoft.MvvmLight.Command;

namespace PickingManager.Common
{
    /// <summary>
    /// A command that can always run its action.
    /// </summary>
    public class AutoRelayCommand : RelayCommand
    {
        public AutoRelayCommand(Action execute)
            : base(execute)
        {
        }
    }
}
