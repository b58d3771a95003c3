namespace evranex.com.magic.commands
{
    using System;
    using System.Windows.Input;

    /// <summary>
    /// ICommand made of an action and a can-execute function.
    /// </summary>
    public class DelegateCommand : ICommand
    {
        #region Variables
        private readonly Action _actExecute;
        private readonly Func<bool> _funcCanExecute;
        #endregion

        #region Constructors
        public DelegateCommand(Action actExecute, Func<bool> funcCanExecute)
        {
            _actExecute = actExecute;
            _funcCanExecute = funcCanExecute;
        }
        #endregion

        #region ICommand Members
        /// <summary>
        /// Asked again whenever WPF requeries commands (focus, input), so a can-execute that reads
        /// a flag such as AllowLogin is seen by the bound button.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return _funcCanExecute == null || _funcCanExecute();
        }

        public void Execute(object parameter)
        {
            _actExecute();
        }
        #endregion
    }
}
