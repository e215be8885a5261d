/*
 * Wraps an async delegate as an ICommand that won't start again while an earlier run is still
 * being awaited, and that also checks an optional predicate. The explicit ICommand members forward
 * to the public ones. Execute starts the task without awaiting it and hands any failure to
 * TaskFireAndAlertIfError.
 */
using JALRATO.Helper.Extension;
using JALRATO.Services;
using System;
using System.Threading.Tasks;

namespace JALRATO.ViewModel
{
    public class AsyncCommand : System.Windows.Input.ICommand
    {
        /// <summary>
        /// Set while the delegate is awaited and cleared in finally even if it throws. Changing it
        /// doesn't raise CanExecuteChanged, so bound controls see the change only after
        /// RaiseCanExecuteChanged is called.
        /// </summary>
        private bool _isExecuting;
        private readonly Func<bool> _canExecute;
        private readonly Func<Task> _execute;

        public AsyncCommand(Func<Task> pExecute, Func<bool> pCanExecute = null)
        {
            _canExecute = pCanExecute;
            _execute = pExecute;
        }

        public async Task ExecuteAsync()
        {
            if (this.CanExecute())
            {
                try
                {
                    _isExecuting = true;
                    await _execute();
                }
                finally
                {
                    _isExecuting = false;
                }
            }
        }

        public bool CanExecute() { return !_isExecuting && (_canExecute?.Invoke() ?? true); }

        public void RaiseCanExecuteChanged() { this.CanExecuteChanged?.Invoke(this, EventArgs.Empty); }
        public event EventHandler CanExecuteChanged;

        bool System.Windows.Input.ICommand.CanExecute(object parameter)
        {
            return this.CanExecute();
        }

        void System.Windows.Input.ICommand.Execute(object parameter)
        {
            this.ExecuteAsync().TaskFireAndAlertIfError();
        }

    }
}
