using System.Windows.Input;

namespace ZalveLix.ViewModels
{
    /// <summary>
    /// A command that always runs its action; made from an Action by a cast.
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action execute;

        public RelayCommand(Action execute) => this.execute = execute;

        public static explicit operator RelayCommand(Action execute) => new(execute);

        public event EventHandler? CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object? parameter) => true;

        public void Execute(object? parameter) => execute();
    }
}
