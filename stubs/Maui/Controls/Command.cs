// Stand-in for Microsoft.Maui.Controls.Command (MAUI is not served here).
using System.Windows.Input;

namespace Microsoft.Maui.Controls
{
    public class Command : ICommand
    {
        readonly Action<object> _execute;
        readonly Func<object, bool> _canExecute;

        public Command(Action execute) : this(_ => execute()) { }

        public Command(Action execute, Func<bool> canExecute) : this(_ => execute(), _ => canExecute()) { }

        public Command(Action<object> execute, Func<object, bool> canExecute = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => _canExecute == null || _canExecute(parameter);

        public void Execute(object parameter) => _execute(parameter);

        public void ChangeCanExecute() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }

    public sealed class Command<T> : Command
    {
        public Command(Action<T> execute) : base(o => execute(Cast(o))) { }

        public Command(Action<T> execute, Func<T, bool> canExecute) : base(o => execute(Cast(o)), o => canExecute(Cast(o))) { }

        /// <summary>
        /// A parameter of another type throws here, whereas MAUI's Command&lt;T&gt; skips Execute
        /// and returns false from CanExecute for it.
        /// </summary>
        static T Cast(object o) => o == null ? default : (T)o;
    }
}
